using System.IO;

namespace ProtoBuf
{
    public interface IExtensible
    {
        IExtension GetExtensionObject(bool createIfMissing);
    }

    public interface IExtension
    {
        Stream BeginAppend();
        /// <summary>
        /// commit decides whether data written since BeginAppend is kept.
        /// </summary>
        void EndAppend(Stream stream, bool commit);
        Stream BeginQuery();
        void EndQuery(Stream stream);
        int GetLength();
    }
}
