using component;
using common;

namespace common
{
    public interface IModelMessageCare
    {
        MessageAction[] messageActions { get; }
        string[] interests { get; }
        /// <summary>
        /// handleMessage takes a message key; messageActions and interests are exposed read-only to the caller.
        /// </summary>
        void handleMessage(string msgType);
    }
}
