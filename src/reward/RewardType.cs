/*
 * Reward kinds: gold at 0, diamond at 1, then item1 to item15 at 2 to 16.
 */
namespace reward
{
    /// <summary>
    /// 奖励类型
    /// </summary>
    public enum RewardType
    {
        /// <summary>
        /// Unlike e_item_type, gold is 0 here, not 1.
        /// </summary>
        gold = 0,
        diamond = 1,
        item1 = 2,
        item2 = 3,
        item3 = 4,
        item4 = 5,
        item5 = 6,
        item6 = 7,
        item7 = 8,
        item8 = 9,
        item9 = 10,
        item10 = 11,
        item11 = 12,
        item12 = 13,
        item13 = 14,
        item14 = 15,
        item15 = 16,
    }
}
