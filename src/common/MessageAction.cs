using System;

namespace common
{
    /// <summary>
    /// Pairs one message key with its handler for IModelMessageCare.messageActions.
    /// </summary>
    public struct MessageAction
    {
        public MessageAction(string message, Action<string> action)
        {
            Message = message;
            Action = action;
        }

        public string Message
        {
            private set;
            get;
        }

        public Action<string> Action
        {
            private set;
            get;
        }
    }
}
