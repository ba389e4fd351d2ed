using UnityEngine;

/// <summary>
/// 带sub panel的panel应该集成这个接口。main panel必须继承modal panel。
/// 带sub panel的panne都应注册到mainpanel中的MainPanel下的属性中去。
/// 语言信息分属main panel和sub panel。其名应规范为：
/// main panel的多语言信息名：panel的名字加下划线加messages，如 UserLoginRegPanel_messages
/// sub panel的多语言信息名：如果有专属的sub panel，则是sub panel名字加下划线加messages，如果没有，则是main panel名字加下划线加messages
/// </summary>
public interface ISubPanel
{
    //这个sub panel所用语言信息的semaphore，每个sub panel只需指向一个，没有特殊情况，可以是main panel的semaphore
    string[] semaphores { get; }
}
