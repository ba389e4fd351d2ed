using System;
using ProtoBuf.Meta;

namespace ProtoBuf.Serializers
{
    internal interface IProtoSerializer
    {
        Type ExpectedType { get; }
        void Write(object value, ProtoWriter dest);
        /// <summary>
        /// Read takes the current value and returns the result; RequiresOldValue and ReturnsValue
        /// say how each of those is used.
        /// </summary>
        object Read(object value, ProtoReader source);
        bool RequiresOldValue { get; }
        bool ReturnsValue { get; }

    }

    internal interface IProtoTypeSerializer : IProtoSerializer
    {
        bool HasCallbacks(TypeModel.CallbackType callbackType);
        bool CanCreateInstance();
        object CreateInstance(ProtoReader source);
        void Callback(object value, TypeModel.CallbackType callbackType, SerializationContext context);
    }

    internal interface ISerializerProxy
    {
        IProtoSerializer Serializer { get; }

    }
}
