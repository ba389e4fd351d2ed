/*
 * Names the fields of device and game settings as numbered enum members.
 */
namespace lo
{
    /// <summary>
    /// 设备设置字段
    /// </summary>
    public enum DeviceSettingField
    {
        /// <summary>
        /// Device settings have a single field, id.
        /// </summary>
        id = 0,
    }

    /// <summary>
    /// 游戏设置字段
    /// </summary>
    public enum GameSettingField
    {
        /// <summary>
        /// Game fields run from id at 0 to gameData at 25 without gaps.
        /// </summary>
        id = 0,
        name = 1,
        intro = 2,
        type = 3,
        status = 4,
        sort = 5,
        idleVideo = 6,
        overlayDisable = 7,
        recomment = 8,
        doubleplayer = 9,
        isNewGame = 10,
        time = 11,
        exe = 12,
        LT = 13,
        RT = 14,
        LS = 15,
        R = 16,
        LB = 17,
        RB = 18,
        Y = 19,
        B = 20,
        A = 21,
        X = 22,
        KeyDesc = 23,
        appData = 24,
        gameData = 25,
    }
}
