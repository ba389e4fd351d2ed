/*
 * Builds printer command byte arrays by formatting short ASCII command strings and encoding them
 * with StringUtils.encodeASCII128, through one lazily created shared instance. Parameterless
 * commands are encoded once and cached, so every call returns the same array instance and callers
 * must not modify it.
 */
using System;
using UnityEngine;

public class PrinterCommand
{
    private static PrinterCommand _instance;
    public static PrinterCommand getInstance()
    {
        if (_instance == null)
        {
            _instance = new PrinterCommand();
        }
        return _instance;
    }

    /// <summary>
    /// 打印小票拉出空间
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public byte[] getPaperFeedCommand(int value = 1)
    {
        // value is written in decimal; for example, 3 gives "d=3".
        return StringUtils.encodeASCII128("d=" + value.ToString());
    }

    private byte[] _close;
    /// <summary>
    /// 打印控制-关闭文本
    /// </summary>
    public byte[] close
    {
        get
        {
            if (_close == null)
            {
                _close = StringUtils.encodeASCII128("0");
            }
            return _close;
        }
    }

    private byte[] _open;
    public byte[] open
    {
        get
        {
            if (_open == null)
            {
                _open = StringUtils.encodeASCII128("1");
            }
            return _open;
        }
    }

    private byte[] _reset;
    /// <summary>
    /// 打印机复位指令
    /// </summary>
    public byte[] reset
    {
        get
        {
            if (_reset == null)
            {
                _reset = StringUtils.encodeASCII128("Z");
            }
            return _reset;
        }
    }

    /// <summary>
    /// 设置电池安全系数
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public byte[] setBattrayFactor(byte value)
    {
        int index = 66;
        // The fixed 66 and the byte are concatenated as decimal text; for example, value 5 gives
        // "K665".
        return StringUtils.encodeASCII128("K" + index.ToString() + value.ToString());
    }

    private byte[] _queryBattery;
    /// <summary>
    /// 查询电池安全系数
    /// </summary>
    /// <returns></returns>
    public byte[] queryBattrayFactor
    {
        get
        {
            if (_queryBattery == null)
            {
                _queryBattery = StringUtils.encodeASCII128("J");
            }
            return _queryBattery;
        }
    }


    /// <summary>
    /// 查询小票剩余打印圈数
    /// </summary>
    /// <param name="circle"></param>
    /// <returns></returns>
    public byte[] queryPaperLeft(int circle)
    {
        // circle is written in lowercase hexadecimal; for example, 255 gives "Mff".
        return StringUtils.encodeASCII128("M" + Convert.ToString(circle, 16));
    }


    /// <summary>
    /// 设置热敏头温度
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public byte[] setHeaderRestTimeC(int value)
    {
        // The value is sent as decimal text after H; for example, 40 gives "H40".
        return StringUtils.encodeASCII128("H" + value.ToString());
    }

    /// <summary>
    /// 打印水平
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public byte[] setPrintLevel(int level)
    {
        // Levels of 1 or less give "S0". Otherwise both parts grow with level-1; for example,
        // level 3 gives 32 + 2 = 34, sent as "S34".
        int parten = (level > 1) ? ((level - 1) * (16)) : 0;
        int scale = (level > 1) ? (level - 1) : 0;
        int n = parten + scale;
        return StringUtils.encodeASCII128("S" + n.ToString());
    }

    /// <summary>
    /// 设置print level
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public byte[] setPartenLevel(int level)
    {
        int parten = (level > 1) ? ((level - 1) * (16)) : 0;
        // Sends only the first part of setPrintLevel's sum; for example, level 3 gives "S32".
        return StringUtils.encodeASCII128("S" + parten.ToString());
    }

    /// <summary>
    /// 设置scale level
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public byte[] setScaleLevel(int level)
    {
        int scale = (level > 1) ? (level - 1) : 0;
        // Sends only the second part; for example, level 3 gives "S2". Both setters share the S
        // prefix with setPrintLevel.
        return StringUtils.encodeASCII128("S" + scale.ToString());
    }
}
