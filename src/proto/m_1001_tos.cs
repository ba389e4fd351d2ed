/*
 * Protobuf-net message with a required string code in field 1 and a required uint machine_id in
 * field 2, encoded as a varint.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_1001_tos")]
	public class m_1001_tos : IExtensible
	{
		private string _code;

		private uint _machine_id;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "code", DataFormat = DataFormat.Default)]
		public string code
		{
			get
			{
				return _code;
			}
			set
			{
				_code = value;
			}
		}

		[ProtoMember(2, IsRequired = true, Name = "machine_id", DataFormat = DataFormat.TwosComplement)]
		public uint machine_id
		{
			get
			{
				return _machine_id;
			}
			set
			{
				_machine_id = value;
			}
		}

		/// <summary>
		/// Holds unrecognized fields; the store is created only when createIfMissing is true.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
