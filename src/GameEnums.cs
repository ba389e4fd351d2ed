/// <summary>
/// 成人验证类型
/// </summary>
public enum AdultVerifyType
{
    None = 0,
    Q = 1,
    Y = 2,
    N = 3,
}

/// <summary>
/// 充值开关状态
/// </summary>
internal enum ChargeSwitchState
{
    none = 0,
    open = 1,
    closed = 2,
}

/// <summary>
/// 游戏帮助方式
/// </summary>
public enum GameHelpMode
{
    help = 0,
    renew = 1,
    shutdown = 2,
    none = 3,
}

/// <summary>
/// 游戏状态
/// </summary>
public enum GameStatus
{
    normal = 0,
    @add = 1,
    del = 2,
    hide = 3,
    cloud = 4,
}

/// <summary>
/// 游戏分类
/// </summary>
public enum GameType
{
    /// <summary>
    /// Starts at 1 with no zero member, so an unset GameType equals 0, which has no name.
    /// </summary>
    JueSeBanYan = 1,
    TiYuJingJi = 2,
    XiuXianYuLe = 3,
    JiaShiJingJi = 4,
    GeDouYouXi = 5,
    MaoXianJieMi = 6,
    KongBuYouXi = 7,
    BaoZangXiaoGuan = 8,
}

/// <summary>
/// 按键类型
/// </summary>
internal enum KeyType
{
    none = 0,
    io = 1,
    usb_map_key = 2,
}

/// <summary>
/// 支付方式
/// </summary>
public enum PayType
{
    /// <summary>
    /// Likewise the default value 0 is not a named payment type.
    /// </summary>
    weimaqi = 1,
    dorvibex = 2,
    dorvibex_sdk = 3,
}

/// <summary>
/// 游戏视频状态的回调
/// </summary>
/// <param name="gameId"></param>
public delegate void GameVideoState(int gameId);
