/*
 * Contract for a date list item, plus the alignment and menu option kinds used by components.
 */
using UnityEngine;

namespace component
{
    /// <summary>
    /// 日期列表显示对象的接口
    /// </summary>
    public interface IDateItemRenderer
    {
        bool selected { get; set; }
        bool today { get; set; }
        bool gray { get; set; }
        int day { get; set; }
        bool active { get; set; }
    }

    /// <summary>
    /// 对齐方式
    /// </summary>
    public enum AlignType
    {
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2,
    }

    /// <summary>
    /// 菜单选项类型
    /// </summary>
    public enum MenuListOptionType
    {
        /// <summary>
        /// content, seperator and spacer tell menu entries apart and are numbered 0 to 2.
        /// </summary>
        content = 0,
        seperator = 1,
        spacer = 2,
    }
}
