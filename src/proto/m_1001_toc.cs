/*
 * Protobuf-net message with a required p_role_info in field 1 and a required uint id in field 2,
 * written as a varint.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_1001_toc")]
	public class m_1001_toc : IExtensible
	{
		private p_role_info _info;

		private uint _id;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "info", DataFormat = DataFormat.Default)]
		public p_role_info info
		{
			get
			{
				return _info;
			}
			set
			{
				_info = value;
			}
		}

		[ProtoMember(2, IsRequired = true, Name = "id", DataFormat = DataFormat.TwosComplement)]
		public uint id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// Gives protobuf-net a lazily created store for fields this contract does not declare.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
