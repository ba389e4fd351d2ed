/// <summary>
/// Holds static read-only string fields, each giving a constant name to a sound identifier string,
/// so callers can refer to the field instead of repeating the literal. Because these are static
/// readonly fields rather than const, their values are read at run time and are not copied into the
/// code that references them.
/// </summary>
public class SoundName
{
	public static readonly string HYSPREE_BC_CTP_AD_CALLBYMEDWAIT = "sound_imrtc_bc_ad_callbymed_wait";

	public static readonly string HYSPREE_BC_CTP_AD_LESSTENMIN = "sound_imrtc_bc_ad_lesstenmin_wait";

	public static readonly string HYSREE_BC_CTP_AD_BACKTOBED = "sound_imrtc_bc_ad_backtobed";

	public static readonly string HYSPREE_BC_DL_ROOM_WELCOME = "sound_imrtc_bc_dl_room_welcome";

	public static readonly string HYSREE_BC_DL_ROOM_WAIT = "sound_imrtc_bc_dl_room_wait";

	public static readonly string HYSPREE_BC_DL_ROOM_BACKTOBED = "sound_imrtc_bc_dl_room_backtobed";

	public static readonly string HYSREE_BC_IN_ONE = "sound_imrtc_bc_ad_defind_wait";

	public static readonly string HYSPREE_BC_SUBMITTED = "sound_imrtc_bc_ad_submitted";

	public static readonly string HYSREE_BC_GIRL_CALL_YOU = "sound_imrtc_bc_ad_girl_call_you";

	public static readonly string HYSREE_BC_CALL_YOU_LATER = "sound_imrtc_bc_ad_call_you_later";

	public static readonly string HYSREE_BC_HANG_THE_SEVEN = "sound_imrtc_bc_ad_hang_the_seven";

	public static readonly string HYSREE_BC_ON_THE_LEFT = "sound_imrtc_bc_ad_on_the_left";

	public static readonly string HYSREE_BC_BK_DRINK_WATER = "sound_imrtc_bc_ad_bk_drink_water";
}
