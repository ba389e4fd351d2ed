using UnityEngine;

/// <summary>
/// 模式窗口，一般带阴影的，是系统必然存在的，唯一的，关闭之后系统一般会销毁本panel和panel的内容；对应的实现是modal panel
/// </summary>
public interface IModalPanel
{
    //键盘返回键按下时其被调用
    void BackKeyDown();
    //该panel的优先级，用于处理弹出时盖到别的模式界面上的问题
    uint priority { get; }
    //给出现的模式提供一个定位
    float topdownoffset { get; }
}
