using UnityEngine;

namespace component
{
    /// <summary>
    /// 列表显示对象内包含的接口
    /// </summary>
    public interface IItemRenderer
    {
        /// <summary>
        /// Generic per call, so one renderer can be handed any data type; implementers must check
        /// the type themselves.
        /// </summary>
        void setData<T>(T d);
    }

    /// <summary>
    /// Passes both the row index and the related object, so handlers need no lookup by index.
    /// </summary>
    public delegate void OnItemClickHandler(int index, object relateobject);
    /// <param name="newIndex"></param>
    /// <param name="oldIndex"></param>
    public delegate void OnSelectedChanged(int newIndex, int oldIndex);
    /// <param name="sender"></param>
    public delegate void OnMouseDownHandler(RepeatButton sender);
    /// <param name="eventData"></param>
    public delegate void OnPointerEventHandler(UnityEngine.EventSystems.PointerEventData eventData);
    /// <param name="value"></param>
    public delegate void OnValueChanged(float value);
    /// <summary>
    /// 滚动消息
    /// </summary>
    public delegate void OnDateScroll();
    /// <summary>
    /// 年月日滚动到终点
    /// </summary>
    public delegate void OnDateSelectChanged();
}
