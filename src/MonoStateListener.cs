/*
 * Relays a GameObject's enable, disable and destroy events to optional subscribers. Each event
 * first calls its parameterless Action and then its MonoStateCallback with the GameObject.
 */
using UnityEngine;

public class MonoStateListener :  MonoBehaviour
{
    public System.Action OnEnableHandle;
    public System.Action OnDisableHandle;
    public System.Action OnDestroyHandle;
    public MonoStateCallback OnEnableCallback;//物体激活时通知
    public MonoStateCallback OnDisableCallback;//物体不激活时通知
    public MonoStateCallback OnDestroyCallback;//物体消失后通知

    void OnEnable()
    {
		if (OnEnableHandle != null)
		{
			OnEnableHandle();
		}

        if (OnEnableCallback != null) 
        {
            OnEnableCallback(this.gameObject);
        }
    }
    void OnDisable() 
    {
		if (OnDisableHandle != null)
		{
			OnDisableHandle();
		}

        if (OnDisableCallback != null)
        {
            OnDisableCallback(this.gameObject);
        }
    }

    void OnDestroy() 
    {
		if (OnDestroyHandle != null)
		{
			OnDestroyHandle();
		}

        if (OnDestroyCallback != null)
        {
            OnDestroyCallback(this.gameObject);
        }

        // After the destroy notifications, all six delegates are cleared, so the destroyed
        // component keeps no references to subscribers.
        OnEnableHandle = null;
        OnDisableHandle = null;
        OnDestroyHandle = null;

        OnEnableCallback = null;
        OnDisableCallback = null;
        OnDestroyCallback = null;
    }
}
