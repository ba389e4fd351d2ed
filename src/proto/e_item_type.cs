/*
 * Protobuf enum whose wire names and values match its members: gold 1, diamond 2.
 */
namespace proto
{
    [ProtoBuf.ProtoContract(Name = "e_item_type")]
    public enum e_item_type
    {
        [ProtoBuf.ProtoEnum(Name = "gold", Value = 1)]
        gold = 1,
        [ProtoBuf.ProtoEnum(Name = "diamond", Value = 2)]
        diamond = 2,
    }
}
