/*
 * Keeps one external guard process running beside this game and sends it heartbeat lines over its
 * standard input. Start waits two seconds. It then adopts a running process with the guard's name,
 * or launches the guard executable from the game's own folder, and after two more seconds sends
 * the first heartbeat; a repeating monitor timer sends later ones. When a heartbeat finds the
 * process exited, or the write fails, the reference is dropped and a coroutine relaunches the
 * guard and sends a fresh heartbeat. The static entry points find the component in the scene to
 * kill all guard processes, re-arm the monitor, or stop monitoring before a final heartbeat.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using System;
using UnityEngine;

public class ProcessGuard : MonoBehaviour
{
    public const string GuardProcessName = "GameCenterGuard.exe";
    
    /// <summary>
    /// Target of every heartbeat; while it is null, as before discovery or during a relaunch,
    /// SendGuardHeartbeat does nothing.
    /// </summary>
    private Process _guardProcess = null;
    /// <summary>
    /// Id of the repeating monitor timer; 0 means none is running, which the start and release
    /// methods check to avoid doubles.
    /// </summary>
    private int _monitorTimer = 0;
    
    void Start()
    {
        // Discovery runs as a coroutine while the monitor starts at once; a tick that lands before
        // discovery finishes finds no process and is a no-op.
        StartCoroutine(FindOrStartGuard());
        // 开启守护进程监控（每15秒检查一次）
        StartGuardProcessMonitor();
    }
    
    /// <summary>
    /// 查找或启动Guard进程（一致性检测：存在就直接使用，不存在就启动）
    /// </summary>
    IEnumerator FindOrStartGuard()
    {
        yield return new WaitForSeconds(2f);
        
        // 先尝试查找已存在的Guard进程
        Process foundProcess = FindExistingGuardProcess();
        
        if (foundProcess != null)
        {
            // 找到已存在的进程，直接使用
            _guardProcess = foundProcess;
            Log.Instance.Print(aa.a.ol() + _guardProcess.Id.ToString());
        }
        else
        {
            // 未找到进程，启动新进程
            StartGuardProcess();
        }
        
        yield return new WaitForSeconds(2f);
        // This first heartbeat is logged on success, while the timer's periodic ones are silent.
        SendGuardHeartbeat(true);
    }
    
    /// <summary>
    /// 查找已存在的Guard进程
    /// </summary>
    Process FindExistingGuardProcess()
    {
        // Process lookup by name takes the name without its extension, so the configured file name
        // is stripped first.
        string processName = Path.GetFileNameWithoutExtension(aa.a.om());
        Process[] processes = Process.GetProcessesByName(processName);
        
        if (processes.Length > 0)
        {
            // 找到多个时返回第一个
            return processes[0];
        }
        
        return null;
    }

    /// <summary>
    /// 启动Guard进程
    /// </summary>
    bool StartGuardProcess()
    {
        // 获取主程序目录
        string mainDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        // The guard is expected next to the game's main module; if it is missing, nothing starts,
        // the result is ignored by callers and _guardProcess is left unchanged.
        string guardPath = Path.Combine(mainDir, aa.a.om());

        if (!File.Exists(guardPath))
        {
            Log.Instance.Print(aa.a.on());
            return false;
        }
        
        // 启动Guard进程
        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.WorkingDirectory = mainDir;
        startInfo.FileName = guardPath;
        // Shell execution must be off for .NET to allow redirecting standard input.
        startInfo.UseShellExecute = false;
        // Redirected input is needed so SendGuardHeartbeat can write heartbeat commands.
        startInfo.RedirectStandardInput = true;

        // 保存进程引用
        _guardProcess = Process.Start(startInfo);
        
        Log.Instance.Print(aa.a.oo() + _guardProcess.Id.ToString());
        
        return true;
    }

    private void StartGuardProcessMonitor()
    {
        // Arming only when no id is held keeps repeated calls, such as from StartProcGuardOnly,
        // from stacking monitors.
        if (_monitorTimer == 0) 
        {
            _monitorTimer = common.TimerUtils.getInstance().StartTimer(int.MaxValue, null, OnMonitorTick, 15.0f);
        }
    }

    private void ReleaseMonitorTimer()
    {
        // Zeroing the id after stopping lets StartGuardProcessMonitor arm a new timer later.
        if (_monitorTimer > 0) 
        {
            common.TimerUtils.getInstance().StopTimer(_monitorTimer);
            _monitorTimer = 0;
        }
    }
    
    /// <summary>
    /// 监控Guard进程状态
    /// </summary>
    void OnMonitorTick(float deltaTime)
    {
        // Periodic heartbeats pass false, so only failures and restarts are logged.
        SendGuardHeartbeat(false);
    }

    private void SendGuardHeartbeat(bool isEchoLog = false)
    {
        if (_guardProcess != null) 
        {
            // An exited guard sends no heartbeat this tick; the restart coroutine sends one after
            // launching the replacement.
            if (_guardProcess.HasExited) 
            {
                _guardProcess = null;
                StartCoroutine(RestartingGuardProcessCoroutine());
                return;
            }
            else 
            {
                int selfPID = System.Diagnostics.Process.GetCurrentProcess().Id;
                // The command is formatted from a fixed pattern with the literal 1 and this game's
                // process id.
                string command = string.Format(aa.a.op(), 1, selfPID);
                bool isSucc = false;
                
                // isSucc becomes true only if both the write and the flush return without
                // throwing.
                try
                {
                    _guardProcess.StandardInput.WriteLine(command);
                    _guardProcess.StandardInput.Flush();
                    isSucc = true;
                    
                    if (isEchoLog) 
                    {
                        Log.Instance.Print(aa.a.oq());
                    }
                }
                catch 
                {
                }

                // Any write failure is treated as a dead guard. If Kill or Dispose throws, the old
                // reference stays until StartGuardProcess replaces it, and the restart still runs.
                if (!isSucc)
                {
                    Log.Instance.Print(aa.a.or());
                    try
                    {
                        _guardProcess.Kill();
                        _guardProcess.Dispose();
                        _guardProcess = null;
                    }
                    catch 
                    {
                    }
                    StartCoroutine(RestartingGuardProcessCoroutine());
                }
            }
        }
    }

    IEnumerator RestartingGuardProcessCoroutine()
    {
        // Waits two seconds before relaunching and two more before the logged heartbeat, which
        // targets whatever process StartGuardProcess stored.
        yield return new WaitForSeconds(2f);
        StartGuardProcess();
        yield return new WaitForSeconds(2f);
        
        SendGuardHeartbeat(true);
    }
    
    private void KillGuardProcesses()
    {
        // The monitor stops first so no tick relaunches a guard mid-cleanup. Every process with
        // the guard's name is killed, one failure does not stop the rest, and _guardProcess is
        // left set.
        ReleaseMonitorTimer();
        
        Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(aa.a.om()));
        for (int i = 0; i < processes.Length; i++)
        {
            try
            {
                Log.Instance.Print(aa.a.os() + processes[i].Id.ToString());
                processes[i].Kill();
            }
            catch
            {
            }
        }
    }
    
    void OnDestroy()
    {
        // Only the timer is released here; a running guard process keeps running.
        ReleaseMonitorTimer();
    }
    
    /// <summary>
    /// 清理所有Guard进程（给其他脚本调用的接口）
    /// </summary>
    public static void CloseOtherGuardProcess()
    {
        // Acts on the first ProcessGuard found and does nothing if there is none; destroying its
        // GameObject also runs OnDestroy.
        ProcessGuard processGuard = FindObjectOfType<ProcessGuard>();
        if (processGuard != null)
        {
            try
            {
                processGuard.KillGuardProcesses();
                Destroy(processGuard.gameObject);
            }
            catch (Exception ex)
            {
                Log.Instance.Print(aa.a.ot() + ex.Message);
            }
        }
    }
    
    /// <summary>
    /// 强制刷新Guard进程的持有
    /// </summary>
    public static void StartProcGuardOnly()
    {
        ProcessGuard processGuard = FindObjectOfType<ProcessGuard>();
        if (processGuard != null)
        {
            try
            {
                processGuard.KillGuardProcesses();
                // With every guard killed but _guardProcess still set, the next monitor tick sees
                // HasExited and relaunches through the restart coroutine.
                processGuard.StartGuardProcessMonitor();
            }
            catch (Exception ex)
            {
                Log.Instance.Print(aa.a.ot() + ex.Message);
            }
        }
    }

    /// <summary>
    /// 退出前调用：停止监控（不再重启Guard），最后发一次带本进程ID的心跳，Guard看护本进程直到它退出
    /// </summary>
    public static void WatchingParentTillItExits()
    {
        ProcessGuard processGuard = FindObjectOfType<ProcessGuard>();
        if (processGuard != null)
        {
            processGuard.ReleaseMonitorTimer();
            // If the guard has already exited, this call still starts the restart coroutine, which
            // relaunches and sends a heartbeat despite the stopped monitor.
            processGuard.SendGuardHeartbeat(true);
        }
    }
}
