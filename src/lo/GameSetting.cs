namespace lo
{
    /// <summary>
    /// One game of the lobby's table, its fields in GameSettingField order (the table is read by
    /// reflection in this order).
    /// </summary>
    public class GameSetting
    {
        public int id;
        public string name;
        public string intro;
        public GameType type;
        public GameStatus status;
        public int sort;
        public bool idleVideo;
        public bool overlayDisable;
        public bool recomment;
        public bool doubleplayer;
        public bool isNewGame;
        public int time;
        public string exe;
        public string LT;
        public string RT;
        public string LS;
        public string R;
        public string LB;
        public string RB;
        public string Y;
        public string B;
        public string A;
        public string X;
        public string KeyDesc;
        public string appData;
        public string gameData;
    }

    /// <summary>
    /// One device of the table, keyed by its login token.
    /// </summary>
    public class DeviceSetting
    {
        public string id;
    }

    public class GameSettingFilter : LocalDataFilter<GameSetting>
    {
    }

    public class DeviceSettingFilter : LocalDataFilter<DeviceSetting>
    {
    }
}
