/*
 * Turns raw serial byte streams into whole packets and hands them to the main thread. Each
 * connection class wraps one port, and its read is a small framing state machine: it hunts for a
 * header, works out the packet length from the header bytes, then collects the rest, returning a
 * copy of the packet or false. SerialPortUtils keeps one connection per port name and runs a
 * background thread that calls read on every open port in turn and queues the packets. Its update,
 * called from the main thread, turns each queued packet into a notification, and Send writes the
 * same bytes to every open port.
 */
using System;
using System.IO.Ports;
using UnityEngine;
using System.Threading;
using cnComm;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace common {
#region serial port connection

/// <summary>
/// Framing over System.IO.Ports: a packet starts DA B7, and its third byte is a type from 1 to 8
/// that sets the length. Types 2 and 7 give 5 bytes and the others give 4, so DA B7 02 xx yy is one
/// whole packet.
/// </summary>
public class SerialConnection : ISerialConnection
{
    public SerialConnection(string portName, int baudRate, System.IO.Ports.Parity parity, int dataBits, System.IO.Ports.StopBits stopBits, int packetSize)
    {
        // The size given here is only a starting value; read sets mcPacketSize again from every
        // header it accepts.
        mcPacketSize = packetSize;

        _serialPort = new System.IO.Ports.SerialPort(portName, baudRate, parity, dataBits, stopBits);
        // With this timeout, a Read that gets no byte for one second throws; read catches that and
        // treats it as the end of data.
        _serialPort.ReadTimeout = 1000;
    }

    public bool isConnected 
    {
        get
        {
            return _serialPort.IsOpen;
        }
    }
    public void connect()
    {
        _serialPort.Open();
    }
    public void shutdown()
    {
        _serialPort.Close();
    }
    public void dispose()
    {
        _serialPort.Dispose();
    }
    private void _onErrorReceive(object sender, SerialErrorReceivedEventArgs e)
    {
        switch (e.EventType)
        {
        case SerialError.RXOver:
        case SerialError.Overrun:
        case SerialError.RXParity:
        case SerialError.Frame:
            
            break;
        default:
            break;
        }
        Debug.Log(e.EventType);
    }

    private void _onDataReceive(object sender, SerialDataReceivedEventArgs e)
    {
        SerialPort sp = sender as SerialPort;
        switch (e.EventType)
        {
        case SerialData.Chars:
            break;
        default:
            break;
        }
        Debug.Log(e.EventType);
        int len = sp.BytesToRead;
    }

    public bool read(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;

        while(mcPacketCounter<mcPacketMinSize)
        {
            int len = 0;
            try
            {
                // One byte at a time, so each header byte can be checked at its own offset in
                // _pBuffer.
                len = _serialPort.Read(_pBuffer, mcPacketCounter, 1);
            }
            catch
            {
                
            }
            if (len == 0) //读取流结束
            {
                // A quiet line drops whatever part of a header has been read, so the next call
                // starts from scratch.
                mcPacketCounter = 0; return false;
            }
            // Until a DA arrives the counter stays 0, so every other byte is read into slot 0 and
            // overwritten.
            if(mcPacketCounter > 0 || _pBuffer[0] == 0xDA)
            {
                if(mcPacketCounter == 1 && _pBuffer[1] != 0xB7)
                {
                    mcPacketCounter = 0;
                }
                else if(mcPacketCounter == 2)
                {
                    // A type outside 1 to 8 discards the header; continue skips the increment, so
                    // the counter stays 0.
                    if (_pBuffer[2] == 0 || _pBuffer[2] > 8)
                    {
                        mcPacketCounter = 0;
                        continue;
                    }
                        
                    if (_pBuffer[2] == 2 || _pBuffer[2] == 7)
                    {
                        mcPacketSize = 5;
                    }
                    else
                    {
                        mcPacketSize = 4;
                    }
                }
                ++mcPacketCounter;
            }
            
        }

        // The body keeps the counter from the header loop and reads the rest one byte at a time.
        while (mcPacketCounter < mcPacketSize)
        {
            int len = 0;
            try
            {
                len = _serialPort.Read(_pBuffer, mcPacketCounter, 1);
            }
            catch
            {

            }
            if (len == 0)
            {
                break;
            }
            mcPacketCounter += 1;
                
        }

        if (mcPacketCounter == mcPacketSize)
        {
            mcPacketCounter = 0;
            data = new byte[mcPacketSize];
            Array.Copy(_pBuffer, 0, data, 0, mcPacketSize);
            return true;
        }
        else
        {
            // A short body is thrown away along with its header; no partial packet carries over to
            // the next call.
            mcPacketCounter = 0;
        }

        

        return false;   
    }

    /// <summary>
    /// Exceptions from the port are swallowed, so a failed write gives no sign to the caller.
    /// </summary>
    public void write(byte[] pBuf)
    {
        if (_serialPort == null)
        {
            Debug.Log("write error,SerialPort is null");
            return;
        }
        try
        {
            _serialPort.Write(pBuf, 0, pBuf.Length);
        }
        catch (Exception ex)
        {
        }

    }
    SerialPort _serialPort;
    int mcPacketCounter = 0;
    byte[] _pBuffer = new byte[100];/*序缓冲区*/
    int mcPacketSize=5;
    int mcPacketMinSize = 3;
}
#endregion

#region serial port connection cpp
/// <summary>
/// Framing over the native wrapper, where the first byte picks the layout. AA with mIsXmasifyP set
/// has its length at index 1 and 3 extra bytes, so AA 04 gives 2+4+3 = 9 bytes; with the flag
/// clear, the length moves to index 2. CC has its length at index 2 and 1 extra byte, so CC xx 05
/// gives 3+5+1 = 9. Subclasses reuse these fields and replace read or write.
/// </summary>
public class SerialConnectionCpp : ISerialConnection
{
    public SerialConnectionCpp(string portName, int baudRate, cnComm.Parity parity, int dataBits, cnComm.StopBits stopBits, int packetSize)
    {
        mcPacketSize = packetSize;

        // dataBits is accepted but not passed to the wrapper.
        _serialPort = new cnComm.SerialPortCppWraper(portName, baudRate, parity, stopBits);
    }

    public bool isConnected
    {
        get
        {
            return _serialPort.isOpen;
        }
    }
    public void connect()
    {
        _serialPort.SerialOpen();
    }
    public void shutdown()
    {
        _serialPort.SerialClose();
    }
    public void dispose()
    {
        shutdown();
    }

    /// <summary>
    /// A frame must come without a pause: when the line goes quiet inside one, the part read so far
    /// is dropped and read returns false, so the poll goes on to the other ports.
    /// </summary>
    public virtual bool read(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;
        int len=0;

        while (mcPacketCounter < mcPacketMinSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, 1);
                if (len >0)
                {
                    _pBuffer[mcPacketCounter] = _cppReadBuffer[0];
                }
            }
            catch
            {

            }
            if (len == 0) //读取流结束
            {
                if(mcPacketCounter == 0)
                return false;
                 else
                    { mcPacketCounter = 0; return false; }
            }
            if (mcPacketCounter == 0)
            {
                // The header byte sets mcPacketMinSize and plusMaxLen for this packet only; the
                // next header sets them again.
                if (_pBuffer[0] == 0xAA)
                {
                    if (mIsXmasifyP)
                    {
                        mcPacketMinSize = 2;
                    }
                    else
                    {
                        mcPacketMinSize = 3;
                    }
                    plusMaxLen = 3;

                }
                else if (_pBuffer[0] == 0xCC)
                {
                    mcPacketMinSize = 3;
                    plusMaxLen = 1;
                }
                else
                {
                    // Any other byte is skipped without moving the counter, so the hunt for a
                    // header goes on within the same call.
                    continue;
                }

            }
            ++mcPacketCounter;
            if (mcPacketCounter == mcPacketMinSize)
            {
                // The length byte is the last header byte. The buffer grows when a large length
                // needs it and stays that size afterwards; the longest case, 3+255+3 = 261 bytes,
                // still fits _cppReadBuffer.
                mcPacketSize = mcPacketMinSize + _pBuffer[mcPacketMinSize -1] + plusMaxLen;
                if (mcPacketSize > _pBuffer.Length)
                {
                    Array.Resize(ref _pBuffer, mcPacketSize);
                }
                break;
            }

        }

        while (mcPacketCounter < mcPacketSize)
        {
            len = 0;
            try
            {
                // Asks for all remaining bytes at once; the wrapper may return fewer, and each
                // chunk is appended at the current counter.
                len = _serialPort.Read(_cppReadBuffer, mcPacketSize - mcPacketCounter);
                if (len>0)
                {
                    Array.Copy(_cppReadBuffer, 0, _pBuffer, mcPacketCounter, len);
                }
            }
            catch
            {

            }
            if (len != 0)
            {
                mcPacketCounter += len;
            }
            else
            {
                break;
            }

        }

        if (mcPacketCounter == mcPacketSize)
        {
            mcPacketCounter = 0;
            data = new byte[mcPacketSize];
            Array.Copy(_pBuffer, 0, data, 0, mcPacketSize);
            return true;
        }
        else
        {
            mcPacketCounter = 0;
        }



        return false;
    }

    public virtual void write(byte[] pBuf)
    {
        if (_serialPort == null)
        {
            Debug.Log("write error,SerialPort is null");
            return;
        }
        try
        {
            _serialPort.Write(pBuf);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }
    protected cnComm.SerialPortCppWraper _serialPort;
    protected int mcPacketCounter = 0;
    protected byte[] _pBuffer = new byte[100];/*序缓冲区*/
    protected int mcPacketSize = 5;
    protected int mcPacketMinSize = 2;
    protected int plusMaxLen = 3;
    protected byte[] _cppReadBuffer = new byte[1048];
    /// <summary>
    /// When true, an AA header is two bytes long instead of three.
    /// </summary>
    protected bool mIsXmasifyP=true;
}
#endregion
#region serielPort connection lyyo
/// <summary>
/// Adds a two-channel mode, chosen on every call by CommonModel.Instance.IsConnectCJ, in which each
/// byte on the line is preceded by a channel tag, A1 or A2. Outside that mode it frames plain AA
/// packets: AA, a length n, then n+1 more bytes.
/// </summary>
public class SerialConnectionDorviBex : SerialConnectionCpp
{
    public SerialConnectionDorviBex(string portName, int baudRate, cnComm.Parity parity, int dataBits, cnComm.StopBits stopBits, int packetSize)
        : base(portName, baudRate, parity, dataBits, stopBits, packetSize)
    {
        // These values give readPlainFrame and channel A2 a two-byte header and one extra byte
        // beyond the length.
        mcPacketMinSize = 2;
        plusMaxLen = 1;
        mcPacketSize = 5;
    }
    public override void write(byte[] pBuf)
    {
        byte[] buf = pBuf;
        if (CommonModel.Instance.IsConnectCJ)
        {
            // Each byte is sent as a tag plus the byte, so the output is twice as long. Packets
            // starting AA go on channel A2 and all others on A1, so AA 01 becomes A2 AA A2 01.
            byte[] buf1 = new byte[pBuf.Length * 2];
            byte b = 0xa1;
            if (pBuf[0] == 0xaa)
                b = 0xa2;
            for (int i = 0; i < pBuf.Length; ++i)
            {
                buf1[i * 2] = b;
                buf1[i * 2 + 1] = pBuf[i];
            }
            buf = buf1;
        }
        
        base.write(buf);
    }

    public override bool read(out byte[] data)
    {
        if (CommonModel.Instance.IsConnectCJ)
        {
            return readChannelPairs(out data);
        }
        else
        {
            return readPlainFrame(out data);
        }
        
    }

    /// <summary>
    /// Reads tag and byte pairs and appends each byte to its channel's list. The lists live across
    /// calls, so a packet can be built over several polls; only a half-read pair is lost when the
    /// line goes quiet. One packet is returned per call, and a second full packet already in a list
    /// is returned only after the next pair arrives.
    /// </summary>
    private bool readChannelPairs(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;
        int len=0;

        while (mcPacketCounter < 2)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, 1);
                if (len>0)
                {
                    _pBuffer[mcPacketCounter] = _cppReadBuffer[0];
                }
            }
            catch
            {

            }
            if (len == 0) //读取流结束
            {
                if (mcPacketCounter == 0)
                    return false;
                else
                    { mcPacketCounter = 0; return false; }
            }
            // Bytes are dropped until a tag appears; the byte after it is taken as the payload
            // whatever its value.
            if (mcPacketCounter != 0 || _pBuffer[0] == 0xa1 || _pBuffer[0] ==0xa2)
            {
                ++mcPacketCounter;
                if (mcPacketCounter == 2)
                {
                    // The pair counter starts over at once, so the loop keeps reading pairs until
                    // a packet is complete or the line goes quiet.
                    mcPacketCounter = 0;
                    if (_pBuffer[0] == 0xa1)
                    {
                        // Channel A1 packets start D3 B7. Bytes before a D3 are ignored, and a
                        // second byte other than B7 empties the list, dropping that byte as well.
                        if (_lyyo1Data.Count == 0 && _pBuffer[1] != 0xd3)
                        {
                            continue;
                        }

                        if (_lyyo1Data.Count == 1 && _pBuffer[1] != 0xB7)
                        {
                            _lyyo1Data.Clear();
                            continue;
                        }

                        _lyyo1Data.Add(_pBuffer[1]);
                        if (_lyyo1Data.Count > 2)
                        {
                            // A length shorter than the header itself is line noise: the header
                            // is dropped and the search for the next one starts over.
                            if (_lyyo1Data[2] < 3)
                            {
                                _lyyo1Data.Clear();
                                continue;
                            }
                            // The third byte is the full packet length, header included, so D3 B7
                            // 05 xx yy is returned as five bytes.
                            if (_lyyo1Data.Count >= _lyyo1Data[2])//读取到一个数据包的长度
                            {
                                int packLen = _lyyo1Data[2];
                                data = new byte[packLen];
                                for (int i=0;i< packLen;++i)
                                {
                                    data[i] = _lyyo1Data[i];
                                }
                                // Only the returned bytes are removed; anything after them stays
                                // as the start of the next packet.
                                _lyyo1Data.RemoveRange(0, packLen);

                                return true;
                            }
                        }
                    }
                    else if (_pBuffer[0] == 0xa2)
                    {
                        // Channel A2 packets must begin AA; earlier bytes on this channel are
                        // dropped.
                        if (_lyyo2Data.Count == 0  && _pBuffer[1] != 0xaa)
                        {
                            continue;
                        }

                        _lyyo2Data.Add(_pBuffer[1]);
                        if (_lyyo2Data.Count >= mcPacketMinSize)
                        {
                            // Channel 0xA2 packets use the length rule from readPlainFrame. Example: AA 03
                            // then three bytes, with plusMaxLen 1, gives 2+3+1 = 6 bytes.
                            int packLen = mcPacketMinSize + _lyyo2Data[mcPacketMinSize - 1] + plusMaxLen;
                            if (_lyyo2Data.Count >= packLen)//读取到一个数据包的长度
                            {
                                
                                data = new byte[packLen];
                                for (int i = 0; i < packLen; ++i)
                                {
                                    data[i] = _lyyo2Data[i];
                                }
                                _lyyo2Data.RemoveRange(0, packLen);

                                return true;
                            }
                        }
                    }

                }

            }

        }
        mcPacketCounter = 0;


        return false;
    }
    List<byte> _lyyo1Data = new List<byte>();
    List<byte> _lyyo2Data = new List<byte>();

    /// <summary>
    /// Same steps as the base read, but only AA starts a packet, and the sizes come from the fields
    /// set in the constructor.
    /// </summary>
    private bool readPlainFrame(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;
        int len = 0;

        while (mcPacketCounter < mcPacketMinSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, 1);
                if (len > 0)
                {
                    _pBuffer[mcPacketCounter] = _cppReadBuffer[0];
                }
            }
            catch
            {

            }
            if (len == 0) //读取流结束
            {
                if (mcPacketCounter == 0)
                    return false;
                else
                    { mcPacketCounter = 0; return false; }
            }
            if (mcPacketCounter == 0)
            {
                if (_pBuffer[0] != 0xAA)
                {
                    continue;
                }
            }
            ++mcPacketCounter;
            if (mcPacketCounter == mcPacketMinSize)
            {
                mcPacketSize = mcPacketMinSize + _pBuffer[mcPacketMinSize - 1] + plusMaxLen;
                if (mcPacketSize > _pBuffer.Length)
                {
                    Array.Resize(ref _pBuffer, mcPacketSize);
                }
                break;
            }

        }

        while (mcPacketCounter < mcPacketSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, mcPacketSize - mcPacketCounter);
                if (len > 0)
                {
                    Array.Copy(_cppReadBuffer, 0, _pBuffer, mcPacketCounter, len);
                }
            }
            catch
            {

            }
            if (len != 0)
            {
                mcPacketCounter += len;
            }
            else
            {
                break;
            }

        }

        if (mcPacketCounter == mcPacketSize)
        {
            mcPacketCounter = 0;
            data = new byte[mcPacketSize];
            Array.Copy(_pBuffer, 0, data, 0, mcPacketSize);
            return true;
        }
        else
        {
            mcPacketCounter = 0;
        }



        return false;
    }
}
#endregion

#region ChargeConnection cpp
/// <summary>
/// Fixed 8-byte packets that start 01 06.
/// </summary>
public class SerialConnectionCharge : SerialConnectionCpp
{
    public SerialConnectionCharge(string portName, int baudRate, cnComm.Parity parity, int dataBits, cnComm.StopBits stopBits, int packetSize)
        : base(portName, baudRate, parity, dataBits, stopBits, packetSize)
    {
        mcPacketMinSize = 2;
        mcPacketSize = 8;
    }

    public override void write(byte[] pBuf)
    {
        base.write(pBuf);
    }

    public override bool read(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;
        int len = 0;

        while (mcPacketCounter < mcPacketMinSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, 1);
                if (len > 0)
                {
                    _pBuffer[mcPacketCounter] = _cppReadBuffer[0];
                }
            }
            catch
            {

            }
            // Unlike the base, a quiet line inside a header does not end the call: the loop keeps
            // the bytes read so far and waits for more.
            if (len == 0) //读取流结束
            {
                if (mcPacketCounter == 0)
                    return false;
                else
                    continue;
            }
            if (mcPacketCounter == 0)
            {
                if (_pBuffer[0] != 1)
                {
                    continue;
                }
            }
            else if (mcPacketCounter == 1)
            {
                // A second byte other than 06 restarts the hunt; that byte is not tried as a new
                // 01.
                if (_pBuffer[1] != 6)
                {
                    mcPacketCounter = 0;
                    continue;
                }
            }
            ++mcPacketCounter;
            if (mcPacketCounter == mcPacketMinSize)
            {
                break;
            }

        }

        // This loop has no exit on a quiet line, so read returns only once all 8 bytes are in, and
        // the poll thread waits on this port until then.
        while (mcPacketCounter < mcPacketSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, mcPacketSize - mcPacketCounter);
                if (len > 0)
                {
                    Array.Copy(_cppReadBuffer, 0, _pBuffer, mcPacketCounter, len);
                }
            }
            catch
            {

            }
            if (len != 0)
            {
                mcPacketCounter += len;
            }

        }

        if (mcPacketCounter == mcPacketSize)
        {
            mcPacketCounter = 0;
            data = new byte[mcPacketSize];
            Array.Copy(_pBuffer, 0, data, 0, mcPacketSize);
            return true;
        }
        else
        {
            mcPacketCounter = 0;
        }



        return false;
    }
}
#endregion

#region SerialConnectionChargeSTC_ISP cpp
/// <summary>
/// Fixed 4-byte packets starting A0. With a one-byte header, bytes are dropped until an A0 arrives,
/// and a quiet line in the body drops the packet.
/// </summary>
public class SerialConnectionChargeSTC_ISP : SerialConnectionCpp
{
    public SerialConnectionChargeSTC_ISP(string portName, int baudRate, cnComm.Parity parity, int dataBits, cnComm.StopBits stopBits, int packetSize)
        : base(portName, baudRate, parity, dataBits, stopBits, packetSize)
    {
        mcPacketMinSize = 1;
        mcPacketSize = 4;
    }

    public override void write(byte[] pBuf)
    {
        base.write(pBuf);
    }

    public override bool read(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;
        int len = 0;

        while (mcPacketCounter < mcPacketMinSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, 1);
                if (len > 0)
                {
                    _pBuffer[mcPacketCounter] = _cppReadBuffer[0];
                }
            }
            catch
            {

            }
            if (len == 0) //读取流结束
            {
                if (mcPacketCounter == 0)
                    return false;
                else
                    { mcPacketCounter = 0; return false; }
            }
            if (mcPacketCounter == 0)
            {
                if (_pBuffer[0] != 0xA0)
                {
                    mcPacketCounter = 0;
                    continue;
                }
            }

            ++mcPacketCounter;
            if (mcPacketCounter == mcPacketMinSize)
            {
                break;
            }

        }

        while (mcPacketCounter < mcPacketSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, mcPacketSize - mcPacketCounter);
                if (len > 0)
                {
                    Array.Copy(_cppReadBuffer, 0, _pBuffer, mcPacketCounter, len);
                }
            }
            catch
            {

            }
            if (len != 0)
            {
                mcPacketCounter += len;
            }
            else
            {
                break;
            }

        }

        if (mcPacketCounter == mcPacketSize)
        {
            mcPacketCounter = 0;
            data = new byte[mcPacketSize];
            Array.Copy(_pBuffer, 0, data, 0, mcPacketSize);
            return true;
        }
        else
        {
            mcPacketCounter = 0;
        }



        return false;
    }
}
#endregion

#region serial port connection cpp for IO Key
/// <summary>
/// Same DA B7 header and type rule as SerialConnection, but over the native wrapper: DA B7 07 xx yy
/// is a 5-byte packet and DA B7 03 xx a 4-byte one.
/// </summary>
public class SerialConnectionIOKey : SerialConnectionCpp
{
    public SerialConnectionIOKey(string portName, int baudRate, cnComm.Parity parity, int dataBits, cnComm.StopBits stopBits, int packetSize)
        : base(portName, baudRate, parity, dataBits, stopBits, packetSize)
    {
        mcPacketMinSize = 3;
        plusMaxLen = 0;
        mcPacketSize = 4;
    }

    public override void write(byte[] pBuf)
    {
        base.write(pBuf);
    }

    public override bool read(out byte[] data)
    {
        data = null;

        if (_serialPort == null)
            return false;
        int len = 0;

        while (mcPacketCounter < mcPacketMinSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, 1);
                if (len > 0)
                {
                    _pBuffer[mcPacketCounter] = _cppReadBuffer[0];
                }
            }
            catch
            {

            }
            // As in SerialConnectionCharge, a quiet line after a partial header keeps waiting
            // instead of returning, and the body loop below has no exit either.
            if (len == 0) //读取流结束
            {
                if (mcPacketCounter == 0)
                    return false;
                else
                    continue;
            }
            if (mcPacketCounter == 0 && _pBuffer[0] != 0xDA)
            {
                continue;
            }
            else if (mcPacketCounter == 1 && _pBuffer[1] != 0XB7)
            {
                mcPacketCounter = 0;
                continue;
            }

            ++mcPacketCounter;
            if (mcPacketCounter == mcPacketMinSize)
            {
                // The type is checked once all three header bytes are in; a bad type discards them
                // and the hunt starts over.
                if (_pBuffer[2] == 0 || _pBuffer[2] > 8)
                {
                    mcPacketCounter = 0;
                    continue;
                }
                else
                {
                    if (_pBuffer[2] == 2 || _pBuffer[2] == 7)
                    {
                        mcPacketSize = 5;
                    }
                    else
                    {
                        mcPacketSize = 4;
                    }
                    break;
                }
                
            }

        }

        while (mcPacketCounter < mcPacketSize)
        {
            len = 0;
            try
            {
                len = _serialPort.Read(_cppReadBuffer, mcPacketSize - mcPacketCounter);
                if (len > 0)
                {
                    Array.Copy(_cppReadBuffer, 0, _pBuffer, mcPacketCounter, len);
                }
            }
            catch
            {

            }
            if (len != 0)
            {
                mcPacketCounter += len;
            }

        }

        if (mcPacketCounter == mcPacketSize)
        {
            mcPacketCounter = 0;
            data = new byte[mcPacketSize];
            Array.Copy(_pBuffer, 0, data, 0, mcPacketSize);
            return true;
        }
        else
        {
            mcPacketCounter = 0;
        }



        return false;
    }
}
#endregion

#region serial port util
/// <summary>
/// Owns every port connection and the single receive thread; the instance is created on first use
/// of Instance.
/// </summary>
public class SerialPortUtils
{
    #region Public Method

    private static SerialPortUtils _instance = null;

    /// <summary>
    /// The hand-off between the receive thread, which enqueues, and update on the main thread,
    /// which dequeues.
    /// </summary>
    private ConcurrentQueue<byte[]> _receiveBuffers = new ConcurrentQueue<byte[]>();
    private Dictionary<string, ISerialConnection> _serialConnection = new Dictionary<string, ISerialConnection>();
    private string[] _isReadPortNames;
    private Thread _receiveThread;
    private bool _isBusy = false;
    /// <summary>
    /// Pause in milliseconds after a port gives no packet or is closed.
    /// </summary>
    private const int mSacnTime = 20;
    private bool _isRunning = false;
    public static SerialPortUtils Instance { get
    {
        if (_instance == null)
        {
            _instance = new SerialPortUtils();
        }
        return _instance;
    } }

    /// <summary>
    /// A connection is created once for each port name and then reused. The DorviBex framing is
    /// chosen only when the port is first added. A failed open is ignored, and the thread skips
    /// that port.
    /// </summary>
    public void connect(int baudRate, cnComm.Parity parity, int dataBits, cnComm.StopBits stopBits, int packetSize, int port)
    {
        // The port number becomes a Windows-style name, so 3 gives COM3.
        string portName = "COM" + port;
        ISerialConnection connect;
        if (!_serialConnection.TryGetValue(portName, out connect))
        {
            if (CommonModel.Instance.IsConnectLYY1)
            {
                connect = new SerialConnectionDorviBex(portName, baudRate, parity, dataBits, stopBits, packetSize);
            }
            else
            {
                connect = new SerialConnectionCpp(portName, baudRate, parity, dataBits, stopBits, packetSize);
            }
            // A new dictionary each time, so the poll thread's loop over the old one is not broken.
            _serialConnection = new Dictionary<string, ISerialConnection>(_serialConnection) { { portName, connect } };
        }
        if (!connect.isConnected)
        {
            try
            {
                connect.connect();
            }
            catch { }
        }
        // One thread serves all ports. stop and stopThread set this field to null, so the next
        // connect builds a new thread, since a Thread object cannot be started twice.
        if (_receiveThread == null)
        {
            _receiveThread = new Thread(ProcessReceiveData);
            _receiveThread.IsBackground = true;
        }
        if (!_receiveThread.IsAlive)
        {
            _isRunning = true;
            _receiveThread.Start();
        }

    }

    private void ProcessReceiveData()
    {
        while(_isRunning)
        {
            _isBusy = true;

            // Each pass polls each port once, in dictionary order. With three quiet ports a pass
            // takes at least 3 x 20 = 60 ms, plus however long each read waits on the line.
            foreach (ISerialConnection connect in _serialConnection.Values)
            {
                if (connect.isConnected)
                {
                    byte[] temp;
                    if (connect.read(out temp))
                    {
                        _receiveBuffers.Enqueue(temp);
                    }
                    else
                    {
                        Thread.Sleep(mSacnTime);
                    }
                }
                else
                {
                    Thread.Sleep(mSacnTime);
                }
            }
          
            _isBusy = false;
        }
    }

    

    /// <summary>
    /// Call this from the main thread: every queued packet is sent out, in the order it arrived,
    /// as a SERIAL_PORT_RECEIVE_DATA notification.
    /// </summary>
    public void update()
    {

        byte[] data;
        while (_receiveBuffers.TryDequeue(out data))
        {

            Notification noti = new Notification();
            noti.maction = Notification.SERIAL_PORT_RECEIVE_DATA;
            noti.mdata = data;
            NotificationManager.GetInstance().dispatchSocketNotification(noti);
        }
    }
 
    /// <summary>
    /// Looks only at two fixed bytes, at index 13 and 14, which must be AB and DD; data shorter
    /// than 15 bytes makes the indexing throw.
    /// </summary>
    private bool checkXOR(byte[] data)
    {
        if (data[13] == 0XAB && data[14] == 0xDD)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The same bytes go to every open port, and each connection's write may re-encode them, as the
    /// DorviBex one does.
    /// </summary>
    public void Send(byte[] pBuf)
    {
        foreach (ISerialConnection connect in _serialConnection.Values)
        {
            if (connect.isConnected)
            {
                connect.write(pBuf);
            }
        }
    }

    public void shutdown()
    {
        stop();
        // Replacing the dictionary forgets all connections, so the next connect for a port builds
        // a new one.
        _serialConnection = new Dictionary<string, ISerialConnection>();
    }

    public void stop()
    {
        _isRunning = false;
        if(_receiveThread!=null)
        {
            try
            {
                // Join waits for the current pass to end, so no read runs while the ports are
                // closed below; a pass can last as long as the slowest read blocks.
                _receiveThread.Join();
            }
            catch (Exception e)
            { }
            _receiveThread = null;
        }
        foreach (ISerialConnection connect in _serialConnection.Values)
        {
            if (connect.isConnected)
            {
                try
                {
                    connect.shutdown();
                }
                catch (Exception e)
                { }
            }
        }
    }

    public void stopThread()
    {
        _isRunning = false;
        if (_receiveThread != null)
        {
            try
            {
                // Unlike stop, this aborts the thread without waiting and leaves every port open.
                if (_receiveThread.ThreadState != ThreadState.Aborted && _receiveThread.ThreadState != ThreadState.AbortRequested)
                {
                    _receiveThread.Abort();
                }
            }
            catch (Exception e)
            {

            }
            _receiveThread = null;
        }
        
    }
    public void stopConnect()
    {
        // Closes the ports but leaves the thread running, and it then sleeps 20 ms on each closed
        // port every pass.
        foreach (ISerialConnection connect in _serialConnection.Values)
        {
            if (connect.isConnected)
            {
                try
                {
                    connect.shutdown();
                }
                catch (Exception e)
                { }
            }
        }
    }
    #endregion
}
#endregion

}
