using common;
using UnityEngine;

/// <summary>
/// The program's start: the scenes hold this behaviour, which makes the start-up calls and the
/// per-step ticks that the rest of the program waits on.
/// </summary>
public class AppRoot : MonoBehaviour
{
    void Awake()
    {
        LayerManager.GetInstance().Init(Screen.width, Screen.height);
        ProtoMeditor.register(new VoTransfer());
        ModuleInitor.Init();
        SocketLoadingProxy.GetInstance().SetAdapter(LoadingProxy.getInstance());
        CommonModel.Instance.MachineID = SystemInfo.deviceUniqueIdentifier;
        CommonModel.Instance.OrderURL = CommonModel.Instance.MachineID;
    }

    System.Collections.IEnumerator Start()
    {
        module.serialport.SerialPortModuleController.DEKA_Controller.Connect();
        var portConfig = CommonModel.Instance.ReadPortConfig();
        if (!string.IsNullOrEmpty(portConfig.SocketHost))
        {
            SocketConnection.GetInstance().Connect(portConfig.SocketHost, portConfig.SocketPort);
        }
        // The code's reply opens the push channel, which UIGameCenter's Start makes: the request
        // waits a frame, so every Start has run whatever their order.
        yield return null;
        if (HttpRequest.Instance != null)
        {
            HttpRequest.Instance.GetQRCodeFromPinter();
            HttpRequest.Instance.SendGameIdList();
        }
    }

    void Update()
    {
        SocketConnection.GetInstance().update();
        SerialPortUtils.Instance.update();
        TcpHitTestConnection.Instance().update();
        DorvibexTcpConnection.GetInstance().update();
    }

    void FixedUpdate()
    {
        TimerUtils.getInstance().Tick();
    }
}
