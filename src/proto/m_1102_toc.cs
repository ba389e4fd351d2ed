using System;
using ProtoBuf;

namespace proto
{
	/// <summary>
	/// Server-module reply that VoTransfer decodes by its id; nothing in the program reads a field
	/// of it, so none is declared: the fields on the wire are kept in the extension object.
	/// </summary>
	[Serializable]
	[ProtoContract(Name = "m_1102_toc")]
	public class m_1102_toc : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
