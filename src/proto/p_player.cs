/*
 * Protobuf-net record of thirteen required fields, used as the element type of
 * m_9001_toc.player_list. Numbers are varint uints and texts are strings; gametoken is raw bytes.
 * Because IsRequired is set, protobuf-net writes each field even when it holds its default value.
 */
using System;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "p_player")]
	public class p_player : IExtensible
	{
		/// <summary>
		/// ProtoMember numbers 1 to 13 follow declaration order here. The numbers, not the names,
		/// identify fields on the wire, so reordering members is harmless but renumbering them is
		/// not.
		/// </summary>
		private uint _area_id;

		private string _game_nick;

		private uint _rank;

		private uint _tier;

		private string _rank_title;

		private string _uuid;

		private uint _gender;

		private uint _age;

		private string _sns_nick;

		/// <summary>
		/// Stored as a uint, so the value it carries ranges from 0 to 4294967295.
		/// </summary>
		private uint _logo_timestamp;

		private string _logo_url;

		private uint _icon_id;

		private byte[] _gametoken;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "area_id", DataFormat = DataFormat.TwosComplement)]
		public uint area_id
		{
			get
			{
				return _area_id;
			}
			set
			{
				_area_id = value;
			}
		}

		[ProtoMember(2, IsRequired = true, Name = "game_nick", DataFormat = DataFormat.Default)]
		public string game_nick
		{
			get
			{
				return _game_nick;
			}
			set
			{
				_game_nick = value;
			}
		}

		[ProtoMember(3, IsRequired = true, Name = "rank", DataFormat = DataFormat.TwosComplement)]
		public uint rank
		{
			get
			{
				return _rank;
			}
			set
			{
				_rank = value;
			}
		}

		[ProtoMember(4, IsRequired = true, Name = "tier", DataFormat = DataFormat.TwosComplement)]
		public uint tier
		{
			get
			{
				return _tier;
			}
			set
			{
				_tier = value;
			}
		}

		[ProtoMember(5, IsRequired = true, Name = "rank_title", DataFormat = DataFormat.Default)]
		public string rank_title
		{
			get
			{
				return _rank_title;
			}
			set
			{
				_rank_title = value;
			}
		}

		[ProtoMember(6, IsRequired = true, Name = "uuid", DataFormat = DataFormat.Default)]
		public string uuid
		{
			get
			{
				return _uuid;
			}
			set
			{
				_uuid = value;
			}
		}

		[ProtoMember(7, IsRequired = true, Name = "gender", DataFormat = DataFormat.TwosComplement)]
		public uint gender
		{
			get
			{
				return _gender;
			}
			set
			{
				_gender = value;
			}
		}

		[ProtoMember(8, IsRequired = true, Name = "age", DataFormat = DataFormat.TwosComplement)]
		public uint age
		{
			get
			{
				return _age;
			}
			set
			{
				_age = value;
			}
		}

		[ProtoMember(9, IsRequired = true, Name = "sns_nick", DataFormat = DataFormat.Default)]
		public string sns_nick
		{
			get
			{
				return _sns_nick;
			}
			set
			{
				_sns_nick = value;
			}
		}

		[ProtoMember(10, IsRequired = true, Name = "logo_timestamp", DataFormat = DataFormat.TwosComplement)]
		public uint logo_timestamp
		{
			get
			{
				return _logo_timestamp;
			}
			set
			{
				_logo_timestamp = value;
			}
		}

		[ProtoMember(11, IsRequired = true, Name = "logo_url", DataFormat = DataFormat.Default)]
		public string logo_url
		{
			get
			{
				return _logo_url;
			}
			set
			{
				_logo_url = value;
			}
		}

		[ProtoMember(12, IsRequired = true, Name = "icon_id", DataFormat = DataFormat.TwosComplement)]
		public uint icon_id
		{
			get
			{
				return _icon_id;
			}
			set
			{
				_icon_id = value;
			}
		}

		/// <summary>
		/// A byte array with DataFormat.Default is written as a length-prefixed field, with no text
		/// decoding applied.
		/// </summary>
		[ProtoMember(13, IsRequired = true, Name = "gametoken", DataFormat = DataFormat.Default)]
		public byte[] gametoken
		{
			get
			{
				return _gametoken;
			}
			set
			{
				_gametoken = value;
			}
		}

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
