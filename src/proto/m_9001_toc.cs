/*
 * Protobuf-net message with four required scalar fields and a repeated p_player list as field 5.
 * The scalars are result, error_info as raw bytes, search_nick and client_type. The list has no
 * setter, so decoding adds items to the existing list.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace proto
{
	[Serializable]
	[ProtoContract(Name = "m_9001_toc")]
	public class m_9001_toc : IExtensible
	{
		private uint _result;

		/// <summary>
		/// Raw bytes with no declared text encoding; reading them is left to the caller.
		/// </summary>
		private byte[] _error_info;

		private string _search_nick;

		private uint _client_type;

		/// <summary>
		/// Created once and never replaced, so player_list is never null; callers add to it rather
		/// than assign it.
		/// </summary>
		private readonly List<p_player> _player_list = new List<p_player>();

		private IExtension extensionObject;

		[ProtoMember(1, IsRequired = true, Name = "result", DataFormat = DataFormat.TwosComplement)]
		public uint result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}

		[ProtoMember(2, IsRequired = true, Name = "error_info", DataFormat = DataFormat.Default)]
		public byte[] error_info
		{
			get
			{
				return _error_info;
			}
			set
			{
				_error_info = value;
			}
		}

		[ProtoMember(3, IsRequired = true, Name = "search_nick", DataFormat = DataFormat.Default)]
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

		[ProtoMember(4, IsRequired = true, Name = "client_type", DataFormat = DataFormat.TwosComplement)]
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
		/// Repeated and not required, so an empty list is valid.
		/// </summary>
		[ProtoMember(5, Name = "player_list", DataFormat = DataFormat.Default)]
		public List<p_player> player_list
		{
			get
			{
				return _player_list;
			}
		}

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
