/*
 * Protobuf-net message carrying one required uint error_code as field 1, varint encoded.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_1099_toc")]
	public class m_1099_toc : IExtensible
	{
		private uint _error_code;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "error_code", DataFormat = DataFormat.TwosComplement)]
		public uint error_code
		{
			get
			{
				return _error_code;
			}
			set
			{
				_error_code = value;
			}
		}

		/// <summary>
		/// Keeps undeclared fields in a store created only when createIfMissing is true.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
