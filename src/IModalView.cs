using UnityEngine;

/// <summary>
/// 这个是一个resizableview
/// 1。处理全体的resize（屏幕大小变化的时候重做格局，处理视频宽高比变化的时候的界面变化）
/// 2。处理callback
/// </summary>
public interface IModalView
{
    /// <summary>
    /// Takes no size arguments, so implementers must read the current screen and video dimensions
    /// themselves.
    /// </summary>
    void DoResize();
    /// <summary>
    /// The view's close callback, called when its background (ModalPanelBg) is clicked.
    /// </summary>
    void onCloseBtnClick();

}
