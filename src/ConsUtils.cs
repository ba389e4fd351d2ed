/// <summary>
/// Paths of a game's media under GameIconCache.GameRes ({0} = game id).
/// </summary>
public class ConsUtils
{
    public const string PATH_GAME_CONTENT_ICON_JPG = "{0}.jpg";
    public const string PATH_GAME_CONTENT_VIDEO_MP4 = "{0}.mp4";
    public const string PATH_FILE = "file://";
}
