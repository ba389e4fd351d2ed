using component;
using common;

namespace common
{
    public interface IModelMessageCare
    {
        MessageAction[] binds { get; }
        string[] semaphores { get; }
        /// <summary>
        /// Init takes a name; binds and semaphores are exposed read-only to the caller.
        /// </summary>
        void Init(string name);
    }
}
