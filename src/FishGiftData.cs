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

    public uint fischID => _fish.fishId;

    public string fishName
    {
        get
        {
            // Names longer than 8 characters are cut to 8 characters and end in "...".
            var len = _fish.fishName.Length;
            if (len > 8)
                return _fish.fishName.Substring(0, 8) + "...";
            return _fish.fishName;
        }
    }

    public string fishOPName => _fish.op_fish_name;

    public uint probability => _fish.probability;

    public float fish_create_time => _fish.fish_create_time;

    public float fish_offline_time => _fish.fish_offline_time;
}
