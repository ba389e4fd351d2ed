// Stand-ins for the program's hidden-string providers (aa.a, aa.StringConst, AA_BK.AA,
// AppLanguageDefine, Language, EncodedStrings, Common, CL): not the program's strings. Every
// member answers its own name (CL.GetL its id as text), so a key that one side sends and another
// compares still agrees; nothing is decoded. Generated from the calls under src/.
namespace aa
{
    public static class a
    {
        public static string bc() { return "bc"; }
        public static string bd() { return "bd"; }
        public static string be() { return "be"; }
        public static string bed() { return "bed"; }
        public static string bf() { return "bf"; }
        public static string bfl() { return "bfl"; }
        public static string bfm() { return "bfm"; }
        public static string bfn() { return "bfn"; }
        public static string bfo() { return "bfo"; }
        public static string bfp() { return "bfp"; }
        public static string bfq() { return "bfq"; }
        public static string bfr() { return "bfr"; }
        public static string bfs() { return "bfs"; }
        public static string bft() { return "bft"; }
        public static string bfu() { return "bfu"; }
        public static string bfv() { return "bfv"; }
        public static string bfw() { return "bfw"; }
        public static string bfx() { return "bfx"; }
        public static string bfy() { return "bfy"; }
        public static string bfz() { return "bfz"; }
        public static string bg() { return "bg"; }
        public static string bga() { return "bga"; }
        public static string bgb() { return "bgb"; }
        public static string bgc() { return "bgc"; }
        public static string bgd() { return "bgd"; }
        public static string bge() { return "bge"; }
        public static string bgf() { return "bgf"; }
        public static string bgg() { return "bgg"; }
        public static string bgh() { return "bgh"; }
        public static string bgi() { return "bgi"; }
        public static string bgj() { return "bgj"; }
        public static string bgk() { return "bgk"; }
        public static string bgl() { return "bgl"; }
        public static string bgm() { return "bgm"; }
        public static string bgn() { return "bgn"; }
        public static string bgo() { return "bgo"; }
        public static string bgp() { return "bgp"; }
        public static string bgq() { return "bgq"; }
        public static string bgr() { return "bgr"; }
        public static string bgs() { return "bgs"; }
        public static string bgt() { return "bgt"; }
        public static string bgu() { return "bgu"; }
        public static string bgv() { return "bgv"; }
        public static string bgw() { return "bgw"; }
        public static string bgx() { return "bgx"; }
        public static string bgy() { return "bgy"; }
        public static string bgz() { return "bgz"; }
        public static string bha() { return "bha"; }
        public static string bhb() { return "bhb"; }
        public static string cfq() { return "cfq"; }
        public static string cfr() { return "cfr"; }
        public static string cfs() { return "cfs"; }
        public static string cft() { return "cft"; }
        public static string cfu() { return "cfu"; }
        public static string cu() { return "cu"; }
        public static string dp() { return "dp"; }
        public static string dq() { return "dq"; }
        public static string dr() { return "dr"; }
        public static string ds() { return "ds"; }
        public static string dt() { return "dt"; }
        public static string dv() { return "dv"; }
        public static string dw() { return "dw"; }
        public static string dx() { return "dx"; }
        public static string dy() { return "dy"; }
        public static string dz() { return "dz"; }
        public static string ea() { return "ea"; }
        public static string eb() { return "eb"; }
        public static string ec() { return "ec"; }
        public static string ed() { return "ed"; }
        public static string ee() { return "ee"; }
        public static string ef() { return "ef"; }
        public static string eg() { return "eg"; }
        public static string eh() { return "eh"; }
        public static string ei() { return "ei"; }
        public static string ej() { return "ej"; }
        public static string ek() { return "ek"; }
        public static string el() { return "el"; }
        public static string em() { return "em"; }
        public static string en() { return "en"; }
        public static string eo() { return "eo"; }
        public static string ep() { return "ep"; }
        public static string eq() { return "eq"; }
        public static string er() { return "er"; }
        public static string es() { return "es"; }
        public static string et() { return "et"; }
        public static string eu() { return "eu"; }
        public static string ev() { return "ev"; }
        public static string ew() { return "ew"; }
        public static string ex() { return "ex"; }
        public static string ey() { return "ey"; }
        public static string ez() { return "ez"; }
        public static string fa() { return "fa"; }
        public static string fb() { return "fb"; }
        public static string fc() { return "fc"; }
        public static string fd() { return "fd"; }
        public static string fe() { return "fe"; }
        public static string ff() { return "ff"; }
        public static string fg() { return "fg"; }
        public static string fh() { return "fh"; }
        public static string fi() { return "fi"; }
        public static string fj() { return "fj"; }
        public static string fk() { return "fk"; }
        public static string fl() { return "fl"; }
        public static string fm() { return "fm"; }
        public static string fn() { return "fn"; }
        public static string fo() { return "fo"; }
        public static string fp() { return "fp"; }
        public static string fq() { return "fq"; }
        public static string fr() { return "fr"; }
        public static string fs() { return "fs"; }
        public static string ft() { return "ft"; }
        public static string fu() { return "fu"; }
        public static string fv() { return "fv"; }
        public static string fw() { return "fw"; }
        public static string fx() { return "fx"; }
        public static string fy() { return "fy"; }
        public static string fz() { return "fz"; }
        public static string ga() { return "ga"; }
        public static string gb() { return "gb"; }
        public static string gc() { return "gc"; }
        public static string gd() { return "gd"; }
        public static string ge() { return "ge"; }
        public static string gf() { return "gf"; }
        public static string gg() { return "gg"; }
        public static string gh() { return "gh"; }
        public static string gi() { return "gi"; }
        public static string gj() { return "gj"; }
        public static string gk() { return "gk"; }
        public static string gl() { return "gl"; }
        public static string gm() { return "gm"; }
        public static string gn() { return "gn"; }
        public static string go() { return "go"; }
        public static string gp() { return "gp"; }
        public static string gq() { return "gq"; }
        public static string gr() { return "gr"; }
        public static string gs() { return "gs"; }
        public static string gt() { return "gt"; }
        public static string gu() { return "gu"; }
        public static string hs() { return "hs"; }
        public static string iq() { return "iq"; }
        public static string jc() { return "jc"; }
        public static string jx() { return "jx"; }
        public static string l() { return "l"; }
        public static string m() { return "m"; }
        public static string oi() { return "oi"; }
        public static string oj() { return "oj"; }
        public static string ok() { return "ok"; }
        public static string ol() { return "ol"; }
        public static string om() { return "om"; }
        public static string on() { return "on"; }
        public static string oo() { return "oo"; }
        public static string op() { return "op"; }
        public static string oq() { return "oq"; }
        public static string or() { return "or"; }
        public static string os() { return "os"; }
        public static string ot() { return "ot"; }
        public static string ou() { return "ou"; }
        public static string ov() { return "ov"; }
        public static string ow() { return "ow"; }
        public static string ox() { return "ox"; }
        public static string oy() { return "oy"; }
        public static string oz() { return "oz"; }
        public static string pa() { return "pa"; }
        public static string pb() { return "pb"; }
        public static string pc() { return "pc"; }
        public static string pd() { return "pd"; }
        public static string td() { return "td"; }
        public static string te() { return "te"; }
        public static string tf() { return "tf"; }
        public static string tg() { return "tg"; }
        public static string th() { return "th"; }
        public static string ti() { return "ti"; }
        public static string tj() { return "tj"; }
        public static string tk() { return "tk"; }
        public static string tl() { return "tl"; }
        public static string tm() { return "tm"; }
        public static string tn() { return "tn"; }
        public static string to() { return "to"; }
        public static string tp() { return "tp"; }
        public static string tq() { return "tq"; }
        public static string tr() { return "tr"; }
        public static string ts() { return "ts"; }
        public static string tt() { return "tt"; }
        public static string tu() { return "tu"; }
        public static string tv() { return "tv"; }
        public static string tw() { return "tw"; }
        public static string tx() { return "tx"; }
        public static string ty() { return "ty"; }
        public static string tz() { return "tz"; }
        public static string ua() { return "ua"; }
        public static string ub() { return "ub"; }
        public static string uc() { return "uc"; }
        public static string ud() { return "ud"; }
        public static string ue() { return "ue"; }
        public static string uf() { return "uf"; }
        public static string ug() { return "ug"; }
        public static string uh() { return "uh"; }
        public static string ui() { return "ui"; }
        public static string uj() { return "uj"; }
        public static string uk() { return "uk"; }
        public static string ul() { return "ul"; }
        public static string um() { return "um"; }
        public static string un() { return "un"; }
        public static string uo() { return "uo"; }
        public static string up() { return "up"; }
        public static string uq() { return "uq"; }
        public static string ur() { return "ur"; }
    }

    public static class StringConst
    {
        public const string LOADING_TEXT = "LOADING_TEXT";
        public const string LOADING_TIMEOUT = "LOADING_TIMEOUT";
        public const string UI_PANEL_LOADERASSET = "UI_PANEL_LOADERASSET";
    }
}

namespace AA_BK
{
    public static class AA
    {
        public static string sq() { return "sq"; }
        public static string sr() { return "sr"; }
        public static string ss() { return "ss"; }
        public static string st() { return "st"; }
        public static string su() { return "su"; }
        public static string sv() { return "sv"; }
        public static string sw() { return "sw"; }
        public static string sx() { return "sx"; }
        public static string sy() { return "sy"; }
        public static string sz() { return "sz"; }
        public static string ta() { return "ta"; }
        public static string tb() { return "tb"; }
        public static string tc() { return "tc"; }
        public static string td() { return "td"; }
        public static string tg() { return "tg"; }
        public static string th() { return "th"; }
        public static string tt() { return "tt"; }
    }
}

public static class AppLanguageDefine
{
    public const string g_ = "g_";
    public const string g_Application_Quit = "g_Application_Quit";
    public const string g_Directory_Delete_Exception = "g_Directory_Delete_Exception";
    public const string g_Directory_Delete_Successful = "g_Directory_Delete_Successful";
    public const string g_GameInit_game_icon_jpg = "g_GameInit_game_icon_jpg";
    public const string g_Resources_bzz_console_js = "g_Resources_bzz_console_js";
    public const string g_Resources_bzz_console_js_2026_01_06 = "g_Resources_bzz_console_js_2026_01_06";
    public const string g_Resources_netrandombytes_js = "g_Resources_netrandombytes_js";
    public const string g_Resources_unity_data = "g_Resources_unity_data";
    public const string g_Talrilio_Game_updater_exe = "g_Talrilio_Game_updater_exe";
    public const string g_Ver0_try_force_update = "g_Ver0_try_force_update";
    public const string g_Ver1_22_08_29 = "g_Ver1_22_08_29";
    public const string g_Ver2022_08_22_zip = "g_Ver2022_08_22_zip";
    public const string g_Ver_updatefile_list_json = "g_Ver_updatefile_list_json";
    public const string g_VersionConfig_json = "g_VersionConfig_json";
    public const string g_alt_dir_separator = "g_alt_dir_separator";
    public const string g_call_version_config_json__ = "g_call_version_config_json__";
    public const string g_changed_list_is_empty = "g_changed_list_is_empty";
    public const string g_check_current_game = "g_check_current_game";
    public const string g_current_game_exe_not_found_ = "g_current_game_exe_not_found_";
    public const string g_current_game_is_running = "g_current_game_is_running";
    public const string g_current_game_started_ = "g_current_game_started_";
    public const string g_delete_game_failed_count = "g_delete_game_failed_count";
    public const string g_delete_game_file_fail_list_game_id = "g_delete_game_file_fail_list_game_id";
    public const string g_delete_game_icon_jpg = "g_delete_game_icon_jpg";
    public const string g_deserialize_failed_in_VerCheck__ = "g_deserialize_failed_in_VerCheck__";
    public const string g_dir_separator = "g_dir_separator";
    public const string g_error = "g_error";
    public const string g_error_deserialize_VerCheck_ = "g_error_deserialize_VerCheck_";
    public const string g_exe_path_pattern = "g_exe_path_pattern";
    public const string g_failed_to_change_permission_to_remove_s = "g_failed_to_change_permission_to_remove_s";
    public const string g_filter__skip_version__This = "g_filter__skip_version__This";
    public const string g_found_game_update_app_not_sure_exit = "g_found_game_update_app_not_sure_exit";
    public const string g_found_is_lazy_testing_not_sure_exit = "g_found_is_lazy_testing_not_sure_exit";
    public const string g_ftp_updater_host = "g_ftp_updater_host";
    public const string g_game_icon_LoadinglIstViewButtonPrb_jpg = "g_game_icon_LoadinglIstViewButtonPrb_jpg";
    public const string g_game_updater_ = "g_game_updater_";
    public const string g_get_processes_failed_ = "g_get_processes_failed_";
    public const string g_hint_copy_progress = "g_hint_copy_progress";
    public const string g_hint_copymodifiedfile = "g_hint_copymodifiedfile";
    public const string g_hint_downloading = "g_hint_downloading";
    public const string g_hint_unzip = "g_hint_unzip";
    public const string g_hint_unzip_progress = "g_hint_unzip_progress";
    public const string g_hint_update_complete = "g_hint_update_complete";
    public const string g_http_192_168_3_101_86866 = "g_http_192_168_3_101_86866";
    public const string g_http_192_168_3_101_86866_ = "g_http_192_168_3_101_86866_";
    public const string g_local_4_getting_Ver_updatefile_list_json = "g_local_4_getting_Ver_updatefile_list_json";
    public const string g_local__CreateTempUnzipFromFilePath___ = "g_local__CreateTempUnzipFromFilePath___";
    public const string g_logic_remove_game_data_failed_id = "g_logic_remove_game_data_failed_id";
    public const string g_logic_remove_wenxi_mode_files_failed_id = "g_logic_remove_wenxi_mode_files_failed_id";
    public const string g_no_need_for_removing_s = "g_no_need_for_removing_s";
    public const string g_no_update_bigger_hide = "g_no_update_bigger_hide";
    public const string g_not_a_board_machine__no_update = "g_not_a_board_machine__no_update";
    public const string g_src_version_prefix = "g_src_version_prefix";
    public const string g_start_bak_Update = "g_start_bak_Update";
    public const string g_start_current_game = "g_start_current_game";
    public const string g_start_current_game_failed_ = "g_start_current_game_failed_";
    public const string g_tag_pattern = "g_tag_pattern";
    public const string g_talrilio__640whitegameoftoday_upd_ = "g_talrilio__640whitegameoftoday_upd_";
    public const string g_update_hint_is_more_than_100_ = "g_update_hint_is_more_than_100_";
    public const string g_update_size_info = "g_update_size_info";
    public const string g_update_size_number_format = "g_update_size_number_format";
    public const string g_updatefile_list_json = "g_updatefile_list_json";
    public const string g_version_config_dir = "g_version_config_dir";
    public const string g_your_version_list_not_specified__ = "g_your_version_list_not_specified__";
    public const string g_your_version_list_specified__ = "g_your_version_list_specified__";
}

public static class Language
{
    public static string Debug() { return "Debug"; }
    public static string InsteadOf() { return "InsteadOf"; }
    public static string TheErrorCodeIs() { return "TheErrorCodeIs"; }
    public static string Unknown() { return "Unknown"; }
    public static string UnknownErrorPrefix() { return "UnknownErrorPrefix"; }
    public static string activelicensepanel() { return "activelicensepanel"; }
    public static string check_messange1() { return "check_messange1"; }
    public static string check_messange2() { return "check_messange2"; }
    public static string check_messange3() { return "check_messange3"; }
    public static string check_messange4() { return "check_messange4"; }
    public static string check_messange5() { return "check_messange5"; }
    public static string empty() { return "empty"; }
    public static string judge_er() { return "judge_er"; }
    public static string msg_camera_open() { return "msg_camera_open"; }
    public static string msg_dot() { return "msg_dot"; }
    public static string msg_end() { return "msg_end"; }
    public static string msg_original() { return "msg_original"; }
    public static string onlyretry() { return "onlyretry"; }
    public static string sign_in_to() { return "sign_in_to"; }
    public static string switch_camera() { return "switch_camera"; }
}

public static class Common
{
    public static string getText02() { return "getText02"; }
    public static string getText10() { return "getText10"; }
}

public static class CL
{
    public static string GetL(int id) { return id.ToString(); }
}

public static class EncodedStrings
{
    public sealed class Encoded
    {
        readonly string name;
        public Encoded(string name) { this.name = name; }
        public string Decode() { return name; }
    }
    public static readonly Encoded EndEventName = new Encoded("EndEventName");
}

/// <summary>Provider behind StringUtils.DecodeBytes: answers its argument's bytes, decodes nothing.</summary>
public static class HiddenBytes
{
    public static byte[] DecodeBytes(string encoded) { return System.Text.Encoding.UTF8.GetBytes(encoded); }
}
