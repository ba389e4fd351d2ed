/*
 * Protobuf-net request with a required string search_nick in field 1 and a required uint
 * client_type in field 2. m_9001_toc repeats both as fields 3 and 4.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_9001_tos")]
	public class m_9001_tos : IExtensible
	{
		private string _search_nick;

		private uint _client_type;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "search_nick", DataFormat = DataFormat.Default)]
		public string search_nick
		{
			get
			{
				return _search_nick;
			}
			set
			{
				_search_nick = value;
			}
		}

		[ProtoMember(2, IsRequired = true, Name = "client_type", DataFormat = DataFormat.TwosComplement)]
		public uint client_type
		{
			get
			{
				return _client_type;
			}
			set
			{
				_client_type = value;
			}
		}

		/// <summary>
		/// Keeps undeclared fields in a store created on demand.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
