/*
 * Protobuf-net message with two required uint fields written as varints: role_id as field 1 and id
 * as field 2.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_1003_tos")]
	public class m_1003_tos : IExtensible
	{
		private uint _role_id;

		private uint _id;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "role_id", DataFormat = DataFormat.TwosComplement)]
		public uint role_id
		{
			get
			{
				return _role_id;
			}
			set
			{
				_role_id = value;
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
		/// Keeps fields this contract does not declare, creating the store only on request.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
