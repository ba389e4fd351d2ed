/*
 * Collects string constants used as tag and state names, plus one mutable static counter. Because
 * they are const, their values are copied into each place that uses them when that code is
 * compiled, so a changed value takes effect only once the using code is rebuilt.
 */
namespace Globe
{
    public class Tags
    {
        public const string Ground = "Ground";
        /// <summary>
        /// COnceOn, heshui and MultConceOn are matched by their string values, which differ from
        /// the constant names, so searching data for the constant name will not find the literal.
        /// </summary>
        public const string COnceOn = "huimai";
        public const string heshui = "abu";
        public const string MultConceOn = "hbd";
        /// <summary>
        /// Doo and Door hold the same string, so a check against either one matches the same
        /// objects.
        /// </summary>
        public const string Doo = "Door";
        public const string FruitGreen = "FruitGreen";
        public const string FruitRed = "FruitRed";
        public const string FruitOrange = "FruitOrange";
        public const string FruitYellow = "FruitYellow";
        public const string FruitWhite = "FruitWhite";
        public const string Bomb = "Bomb";
        public const string Candy = "Candy";
        public const string Player = "Player";
        public const string CandyHuge = "CandyHuge";
        public const string PlayerVer = "PlayerVer";
        public const string PlayerHor = "PlayerHor";
        public const string Monster = "Monster";
        public const string BG = "BG";
        public const string Ball = "Ball";

		public const string Mosquito = "Mosquito";
        public const string Mosquito2 = "Mosquito2";

        public const string Boss = "Boss";
        public const string Gift = "Gift";
        /// <summary>
        /// 门
        /// </summary>
        public const string Door = "Door";
        /// <summary>
        /// 加10分
        /// </summary>
        public const string Gift10 = "Gift10";
        /// <summary>
        /// 加20分
        /// </summary>
        public const string Gift20 = "Gift20";
        /// <summary>
        /// 加30分
        /// </summary>
        public const string Gift30 = "Gift30";
        /// <summary>
        /// 加40分
        /// </summary>
        public const string Gift40 = "Gift40";
        /// <summary>
        /// 加50分
        /// </summary>
        public const string Gift50 = "Gift50";

        public const string GiftPath = "GiftPath";

        public const string UnUse = "UnUse";

        /// <summary>
        /// 蘑菇 使用状态
        /// </summary>
        public const string MOGU = "MOGU";

        /// <summary>
        /// 体积 小的标识
        /// </summary>
        public const string Small = "Small";

        public const string Middle = "Middle";

        public const string Big = "Big";

        public const string Baozi = "Baozi";

        public const string Baozi1 = "Baozi1";

        /// <summary>
        /// 清除海洋的炸弹的TAG
        /// </summary>
        public const string ClearOceanCube = "ClearOceanCube";

        /// <summary>
        /// abc is the only member that is not const: one static int shared by every caller,
        /// starting at 0, which any code can change.
        /// </summary>
        public static int abc = 0;

        /// <summary>
        /// 清除水果的炸弹的TAG
        /// </summary>
        public const string ClearFruitCube = "ClearFruitCube";

        /// <summary>
        /// 敌人
        /// </summary>
        public const string Enemy = "Enemy";

        public const string GameItem = "GameItem";

        public const string Pre = "Pre";
        public const string Next = "Next";

        /// <summary>
        /// 视频神奇森林item
        /// </summary>
        public const string VideoItem = "VideoItem";
        public const string Target = "Target";

        public const string River = "River";

    }
}
