/*
 * Turns points reported by an external tracker into a per-frame pointer position that other code
 * reads through IsOccasionalEnable. PostBackOccasionalSpd takes flat int arrays and drops them for
 * one second after Awake or a pause. It then either sets one averaged point directly or queues
 * averaged points from eight-value groups, and LateUpdate hands queued points out one per frame
 * through the static staticMouse and MouseFlag. SetOvertime opens a window during which input is
 * ignored. The component also enables multi-touch, targets 45 fps, can reapply the screen
 * resolution and ends the connection on Escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RayHitTest : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the pointer state itself is static and shared by all instances.
    /// </summary>
    public static RayHitTest Instance;
    private float _ignoreWindowStart;

    /// <summary>
    /// 是否前一帧是用Input获取坐标，用于取消当管理类知道的事项点
    /// </summary>
    public static bool IsOccasionalLastFrame { get; private set; }

    public static Vector3 OccasionalPoint { get; private set; }

    public static float OccasionalFrame { get; set; }

    private static bool BeCreated;
    /// <summary>
    /// Screen size that tracker coordinates are scaled into and that SetResolution applies.
    /// </summary>
    public static int Width = 1024;
    public static int Height = 768;

    /// <summary>
    /// 超时时间，小于这个时间不识别
    /// </summary>
    private static float _overtimeLength;

    /// <summary>
    /// 开始读点的时间
    /// </summary>
    private static float _overtimeSartTime;

    private int frame;
    public Text msgText;

    private float LastShowTime;
    private int m_TrackImageWidth;
    private int m_TrackImageHeight;
    private int m_TrackCount;
    private int _currentShowIndex;
    private int m_MouseCoordinateX;
    private int m_MouseCoordinateY;
    private bool isFrame = true;

    public static bool IsOvertime
    {
        get
        {
            // Example: SetOvertime(2) at 10 s makes this true until 12 s; the first read after
            // that clears the start time and returns false.
            if (_overtimeSartTime > 0)
            {
                if (Time.time - _overtimeSartTime < _overtimeLength)
                {
                    //超时
                    return true;
                }

                _overtimeSartTime = 0f;
            }

            return false;
        }
    }

    /// <summary>
    /// 必须是RayHitTest协程获取到，才能返回可获取
    /// </summary>
    public static bool IsOccasionalEnable
    {
        get
        {
            if (_overtimeSartTime > 0)
            {
                if (Time.time - _overtimeSartTime < _overtimeLength)
                {
                    //不能识别
                    return false;
                }

                _overtimeSartTime = 0f;
            }

            // The mouse button takes priority over tracker points; only this path sets
            // IsOccasionalLastFrame, which LateUpdate clears at the end of the frame.
            if (Input.GetMouseButton(0))
            {
                OccasionalPoint = Input.mousePosition;
                IsOccasionalLastFrame = true;
                OccasionalFrame = Time.time;
                return true;
            }

            // MouseFlag is true for a frame in which LateUpdate dequeued a point, or after
            // HandleSinglePoint until that frame's LateUpdate.
            if (MouseFlag)
            {
                OccasionalPoint = staticMouse;
                OccasionalFrame = Time.time;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Evaluated when the component object is constructed, before Awake.
    /// </summary>
    private string fakerAdresss = Manager.Instance().InitAdress();

    private string trueAdress2 = Manager.Instance().InitAdress();

    /// <summary>
    /// Initialising _ignoreWindowStart here makes PostBackOccasionalSpd ignore input for the first second.
    /// </summary>
    protected void Awake()
    {
        Instance = this;
        // Starts the one-second ignore window used by PostBackOccasionalSpd.
        _ignoreWindowStart = Time.time;
        IsOccasionalLastFrame = false;
        MouseFlag = false;
        isFrame = true;
        m_MouseCoordinateY = 0;
        m_MouseCoordinateX = 0;

        //多点触摸
        Input.multiTouchEnabled = true;
        //最大帧=45
        Application.targetFrameRate = 45;
    }

    protected void Start()
    {
    }

    /// <summary>
    ///     禁用重启程序
    /// </summary>
    private void IsCreate()
    {
        // A matching command-line argument marks the program as already set up, so the resolution
        // coroutine is not started.
        if (!BeCreated &&
            Array.IndexOf(Environment.GetCommandLineArgs(), Manager.Instance().GetCommandLineArgs()) > -1)
            BeCreated = true;

        if (!BeCreated) StartCoroutine(CheckScreenResolution());
    }

    private IEnumerator CheckScreenResolution()
    {
        // Set first so that a later IsCreate call cannot start a second coroutine.
        BeCreated = true;

        yield return new WaitForSeconds(0.5f);
        // The resolution is applied at 0.5 s, 1.5 s and 3.5 s after the start; only this first
        // pass also updates the stored screen setting through SetScreen.
        SetResolution(true);

        yield return new WaitForSeconds(1f);
        SetResolution();

        yield return new WaitForSeconds(2f);
        SetResolution();
    }

    private void SetResolution(bool isUpdateConfig = false)
    {
        var width = Width;
        var height = Height;

        if (isUpdateConfig) ScreenHelper.SetScreen(width, height);
        ScreenHelper.SetResolution(width, height);
    }

    protected void LateUpdate()
    {
        // The oldest point is dequeued each frame, so three queued points are delivered over three
        // frames; with an empty queue MouseFlag is cleared.
        if (_occasionalPoints.Count > 0)
        {
            MouseFlag = true;
            staticMouse = _occasionalPoints[0];
            _occasionalPoints.RemoveAt(0);
        }
        else
        {
            MouseFlag = false;
        }

        // Per-frame flags are reset here, after every Update of the frame has run.
        IsOccasionalLastFrame = false;
        isFrame = true;
    }


    protected void OnDisable()
    {
        IsOccasionalLastFrame = false;
        MouseFlag = false;
        isFrame = true;
    }

    private void Track()
    {
        // Returns on the first call after each LateUpdate, which re-arms isFrame.
        if (isFrame)
        {
            isFrame = false;
            return;
        }
    }

    /// <summary>
    /// 数据如果和配置文件不符合,需要做转换
    /// Y 是反过来的
    /// </summary>
    /// <param name="fMouses"></param>
    private void FixDicPreDivation(int[] fMouses)
    {
        if (fMouses == null || fMouses.Length == 0)
        {
            return;
        }

        // 传过来的点


        for (int index = 0; index < fMouses.Length; index++)
        {
            // Even indices are x and odd indices are y. With a 640x480 track image and a 1024x768
            // screen, x 320 becomes 512 and y 120 becomes (1 - 0.25) * 768 = 576, because the two
            // y axes run in opposite directions.
            if (index % 2 == 0)
            {
                fMouses[index] = Mathf.FloorToInt(fMouses[index] * 1.0f / m_TrackImageWidth * Width);
            }
            else
            {
                fMouses[index] = Mathf.FloorToInt((1.0f - fMouses[index] * 1.0f / m_TrackImageHeight) * Height);
            }
        }
    }

    /// <summary>
    /// 弃用string方法
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    private int[] FixDicPreDivation(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return null;
        }

        // 传过来的点
        string[] arr = str.Split(new char[] { ',' }, StringSplitOptions.None);
        // Same mapping as the int[] overload, but written to a new array; float.Parse throws on an
        // item that is not a number.
        int[] value = new int[arr.Length];

        for (int index = 0; index < arr.Length; index++)
        {
            if (index % 2 == 0)
            {
                value[index] = Mathf.FloorToInt(float.Parse(arr[index]) / m_TrackImageWidth * Width);
            }
            else
            {
                value[index] = Mathf.FloorToInt((1.0f - float.Parse(arr[index]) / m_TrackImageHeight) * Height);
            }
        }

        return value;
    }

    protected void OnApplicationPause(bool pause)
    {
        // Restarts the ignore window on both pause and resume, so input in the following second is
        // dropped.
        _ignoreWindowStart = Time.time;
    }

    /// <summary>
    /// 设置超时时间
    /// </summary>
    /// <param name="overtime"></param>
    public static void SetOvertime(float overtime)
    {
        _overtimeLength = overtime;
        // Starts the window at the current time; a later call replaces both the length and the
        // start.
        _overtimeSartTime = Time.time;
    }


    private readonly float cutPoint = 35;
    private readonly float threshold = 0.35f;

    static Vector3 staticMouse = new Vector3();
    static List<Vector2> _occasionalPoints = new List<Vector2>();
    /// <summary>
    /// Each tracked target takes eight ints; its position is the midpoint of the pairs at offsets
    /// 0,1 and 4,5.
    /// </summary>
    static readonly int _occasionalLength = 4 * 2;
    static bool MouseFlag = false;

    /// <summary>
    /// 重定向解析
    /// </summary>
    /// <param name="realResult"></param>
    public void PostBackOccasionalSpd(int[] realResult)
    {
        // 如果刚启动接受线程未启动完成
        if (Time.time - _ignoreWindowStart < 1) return;

        if (realResult == null || realResult.Length == 0)
        {
            return;
        }

        _currentShowIndex++;

        // With one tracked target the point is used at once; otherwise points are queued for
        // LateUpdate.
        if (m_TrackCount == 1)
        {
            HandleSinglePoint(realResult);
        }
        else
        {
            HandleMultiPoint(realResult);
        }
    }

    /// <summary>
    /// 为了握手功能双坐标，只处理单点
    /// </summary>
    /// <param name="realResult"></param>
    private void HandleSinglePoint(int[] realResult)
    {
        // Needs at least six values; integer division truncates, so x values 100 and 141 give 120.
        int point_x = (realResult[0] + realResult[4]) / 2;
        int point_y = (realResult[1] + realResult[5]) / 2;
        LastShowTime = Time.time;

        staticMouse.x = point_x;
        staticMouse.y = point_y;
        MouseFlag = true;
    }


    /// <summary>
    /// 处理多点
    /// </summary>
    /// <param name="realResult"></param>
    private void HandleMultiPoint(int[] realResult)
    {
        int point_x = 0, point_y = 0;

        // 清理队列残留点体积过大的情况
        if (_occasionalPoints.Count > 10)
        {
            // With 11 stale points the queue is emptied first; a 20-value array then adds two
            // points, from groups at 0 and 8, and its last four values are ignored.
            _occasionalPoints.Clear();
        }

        for (int i = 0; i + _occasionalLength <= realResult.Length; i += _occasionalLength)
        {
            point_x = (realResult[i] + realResult[i + 4]) / 2;
            point_y = (realResult[i + 1] + realResult[i + 5]) / 2;

            _occasionalPoints.Add(new Vector2(point_x, point_y));
        }
    }

    /// <summary>
    /// 判断当前坐标是否已经刷新过了
    /// </summary>
    /// <param name="point_x"></param>
    /// <param name="point_y"></param>
    private bool IsRefresh(int point_x, int point_y)
    {
        if (_occasionalPoints.Count > 0)
        {
            for (int i = 0, length = _occasionalPoints.Count; i < length; i++)
            {
                var item = _occasionalPoints[i];
                // A box test within cutPoint (35) on both axes: a queued point at (100,100)
                // matches (130,90) but not (136,100).
                if (Mathf.Abs(item.x - point_x) <= cutPoint && Mathf.Abs(item.y - point_y) <= cutPoint) return true;
            }
        }

        return false;
    }

    private void FixedUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CommonModel.Instance.EndConnect();
        }
    }

    public void SetOcasionalPoints(List<Vector2> points)
    {
        if (_occasionalPoints.Count > 0)
        {
            _occasionalPoints.Clear();
        }

        // Replaces the queue contents; LateUpdate then delivers the points one per frame.
        _occasionalPoints.AddRange(points);
    }
}
