/*
 * Base MonoBehaviour whose Awake calls the initVar hook, so overrides of Awake must call base to
 * keep it.
 */
using common;
using System;
using UnityEngine;

public class MonoBase : MonoBehaviour
{
    protected virtual void Awake()
    {
        initVar();
    }

    protected virtual void initVar()
    {
    }

    protected virtual void removeToplistenersEvent()
    {
    }

}

public class NodeVarType
{
    public Var @var;
    public Transform transform;
    public string name;
    public Type type;
}
