/*
 * Writes timestamped lines about app start and quit, page entries and exits, back navigation,
 * clicks and detail objects to a log file, and keeps one object named PayCoinLog alive across
 * scene loads. Every public method first makes sure the file writer is open, then appends one
 * line. When the port config's Log value is 1 or less, nothing is opened and every line is
 * skipped. On application quit a final line is written and the writer is closed.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class PayCoinLog : MonoBehaviour
{
    public static PayCoinLog Instance;

    private StreamWriter writer;
    protected void Awake()
    {
        // An existing instance on an object named PayCoinLog wins; otherwise this object takes its
        // place. Start then destroys any object that did not become the instance.
        if (Instance != null && Instance.gameObject.name == "PayCoinLog")
        {
            return;
        }
        Instance = this;
    }

    void Start()
    {
        if (Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            if (Instance.gameObject.name == "PayCoinLog")
            {
                DontDestroyOnLoad(this.gameObject);
            }
        }


        OnInfo();
    }

    private void OnOpenLog()//开启日志保存
    {
        if (CommonModel.Instance.ReadPortConfig().Log <= 1)
        {
            return;
        }
        if (writer == null)
        {
            // One folder per day and one file per start time, e.g.
            // <FilePath>/2024-03-05/14.15.30.log.
            string path = Path.Combine(Config.FilePath, DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("HH.mm.ss") + ".log");
            string fileDir = Path.GetDirectoryName(path);
            FileInfo fileInfo = new FileInfo(path);
            
            try
            {
                // The folder and an empty file are created first. Failures here are only logged,
                // and AppendText below can still fail on its own.
                if (!Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }
                if (!File.Exists(path))
                {
                    fileInfo.CreateText().Close();
                }

            }
            catch (Exception ex)
            {

                Debug.Log(ex.Message);
            }
            
            try
            {
                writer = fileInfo.AppendText();
                // Each WriteLine is flushed at once, so lines are not held in a buffer if the app
                // stops without reaching OnApplicationQuit.
                writer.AutoFlush = true;
            }
            catch (Exception ex)
            {

                Debug.Log(ex.Message);
            }
        }
    }


    public void OnInfo()
    {
        OnOpenLog();
        OnLoginfo(DateTime.Now.ToString() + "开始打印日志");
    }


    public void OnCloseInfo() {

        OnOpenLog();
        OnLoginfo(DateTime.Now.ToString() + "日志打印完毕");
        
    }

    public void OnClick(int clickId)
    {
        OnOpenLog();
        // The logged id is one higher than the argument: a clickId of 0 is written as 1.
        OnLoginfo(DateTime.Now.ToString() + "点击id：" + (clickId+1));
    }

    public void OnShowDetail(object info)
    {
        OnOpenLog();
        OnLoginfo(DateTime.Now.ToString() + "日志详情：" + ((info != null)?info.ToString():null));
    }

    public void OnInfo(int pageId) {
        OnOpenLog();
        OnLoginfo(DateTime.Now.ToString() + "进入页面：" + pageId);
    }
    public void OnExit(int pageId)
    {
        OnOpenLog();
        OnLoginfo(DateTime.Now.ToString() + "退出页面：" + pageId);
    }

    public void OnBack(int shangYiyeId)
    {
        OnOpenLog();
        OnLoginfo(DateTime.Now.ToString() + "返回上一页：" + shangYiyeId);
    }

    void OnLoginfo(string info) {
        if (writer != null)
        {
            // Write errors are swallowed, so logging never throws into callers.
            try
            {
                writer.WriteLine(info);
            }
            catch (Exception)
            {
            }
            
        }
        
    }

    void OnApplicationQuit()
    {
        OnCloseInfo();
        if (writer != null)
        {
            writer.Close();
            writer = null;
        }
        
    }
}
