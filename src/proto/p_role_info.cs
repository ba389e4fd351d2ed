/*
 * Protobuf-net record with role fields, a repeated list of p_fish_info as field 7 and an optional
 * url as field 9. The other seven fields are required. The list has no setter and is filled in
 * place when decoding. url starts as an empty string, which matches its [DefaultValue("")], so an
 * empty url is skipped on write and an absent one reads back as empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "p_role_info")]
	public class p_role_info : IExtensible
	{
		private uint _role_id;

		private string _nick_name;

		private string _icon;

		/// <summary>
		/// Gold and diamond are uints, so they cannot hold negative amounts.
		/// </summary>
		private uint _gold;

		private uint _diamond;

		private string _openid;

		/// <summary>
		/// Readonly and never null; callers add items through list instead of assigning a new one.
		/// </summary>
		private readonly List<p_fish_info> _list = new List<p_fish_info>();

		private uint _free_fish_num;

		/// <summary>
		/// Initialized to the same value as the DefaultValue attribute. If one changes without the
		/// other, a skipped url no longer reads back as the value that was written.
		/// </summary>
		private string _url = string.Empty;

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

		[ProtoMember(2, IsRequired = true, Name = "nick_name", DataFormat = DataFormat.Default)]
		public string nick_name
		{
			get
			{
				return _nick_name;
			}
			set
			{
				_nick_name = value;
			}
		}

		[ProtoMember(3, IsRequired = true, Name = "icon", DataFormat = DataFormat.Default)]
		public string icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}

		[ProtoMember(4, IsRequired = true, Name = "gold", DataFormat = DataFormat.TwosComplement)]
		public uint gold
		{
			get
			{
				return _gold;
			}
			set
			{
				_gold = value;
			}
		}

		[ProtoMember(5, IsRequired = true, Name = "diamond", DataFormat = DataFormat.TwosComplement)]
		public uint diamond
		{
			get
			{
				return _diamond;
			}
			set
			{
				_diamond = value;
			}
		}

		[ProtoMember(6, IsRequired = true, Name = "openid", DataFormat = DataFormat.Default)]
		public string openid
		{
			get
			{
				return _openid;
			}
			set
			{
				_openid = value;
			}
		}

		[ProtoMember(7, Name = "list", DataFormat = DataFormat.Default)]
		public List<p_fish_info> list
		{
			get
			{
				return _list;
			}
		}

		[ProtoMember(8, IsRequired = true, Name = "free_fish_num", DataFormat = DataFormat.TwosComplement)]
		public uint free_fish_num
		{
			get
			{
				return _free_fish_num;
			}
			set
			{
				_free_fish_num = value;
			}
		}

		[ProtoMember(9, IsRequired = false, Name = "url", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
