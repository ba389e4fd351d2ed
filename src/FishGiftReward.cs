/// <summary>
/// Holds one gift reward's identifiers, type strings and request and response numbers.
/// </summary>
public class FishGiftReward
{
    public string name;
    public uint id;
    public string type;
    public string createId;
    public string dataType;
    public uint req_req;
    public uint rsp_rsp;
}

//请求参数
public class StateObj
{
    public uint requestId;
}
