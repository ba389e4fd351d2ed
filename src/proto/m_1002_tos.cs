/*
 * Protobuf-net message with two required strings: machine_code in field 1 and machine_num in field
 * 2. machine_num travels as text, not as an integer.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_1002_tos")]
	public class m_1002_tos : IExtensible
	{
		private string _machine_code;

		private string _machine_num;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "machine_code", DataFormat = DataFormat.Default)]
		public string machine_code
		{
			get
			{
				return _machine_code;
			}
			set
			{
				_machine_code = value;
			}
		}

		[ProtoMember(2, IsRequired = true, Name = "machine_num", DataFormat = DataFormat.Default)]
		public string machine_num
		{
			get
			{
				return _machine_num;
			}
			set
			{
				_machine_num = value;
			}
		}

		/// <summary>
		/// Lets protobuf-net keep any fields this contract does not name, creating the store on
		/// demand.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
