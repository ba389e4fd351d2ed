/*
 * Protobuf-net record of ten fields, used as the element type of p_role_info.list. Eight fields
 * are required. is_item (8) and diamond (10) are optional with a default of 0, so protobuf-net
 * leaves them off the wire when they hold 0. All numbers are uints in varint form.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "p_fish_info")]
	public class p_fish_info : IExtensible
	{
		private uint _id;

		private uint _type;

		private uint _num;

		private uint _role_id;

		private string _icon;

		private string _name;

		private uint _time;

		private uint _is_item;

		private uint _all_time;

		private uint _diamond;

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "id", DataFormat = DataFormat.TwosComplement)]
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

		[ProtoMember(2, IsRequired = true, Name = "type", DataFormat = DataFormat.TwosComplement)]
		public uint type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		[ProtoMember(3, IsRequired = true, Name = "num", DataFormat = DataFormat.TwosComplement)]
		public uint num
		{
			get
			{
				return _num;
			}
			set
			{
				_num = value;
			}
		}

		[ProtoMember(4, IsRequired = true, Name = "role_id", DataFormat = DataFormat.TwosComplement)]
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

		[ProtoMember(5, IsRequired = true, Name = "icon", DataFormat = DataFormat.Default)]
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

		[ProtoMember(6, IsRequired = true, Name = "name", DataFormat = DataFormat.Default)]
		public string name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		[ProtoMember(7, IsRequired = true, Name = "time", DataFormat = DataFormat.TwosComplement)]
		public uint time
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
			}
		}

		/// <summary>
		/// Optional: a value of 0 equals [DefaultValue(0u)] and is not written. When the field is
		/// missing on read, _is_item keeps its initial 0.
		/// </summary>
		[ProtoMember(8, IsRequired = false, Name = "is_item", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(0u)]
		public uint is_item
		{
			get
			{
				return _is_item;
			}
			set
			{
				_is_item = value;
			}
		}

		/// <summary>
		/// Field 9 comes after the optional field 8. Wire numbers, not declaration order, identify
		/// each member, so renumbering breaks compatibility with existing data.
		/// </summary>
		[ProtoMember(9, IsRequired = true, Name = "all_time", DataFormat = DataFormat.TwosComplement)]
		public uint all_time
		{
			get
			{
				return _all_time;
			}
			set
			{
				_all_time = value;
			}
		}

		/// <summary>
		/// Optional like is_item, so 0 is skipped on write and a missing value reads as 0.
		/// </summary>
		[ProtoMember(10, IsRequired = false, Name = "diamond", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(0u)]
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

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
