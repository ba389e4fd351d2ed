/// <summary>
/// 业务基类
/// </summary>
///

using System;

namespace common
{
    public class ModuleBase
    {
        /// <summary>
        /// 模块ID
        /// </summary>
        public int moduleId { get; private set; }

        public ModuleBase(int id)
        {
            moduleId = id;
            // This runs in the base constructor, before any subclass constructor body; subclasses
            // must override it, since the base version throws.
            OnInit();
        }

        /// <summary>
        /// 业务模块的协议处理等
        /// </summary>
        protected virtual void OnInit()
        {
            throw new Exception(Common.getText10());
        }

        /// <summary>
        /// 整体通知事件分发
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="evt_id"></param>
        /// <param name="handler"></param>
        /// <param name="param"></param>
        public void notifyCommonEvent<T>(int evt_id, T handler, object param = null)
        {
            NotificationManager.GetInstance().notifyCommonEvent<T>(evt_id, handler, param);
        }

        /// <summary>
        /// 整体通知事件分发
        /// </summary>
        /// <param name="evt_id"></param>
        /// <param name="param"></param>
        public void notifyCommonEvent(int evt_id, object param = null)
        {
            NotificationManager.GetInstance().notifyCommonEvent<object>(evt_id, null, param);
        }
    }
}
