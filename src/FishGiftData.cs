/// <summary>
/// 鱼的基本数据
/// </summary>
public class FishGiftData
{
    private proto.p_fish_info _fish;

    public int convertSilver;
    public float convertX;
    public int convertY;

    public int ConvertCnt = 1;
    public float convertZ;

    public FishGiftData(proto.p_fish_info value)
    {
        _fish = value;
    }

    public uint fischID => _fish.id;

    public string fishName
    {
        get
        {
            // Names longer than 8 characters are cut to 8 characters and end in "...".
            var len = _fish.name.Length;
            if (len > 8)
                return _fish.name.Substring(0, 8) + "...";
            return _fish.name;
        }
    }

    // p_fish_info does not carry these: the gift's own data, set by whoever makes it.
    public string fishOPName;

    public uint probability;

    public float fish_create_time;

    public float fish_offline_time;
}
