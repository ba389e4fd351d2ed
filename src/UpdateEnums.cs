/// <summary>
/// 更新方式
/// </summary>
public enum UpdateMode
{
    checkOnly = 0,
    lazyUpdate = 1,
    forceUpdate = 2,
    testUpdate = 3,
}

/// <summary>
/// 更新状态
/// </summary>
public enum UpdateState
{
    none = 0,
    download = 1,
    unzip = 2,
    update = 3,
    complete = 4,
}

/// <summary>
/// 日志上传方式
/// </summary>
public enum LogUploadMode
{
    none = 0,
    current = 1,
    pre = 2,
    all = 3,
    /// <summary>
    /// Values from 99 up sit apart from the 0 to 3 range; keep the numbers stable if they are
    /// stored.
    /// </summary>
    pay = 99,
    update_fail = 100,
    download_game_fail = 101,
}
