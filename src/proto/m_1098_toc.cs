/*
 * Protobuf-net message with no declared fields; anything received goes to its extension store.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_1098_toc")]
	public class m_1098_toc : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
