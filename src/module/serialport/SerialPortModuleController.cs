using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using common;
using model.serialport;
using lo;

namespace module.serialport
{
    public class SerialPortModuleController : ModuleBase
    {
        /// <summary>
        /// Last key bitmask from key-board command 0x04. It starts at 0, and a frame repeating the
        /// stored byte is dropped, so key handlers run only when some bit changes; a first frame of
        /// 00 is dropped too.
        /// </summary>
        private byte lastKeyState;
        /// <summary>
        /// Created on the first read of DEKA_Controller and reused afterwards.
        /// </summary>
        private static SerialPortModuleController sInstance;
        /// <summary>
        /// One flag per sensor slot (16, sized in the constructor) telling whether
        /// LightForTiaoGanSrc has the slot lit with its enter event raised and no leave yet.
        /// </summary>
        private bool[] LightStateForHit;
        /// <summary>
        /// Time.time of the latest hit per slot; HitTestTimerUpdate turns a slot off once 0.1 s
        /// passes without a new hit.
        /// </summary>
        private float[] LightTimeForHit;
        private SerialPortKeyHandler KeyHandler;
        /// <summary>
        /// Id of the repeating light timer, 0 when none runs; only HitTestTimerStart and
        /// HitTestTimerStop write it.
        /// </summary>
        private int HitTestTimerId;
        /// <summary>
        /// Set by a CC frame; once true, a frame that fails to decrypt is dropped without resending
        /// ShakeRequestBuf.
        /// </summary>
        private bool hasReceivedAck;
        /// <summary>
        /// Activation state read from message 0x00, where a status byte of 00 means active.
        /// </summary>
        private bool deviceActive;
        /// <summary>
        /// Time.time when the left key went down; 0 means no press is pending, which both the
        /// release handler and the active-timer tick test.
        /// </summary>
        private float keyDownTime;
        private int activeTimerId;
        private float lastContinueTime;
        /// <summary>
        /// null until the key board reports, then true or false from its command 0x06, letting
        /// StartContinueGame and CancelContinueGame skip a request that is already in effect.
        /// </summary>
        private bool? continueState;
        private int updateTimerId;
        /// <summary>
        /// Time.time when the update-report timer started, so OnUpdateStateTick can give the
        /// download 2 s to show progress.
        /// </summary>
        private float updateStartTime;
        private int verifyTimerId;
        /// <summary>
        /// Seconds each light has been held, shared by LightForClickSrc and ForTimeForLight; 0
        /// means released, and a press seeds 0.001 so a held light never reads 0.
        /// </summary>
        private float[] LightReleaseTime;

        private const string LauncherPath = "launcher.exe";
        /// <summary>
        /// Put in front of the local and online versions in update reports, e.g. 1.2.3 goes out as
        /// V1.2.3.
        /// </summary>
        private const string VersionPrefix = "V";
        // The cabinet's texts (rental ids, notes, the default user) are GB2312, which .NET has only
        // through the code-page provider.
        private static readonly Encoding TextEncoding = GetTextEncoding();

        #region 按键串口协议
        /// <summary>
        /// Key-board frame: D5, B9, total length, command, data, then the XOR of every earlier
        /// byte. Five bytes is the shortest frame that holds a command. For example D5 B9 06 04 01
        /// passes only when followed by 6F, since D5^B9^06^04^01 = 6F.
        /// </summary>
        private void ParseKeyData(byte[] data)
        {
            if (data.Length < 5)
            {
                Log.Data("按键串口数据长度错误:" + StringUtils.ToHexString(data, " "));
                return;
            }
            int length = data.Length - 1;
            byte check = 0;
            for (int i = 0; i < length; i++)
                check = (byte)(check ^ data[i]);
            if (data[data.Length - 1] != check)
            {
                Log.Data("按键串口校验错误:" + StringUtils.ToHexString(data, " "));
                return;
            }
            // The command follows the start, header and length bytes; commands other than 0x03,
            // 0x04 and 0x06 pass the checks and are ignored without a log line.
            byte cmd = data[3];
            switch (cmd)
            {
                // Standby setting: data[5] is minutes (0–255). The price is taken as 1 per minute,
                // so the logged price equals the minutes, and BuyGameTime gets seconds, e.g. 5
                // minutes becomes 300.
                case 0x03:
                    if (data.Length < 6)
                    {
                        Log.Data("按键串口数据长度错误:" + StringUtils.ToHexString(data, " "));
                        break;
                    }
                    int spanTime = data[5];
                    bool hasNetwork = CommonModel.Instance.HasNetwork;
                    int pricePerMinute = 1;
                    Log.Data(string.Format("待机设置，时长 = {0}分钟 ； 价格 = {1}", spanTime, spanTime * pricePerMinute));
                    if (hasNetwork)
                    {
                        Log.Data("有网络，请求续费金额");
                        // ConsumeSpanCache changes only when a purchase is requested; without
                        // network it keeps its earlier value.
                        CommonModel.Instance.ConsumeSpanCache = spanTime;
                        HttpRequest.Instance.BuyGameTime(spanTime * 60);
                    }
                    else
                    {
                        Log.Data("没有网络连接");
                    }
                    break;
                // Bit 0 is the left key, whose press and release drive the start and exit timing;
                // bits 1 and 2 are machine keys 0 and 1. For example 0x05 means left key down, key
                // 0 up, key 1 down.
                case 0x04:
                    byte state = data[4];
                    if (lastKeyState == state)
                        break;
                    lastKeyState = state;
                    if ((state & 0x01) == 0x01)
                    {
                        OnLeftKeyDown();
                    }
                    else
                    {
                        OnLeftKeyUp();
                    }
                    CommonModel.Instance.SetMachineKeyState(0, (state & 0x02) == 0x02);
                    CommonModel.Instance.SetMachineKeyState(1, (state & 0x04) == 0x04);
                    break;
                // Index 100 or 101 matches the 100 + index that KeyContinueGame sends. Both update
                // the one continueState field, so the later report wins.
                case 0x06:
                    if (data.Length < 6)
                    {
                        Log.Data("按键串口数据长度错误:" + StringUtils.ToHexString(data, " "));
                        break;
                    }
                    int index = data[4];
                    int value = data[5];
                    if (index == 100 || index == 101)
                    {
                        continueState = value == 1;
                        Log.Data(string.Format("继续游戏状态{0}:{1}", index, value));
                    }
                    else
                    {
                        Log.Data(string.Format("未知的继续游戏状态{0}:{1}", index, value));
                    }
                    break;
            }
        }
        #endregion

        #region 接收PidMsg
        /// <summary>
        /// Cabinet frame as SendData builds it: AA, length, 02, pid, data, XOR check, DD. The check
        /// covers the length byte through the last data byte and sits second from the end, so AA
        /// and DD are outside it. Six bytes is a frame with no data.
        /// </summary>
        private void ParseSerialPortData_New(byte[] newMsg)
        {
            if (newMsg.Length < 6)
            {
                Log.Data("数据长度错误:" + StringUtils.ToHexString(newMsg, " "));
                return;
            }
            int length = newMsg.Length - 2;
            byte check = 0;
            for (int i = 1; i < length; i++)
                check = (byte)(check ^ newMsg[i]);
            if (newMsg[newMsg.Length - 2] != check)
            {
                Log.Data("CRC校验错误:" + StringUtils.ToHexString(newMsg, " "));
                return;
            }
            // The length byte counts the 02 header, the pid, the data and the check, hence minus
            // 3, and a frame whose length byte promises more data than it carries is dropped.
            // Example: AA 05 02 01 x y c DD gives 5 − 3 = 2 data bytes, which fits 8 − 6 = 2.
            int dataLength = newMsg[1] - 3;
            if (dataLength > newMsg.Length - 6)
            {
                Log.Data("数据长度错误:" + StringUtils.ToHexString(newMsg, " "));
                return;
            }
            byte pid = newMsg[3];
            // A frame without data leaves msg null, so the cases below that read msg test it first
            // with HasBytes or a null check.
            byte[] data = null;
            if (dataLength > 0)
            {
                data = new byte[dataLength];
                Array.Copy(newMsg, 4, data, 0, dataLength);
            }
            ParseSerialPortData_New(pid, data);
        }

        /// <summary>
        /// Public so a pid and payload can be handled without a frame. Several cases answer by
        /// sending the same pid back through SendData; hour, minute and enable serve both 0x33 and
        /// 0x34.
        /// </summary>
        public void ParseSerialPortData_New(byte data_pid, byte[] msg)
        {
            int hour = 0;
            int minute = 0;
            bool enable = false;
            switch (data_pid)
            {
                case 0x01:
                    string version = msg != null ? Encoding.UTF8.GetString(msg) : string.Empty;
                    Log.Data("收到设备版本:" + version);
                    // Once the board reports its version, the distance setting is sent at once.
                    ReqSetDistance();
                    break;
                case 0x03:
                    if (!HasBytes(msg, 5))
                    {
                        Log.Data("上机柜待机设置数据长度错误");
                        break;
                    }
                    // Both values are read little-endian from offsets 1 and 3; the log prints them
                    // in the other order. The time from offset 1 goes into ConsumeSpanCache, as the
                    // key board's standby setting does.
                    int spanTime = BitConverter.ToUInt16(msg, 1);
                    int spanPrice = BitConverter.ToUInt16(msg, 3);
                    bool hasnetwork = CommonModel.Instance.HasNetwork;
                    Log.Data($"上机柜待机设置，时长 = {spanPrice}分钟 ； 价格 = {spanTime}元");
                    if (hasnetwork)
                    {
                        // The reply is 01 when a purchase is requested and 00 when there is no
                        // network.
                        SendData(data_pid, new byte[] { 0x01 });
                        Log.Data("发送【请求续费金额】");
                        CommonModel.Instance.ConsumeSpanCache = spanTime;
                        HttpRequest.Instance.BuyGameTime(spanTime * 60);
                    }
                    else
                    {
                        Log.Data("没有网络连接");
                        SendData(data_pid, new byte[1]);
                    }
                    break;
                case 0x05:
                    // 0x05 and 0x06 get fixed one-byte replies, 00 and 01, whatever their payload.
                    SendData(data_pid, new byte[1]);
                    break;
                case 0x06:
                    SendData(data_pid, new byte[1] { 0x01 });
                    break;
                case 0x10:
                    // UTF-8 text becomes GameVerShowStr and is uploaded; an empty or missing
                    // payload only logs.
                    string currInfo = msg != null ? Encoding.UTF8.GetString(msg) : string.Empty;

                    if (!string.IsNullOrEmpty(currInfo))
                    {
                        Log.Data(currInfo);
                        CommonModel.Instance.GameVerShowStr = currInfo;
                        HttpRequest.Instance.UploadGuiVersion();
                    }
                    else
                    {
                        Log.Data($"指令0X10未数据");
                    }
                    break;
                case 0xD4:
                    //收到D4响应，则设备设置成功
                    if (HasBytes(msg, 1) && msg[0] == 0x01 && isCheckAudioAlign)
                    {
                        // isCheckAudioAlign starts true and is cleared here, so only the first D4
                        // whose first byte is 01 is logged as aligned and later ones pass
                        // silently. With seven bytes the log prints msg[1] + 2000 and the next
                        // five bytes.
                        isCheckAudioAlign = false;
                        if (HasBytes(msg, 7))
                        {
                            Log.Data(string.Format("对齐完成{0}:{1}:{2}:{3}:{4}:{5}", 2000 + msg[1], msg[2], msg[3], msg[4], msg[5], msg[6]));
                        }
                        else
                        {
                            Log.Data("对齐完成");
                        }
                    }
                    break;
                case 0x30:
                    Log.Data(string.Format("【退出游戏】{0}", 3));
                    // The pid is acknowledged with an empty frame before the launcher runs "start
                    // 3"; 0x31 does the same with "continue 3".
                    SendData(data_pid, null);
                    StartGameProcess(3);
                    break;
                case 0x31:
                    Log.Data(string.Format("【通知游戏启动】{0}", 3));
                    SendData(data_pid, null);
                    ContinueGameProcess(3);
                    break;
                case 0x32:
                    Log.Data("定时心跳应答");
                    if (CommonModel.Instance.DownloadTaskCount > 0)
                    {
                        Log.Data("存在下载任务");
                    }
                    // The heartbeat is acknowledged with an empty frame, and each one also starts
                    // a version check.
                    SendData(data_pid, null);
                    CheckUpdate.Instance.CheckVersion(true);
                    break;
                case 0x33:
                    enable = PlayerRefUtils.tryGetShutDownTimeHourAndMin(out hour, out minute);
                    // Sends the stored shutdown time; the third byte is 1 only when
                    // tryGetShutDownTimeHourAndMin returns true.
                    SendData(data_pid, new byte[] { (byte)hour, (byte)minute, (byte)(enable ? 1 : 0) });
                    break;
                case 0x34:
                    if (!HasBytes(msg, 3))
                    {
                        Log.Data("硬件定时关机时间信息格式错误");
                        break;
                    }
                    hour = msg[0];
                    minute = msg[1];
                    enable = msg[2] > 0;
                    // Only hour 0–23 and minute 0–59 are accepted. A valid time is saved (hour and
                    // minute only) and echoed with its enable flag; an invalid one is echoed with
                    // enable 0 and not saved, e.g. 24:10 gets the reply 18 0A 00.
                    if (hour <= 23 && minute <= 59)
                    {
                        Log.Data(string.Format("硬件定时关机时间{0}:{1},{2}", hour, minute, enable));
                        CommonModel.Instance.SaveGuiOffTime(hour, minute);
                        SendData(data_pid, new byte[] { (byte)hour, (byte)minute, (byte)(enable ? 1 : 0) });
                    }
                    else
                    {
                        Log.Data(string.Format("硬件定时关机时间格式错误---{0}:{1}", hour, minute));
                        SendData(data_pid, new byte[] { (byte)hour, (byte)minute, 0 });
                    }
                    break;
                case 0x35:
                    // Answered with 30 zero bytes.
                    byte[] data = new byte[30];
                    SendData(0x35, data);
                    break;
                case 0x36:
                    Log.Data("查询租赁游戏");

                    // Rental ids arrive as GB2312 text of at most 30 bytes with NUL padding
                    // trimmed. Text of 3 characters or fewer counts as no list, e.g. "1001" is
                    // kept but "12" is not, and the reply then carries the N description.
                    string gameIdStr = msg != null ? TextEncoding.GetString(msg, 0, Math.Min(msg.Length, 30)).Trim('\0') : string.Empty;

                    List<int> gameIds = null;
                    if (!string.IsNullOrEmpty(gameIdStr) && gameIdStr.Length > 3)
                    {
                        Log.Data($"租赁游戏为：{gameIdStr}");
                        gameIds = StringUtils.StringToListInt(gameIdStr, ',');
                        CommonModel.Instance.SaveMachineRentGames(gameIds);
                    }

                    RespRentGames(data_pid, gameIds);
                    break;
                default:
                    Log.Data(string.Format("未处理的命令:{0}:{1}", data_pid, StringUtils.ToHexString(msg, " ")));
                    break;
            }
        }

        private static bool HasBytes(byte[] msg, int count)
        {
            // True only for a non-null array holding at least count bytes; it guards the
            // fixed-offset reads of 0x03, 0x34 and D4.
            return msg != null && msg.Length >= count;
        }

        private static Encoding GetTextEncoding()
        {
            // Runs once, for the static TextEncoding field. Registering the code-page provider
            // first is what gives GetEncoding a GB2312 encoding to return.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding("GB2312");
        }

        /// <summary>
        /// 响应租赁游戏列表
        /// </summary>
        /// <param name="pidByte"></param>
        /// <param name="list"></param>
        void RespRentGames(byte pidByte, List<int> list)
        {
            // Ids without a local GameSetting are removed from the caller's list in place, and i--
            // makes the loop look again at the item that slid into the freed slot. E.g. [1001,
            // 9999, 1002] with 9999 unknown sends "1001,1002".
            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    GameSetting game = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, list[i]);
                    if (game == null)
                    {
                        list.RemoveAt(i);
                        i--;
                    }
                }
            }

            // 发送的字符串数据格式须是："1001,1002,1003"
            string content = list == null || list.Count == 0 ? AdultVerifyType.N.GetDescription() : string.Join(StringUtils.Comma, list);
            // The ASCII text is NUL-padded into a 30-byte field; the joined ids must fit in 30
            // bytes or Array.Copy throws.
            byte[] buf = Encoding.ASCII.GetBytes(content);
            byte[] needData = new byte[30];
            Array.Copy(buf, 0, needData, 0, buf.Length);
            SendData(pidByte, needData);
        }
        #endregion

        #region 上机柜串口协议2
        /// <summary>
        /// BitConverter writes it in the machine's byte order, 43 15 on a little-endian machine, as
        /// the payload of pid 0x01.
        /// </summary>
        private readonly UInt16 SetDistanceMsgType = 0x1543;

        /// <summary>
        /// 发送距离数据
        /// </summary>
        private void ReqSetDistance()
        {
            SendData(0x01, BitConverter.GetBytes(SetDistanceMsgType));
        }

        /// <summary>
        /// 响应唤醒请求
        /// </summary>
        public void ReqWoken()
        {
            // Same pid as the D4 answer handled in ParseSerialPortData_New, with payload 01.
            SendData(0xD4, new byte[] { 0x01 });
        }

        /// <summary>
        /// Builds the frame ParseSerialPortData_New reads: length (bytes after itself), 02, pid,
        /// data, the XOR of those, wrapped in AA and DD. Example: pid 0x32 with no data gives 03 02
        /// 32 33, since 03^02^32 = 33, sent as AA 03 02 32 33 DD.
        /// </summary>
        void SendData(byte pidByte, byte[] data)
        {
            byte[] buffer = new byte[(data != null ? data.Length : 0) + 4];
            //包长度(不含包头)
            buffer[0] = (byte)(buffer.Length - 1);
            //包头
            buffer[1] = 0x02;
            //PID
            buffer[2] = pidByte;
            if (data != null && data.Length > 0)
                Array.Copy(data, 0, buffer, 3, data.Length);
            //check
            byte check = 0x00;
            for (int i = 0; i < buffer.Length - 1; i++)
                check = (byte)(check ^ buffer[i]);
            buffer[buffer.Length - 1] = check;
            byte[] newBuffer = new byte[buffer.Length + 1 + 1];
            newBuffer[0] = 0xaa;
            Array.Copy(buffer, 0, newBuffer, 1, buffer.Length);
            newBuffer[newBuffer.Length - 1] = 0xdd;

            // The log line carries the same label whatever pid is sent.
            if (CommonModel.Instance.SerialDataLog)
            {
                Log.Data("ReqSetDistance:" + StringUtils.ToHexString(newBuffer, " "));
            }
            SerialPortUtils.Instance.Send(newBuffer);
        }
        #endregion

        #region 按键串口
        /// <summary>
        /// 继续游戏
        /// </summary>
        /// <param name="index">1/2</param>
        public void KeyContinueGame(byte index)
        {
            // Index 0 becomes 100 and 1 becomes 101; StartContinueGame passes 0 and 1, the indexes
            // ParseKeyData accepts back in command 0x06.
            SendDataKey(0x06, new byte[] { (byte)(100 + index), 0x01 });
        }

        /// <summary>
        /// 取消继续游戏
        /// </summary>
        /// <param name="index">1/2</param>
        public void KeyCancelContinueGame(byte index)
        {
            SendDataKey(0x06, new byte[] { (byte)(100 + index), 0x00 });
        }

        /// <summary>
        /// Key-board frame: D5, B9, total length including the check, command, data, then the XOR
        /// of all earlier bytes. Example: type 06 with data 64 01 is D5 B9 07 06 64 01 08.
        /// </summary>
        private void SendDataKey(byte type, byte[] data)
        {
            byte[] buffer = new byte[(data == null ? 0 : data.Length) + 1 + 4];
            //起始符
            buffer[0] = 0xD5;
            //帧头
            buffer[1] = 0xB9;
            //数据长度
            buffer[2] = (byte)buffer.Length;
            //命令
            buffer[3] = type;
            if (data != null && data.Length > 0)
                Array.Copy(data, 0, buffer, 4, data.Length);
            //最后一个byte为校验字节
            int checkLength = buffer.Length - 1;
            byte check = 0x00;
            for (int i = 0; i < checkLength; i++)
                check = (byte)(check ^ buffer[i]);
            buffer[checkLength] = check;
            SerialPortUtils.Instance.Send(buffer);
        }
        #endregion

        #region 常用请求&应答
        /// <summary>
        /// Starts true and is cleared by the first successful D4 answer, so only that one is
        /// logged.
        /// </summary>
        private bool isCheckAudioAlign = true;

        /// <summary>
        /// Starts true and nothing in this class changes it. While true, frames on the
        /// IsSerialUseVALLALIN path are decrypted on receipt and encrypted by SendSerialMsg; while
        /// false both directions use bare AA … AB frames.
        /// </summary>
        bool hasShakeCheckSense = true;

        /// <summary>
        /// Passed as both key arguments of StringUtils.Encrypt and StringUtils.Decrypt.
        /// </summary>
        private byte[] CryptKey = Encoding.ASCII.GetBytes("YOUR_SERIAL_KEY");
        /// <summary>
        /// One byte sent back when a frame can't be decrypted and no CC acknowledgement has come
        /// yet.
        /// </summary>
        private byte[] ShakeRequestBuf = StringUtils.HexStringToBytes("00");
        /// <summary>
        /// Sent as 4 bytes after 01 in the heartbeat reply: 10219 = 0x27EB, so EB 27 00 00 on a
        /// little-endian machine.
        /// </summary>
        private readonly int HeartVersion = 10219;
        /// <summary>
        /// Seconds the left key must be held before the game starts.
        /// </summary>
        private readonly int KeyActiveTime = 8;
        /// <summary>
        /// Entry i tests bit 7 − i, so position 0 is the top bit.
        /// </summary>
        private byte[] LightMask = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
        #endregion

        public SerialPortModuleController() : base(10000)
        {
            // HitTestTimerUpdate walks a fixed 16 entries, so both hit arrays must keep this size.
            int count = 16;
            LightTimeForHit = new float[count];
            LightStateForHit = new bool[count];
            for (int i = 0; i < count; i++)
            {
                LightTimeForHit[i] = 0;
                LightStateForHit[i] = false;
            }

            KeyHandler = SerialPortKeyHandler.Instance;
        }

        public static SerialPortModuleController DEKA_Controller
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new SerialPortModuleController();
                }
                return sInstance;
            }
        }

        protected override void OnInit()
        {
            // No frame reaches the parsers until this subscription is made.
            NotificationManager.GetInstance().AddSocketObserver(Notification.SERIAL_PORT_RECEIVE_DATA, OnHandleSerialPortData);
        }

        public bool IsMachineActive { get; private set; }

        #region 接收BytesMsg
        //接收到的串口消息
        private void OnHandleSerialPortData(Notification n)
        {
            // mdata must be a byte array, since anything else fails the cast. Null or empty
            // payloads are dropped before any parsing, logging or hit test.
            byte[] data = (byte[])n.mdata;
            if (data == null || data.Length == 0)
            {
                return;
            }
            // Under the old protocol on S-style devices, a leading AA marks a cabinet frame and
            // any other first byte goes to ParseKeyData; other devices send everything to the
            // cabinet parser. With neither protocol flag set nothing is parsed, but the frame is
            // still logged and hit-tested.
            if (CommonModel.Instance.IsSerialUseOldProtocol)
            {
                if (CommonModel.Instance.IsDeviceStyle_S)
                {
                    if (data[0] == 0xaa)
                    {
                        ParseSerialPortData_New(data);
                    }
                    else
                    {
                        ParseKeyData(data);
                    }
                }
                else
                {
                    ParseSerialPortData_New(data);
                }
            }
            else if (CommonModel.Instance.IsSerialUseVALLALIN)
            {
                ParseSerialData_VALLALIN(data);
            }
            if (CommonModel.Instance.SerialDataLog)
            {
                Log.Data("接收到串口数据:" + StringUtils.ToHexString(data, " "));
            }
            // Runs after each non-empty frame, whichever parser handled it.
            SerialPortHitTest.Instance.Test();
        }

        void ParseSerialData_VALLALIN(byte[] msg)
        {
            // A frame beginning CC counts as the acknowledgement and ends here, without a length
            // check.
            if (msg[0] == 0xCC)
            {
                Log.Data("收到A对应ACK：" + StringUtils.ToHexString(msg, " "));
                hasReceivedAck = true;
                return;
            }
            if (hasShakeCheckSense)
            {
                if (msg.Length < 5)
                {
                    Log.Data("数据长度错误:" + StringUtils.ToHexString(msg, " "));
                    return;
                }
                // Encrypted frame as SendSerialMsg builds it: AA, length, ciphertext, 2-byte sum,
                // AB. Dropping 2 bytes in front and 3 behind leaves the ciphertext, e.g. 21 bytes
                // give 16. The outer sum is skipped here; HandleVallalinMsg checks the inner one.
                byte[] newMsg = new byte[msg.Length - 5];
                Array.Copy(msg, 2, newMsg, 0, newMsg.Length);

                byte[] msgData = StringUtils.Decrypt(newMsg, CryptKey, CryptKey);

                // A null result from Decrypt counts as a failed frame.
                if (msgData != null)
                {
                    HandleVallalinMsg(msgData);
                }
                else
                {
                    if (!hasReceivedAck)
                    {
                        Log.Data("CRC校验失败 " + ShakeRequestBuf?.ToString());
                        SerialPortUtils.Instance.Send(ShakeRequestBuf);
                    }
                }
            }
            else
            {
                if (msg.Length < 2)
                {
                    Log.Data("数据长度错误:" + StringUtils.ToHexString(msg, " "));
                    return;
                }
                // Plain frame: only the leading AA and the trailing AB are removed.
                byte[] newMsg = new byte[msg.Length - 2];
                Array.Copy(msg, 1, newMsg, 0, newMsg.Length);
                HandleVallalinMsg(newMsg);
            }
        }

        /// <summary>
        /// Inner message: code, payload length, payload, then the 16-bit sum of all earlier bytes,
        /// little-endian. Example: 04 02 01 00 sums to 07, so the message is 04 02 01 00 07 00, a
        /// heartbeat with sub-command 01.
        /// </summary>
        void HandleVallalinMsg(byte[] newMsg)
        {
            // Four bytes is code, length and sum with no payload.
            if (newMsg.Length < 4)
            {
                Log.Data("数据长度错误:" + StringUtils.ToHexString(newMsg, " "));
                return;
            }
            int dataLength = newMsg.Length - 2;
            int crc = 0;
            for (int i = 0; i < dataLength; i++)
            {
                crc += newMsg[i];
            }
            if (BitConverter.ToUInt16(newMsg, dataLength) != crc)
            {
                Log.Data("CRC校验错误:" + StringUtils.ToHexString(newMsg, " "));
                return;
            }
            // length is the payload length byte. The cases below read fixed offsets from index 2
            // and rely on the four-byte minimum rather than on this value.
            int length = newMsg[1];
            switch (newMsg[0])
            {
                case 0x00:
                    // A status byte of 00 means active. The log line is written only when this
                    // differs from the stored state, while the reply and the store happen on each
                    // message.
                    deviceActive = newMsg[2] == 0x00;
                    if (deviceActive != CommonModel.Instance.IsMachineActive)
                    {
                        if (deviceActive)
                        {
                            Log.Data("设备【已激活】");
                        }
                        else
                        {
                            Log.Data("设备【未激活】");
                        }
                    }
                    RespEquipStatus(newMsg);
                    CommonModel.Instance.IsMachineActive = deviceActive;
                    break;
                case 0x05:
                    // Consumed seconds, a 16-bit value after the length byte.
                    int seconds = BitConverter.ToUInt16(newMsg, 2);
                    var userInfo = CommonModel.Instance.userInfo;
                    bool hasNetwork = CommonModel.Instance.HasNetwork;

                    Log.Data($"在线总消费时长:{seconds}");
                    // With network and nobody logged in, the seconds are kept only when
                    // nowGameTime lies between 0 and 600 exclusive; otherwise they become 0 and a
                    // pay log is uploaded. Without network they become 0, and with a user logged
                    // in they pass unchanged.
                    if (hasNetwork)
                    {
                        if (userInfo == null)
                        {
                            float enterTime = CommonModel.Instance.nowGameTime;

                            if (enterTime > 0 && enterTime < 600)
                            {
                                Log.Data("退出游戏后07自报文消费用时，本次不上传时长");
                            }
                            else
                            {
                                Log.Data($"退出游戏后00心跳，07自报文消费时长=0");
                                seconds = 0;
                                HttpRequest.Instance.UploadLog(LogUploadMode.pay);
                            }
                        }
                    }
                    else
                    {
                        seconds = 0;
                        Log.Data($"退出游戏后00心跳，无网信息，消费时长=0");
                    }

                    // The cached seconds are what the board's following 0x85 spends, and the 0x85
                    // echo carries the value kept.
                    CommonModel.Instance.ConsumeSpanCache = seconds;
                    SendSerialMsg(0x85, System.BitConverter.GetBytes((UInt16)seconds));
                    break;
                case 0x85:
                    // Clearing the cache before buying means a repeated 0x85 does not buy the same
                    // time twice.
                    int secondsCache = CommonModel.Instance.ConsumeSpanCache;
                    if (secondsCache > 0)
                    {
                        Log.Data("发送【请求续费金额】");
                        CommonModel.Instance.ConsumeSpanCache = 0;
                        HttpRequest.Instance.BuyGameTime(secondsCache);
                    }
                    else
                    {
                        Log.Data("时长为：0");
                    }
                    break;
                case 0x04://心跳包
                    // Sub-command byte; each branch below reads its own fields from index 3.
                    if (newMsg[2] == 0x01)
                    {
                        Log.Data("收到心跳:" + StringUtils.ToHexString(newMsg, " "));
                        RespHeartBeat(HeartVersion);
                    }
                    else if (newMsg[2] == 0x02)
                    {
                        Log.Data(string.Format("【退出游戏】{0}", newMsg[3]));
                        // The board's index byte reaches the launcher as "start <index>";
                        // sub-command 03 does the same with "continue".
                        StartGameProcess(newMsg[3]);
                    }
                    else if (newMsg[2] == 0x03)
                    {
                        Log.Data(string.Format("【通知游戏启动】{0}", newMsg[3]));
                        ContinueGameProcess(newMsg[3]);
                    }
                    else if (newMsg[2] == 0xFF)
                    {
                        // Text of length − 1 bytes (length counts the sub-command byte), clipped
                        // to the bytes before the sum and never negative. Example: length 9 in a
                        // 13-byte message gives min(8, 11 − 3) = 8 bytes.
                        string str = TextEncoding.GetString(newMsg, 3, Math.Max(0, Math.Min(length - 1, dataLength - 3)));
                        Log.Data(str);
                        if (str.StartsWith("游戏退出") || str.StartsWith("继续游戏"))
                        {
                            // 游戏退出或继续游戏上报版本号
                            CommonModel.Instance.GameVerShowStr = str;
                            HttpRequest.Instance.UploadGuiVersion();
                        }
                        else
                        {
                            Log.Data("没有游戏退出或继续游戏字符串");
                        }
                    }
                    else if (newMsg[2] == 0x06)//心跳回复
                    {
                        // Exactly 7 bytes: code, length, 06, hour, minute, 2-byte sum. Only a time
                        // within 0–23 and 0–59 is saved.
                        if (newMsg.Length == 7)
                        {
                            byte hour = newMsg[3];
                            byte min = newMsg[4];
                            if (hour <= 23 && min <= 59)
                            {
                                Log.Data($"硬件定时关机时间{hour}:{min}");
                                CommonModel.Instance.SaveGuiOffTime(hour, min);
                            }
                            else
                            {
                                Log.Data($"硬件定时关机时间格式错误---{hour}:{min}");
                            }
                        }
                        else
                        {
                            Log.Data("硬件定时关机时间信息格式错误：" + StringUtils.ToHexString(newMsg, " "));
                        }
                    }
                    else if (newMsg[2] == 0x07)//心跳回复(强制更新)
                    {
                        Log.Data("硬件定时强制更新");
                        byte certainMode = newMsg[3];

                        // Mode bytes 1–3 map to UpdateMode by value; 0 or anything above 3 falls
                        // back to checkOnly.
                        UpdateMode updateMode = UpdateMode.checkOnly;
                        if (certainMode > 0 && certainMode <= 0x03)
                        {
                            updateMode = (UpdateMode)certainMode;
                        }
                        string verDownload = "";
                        if (length > 2)
                        {
                            // The version starts at index 4, runs up to 30 bytes without passing
                            // the sum, and has its NUL padding trimmed.
                            verDownload = Encoding.ASCII.GetString(newMsg, 4, Math.Max(0, Math.Min(30, dataLength - 4))).Trim('\0');
                            // A version is kept only when it holds a "V", as in "V1.2.3".
                            if (!string.IsNullOrEmpty(verDownload) && verDownload.IndexOf("V") >= 0)
                            {
                                Log.Data($"服务下发需要更新的版本：{verDownload}");
                            }
                            else
                            {
                                verDownload = "";
                            }
                        }
                        // Starts the update and the timer that reports its progress back.
                        CheckUpdateFromDevice(updateMode, verDownload);
                    }
                    else if (newMsg[2] == 0x08)//心跳回复(上传日志)
                    {
                        byte uploadMode = newMsg[3];
                        Log.Data("硬件定时上传日志" + uploadMode);
                        // Log sizes are reported first and for any mode byte; only modes 1–3 also
                        // start an upload.
                        SendLogSizes();
                        if (uploadMode > 0 && uploadMode <= 0x03)
                        {
                            LogUploadMode mode = (LogUploadMode)uploadMode;
                            HttpRequest.Instance.UploadLog(mode);
                        }
                    }
                    else if (newMsg[2] == 0x09)//心跳回复(请求同步用户状态)
                    {
                        Log.Data("硬件请求同步用户状态");
                        RespUserStateStatus();
                    }
                    else if (newMsg[2] == 0x0A)//定时心跳
                    {
                        Log.Data("定时心跳应答");

                        // "Logged in" is reported only when the board sends 01 and a user is
                        // logged in. Otherwise "not logged in" goes out, followed by a QR refresh
                        // and a version check.
                        if (newMsg[3] == 0x01 && CommonModel.Instance.userInfo != null)
                        {
                            Log.Data($"心跳回复发现当前用户为登录状态");
                            SendDeviceLoginState(false);
                        }
                        else
                        {
                            SendDeviceLoginState(true);
                            HttpRequest.Instance.GetQRCodeFromPinter();
                            CheckUpdate.Instance.CheckVersion(true);
                        }
                    }
                    else if (newMsg[2] == 0x0c)
                    {
                        Log.Data("查询租赁游戏");
                        // The same rental query as pid 0x36 on the cabinet path, read here as
                        // ASCII rather than GB2312, up to 30 bytes from index 3; UploadPopGameIds
                        // sends the reply.
                        string gameIdStr = Encoding.ASCII.GetString(newMsg, 3, Math.Max(0, Math.Min(30, dataLength - 3))).Trim('\0');
                        List<int> gameIds = null;
                        if (string.IsNullOrEmpty(gameIdStr) == false && gameIdStr.Length > 3)
                        {
                            Log.Data($"租赁游戏为：{gameIdStr}");
                            gameIds = StringUtils.StringToListInt(gameIdStr, ',');
                            CommonModel.Instance.SaveMachineRentGames(gameIds);
                        }
                        UploadPopGameIds(gameIds);
                    }
                    else if (newMsg[2] == 0x0D)
                    {
                        Log.Data("请求当前用户账户状态");

                        byte status = newMsg[3];
                        AdultVerifyType verifyType = AdultVerifyType.Q;
                        // Status 1–3 maps to AdultVerifyType by value; any other byte becomes Q.
                        if (status > 0 && status <= 0x03)
                        {
                            verifyType = (AdultVerifyType)status;
                        }
                        RespVerifyTypeStatus(verifyType);
                    }
                    else if (newMsg[2] == 0x0E)
                    {
                        Log.Data("请求本地pop窗口是否存在,存在则提醒用户");
                        if (newMsg.Length < 5)
                        {
                            Log.Data("数据长度错误:" + StringUtils.ToHexString(newMsg, " "));
                            break;
                        }
                        // Signed 16-bit id at index 3, e.g. E9 03 reads as 1001. Ids that read as
                        // 0 or negative are logged and skip the lookup, which leaves game null.
                        int popGameId = System.BitConverter.ToInt16(newMsg, 3);
                        GameSetting game = null;
                        if (popGameId > 0)
                        {
                            game = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, popGameId);
                        }
                        else
                        {
                            Log.Data($"用户请求游戏的参数错误gameId={popGameId}");
                        }
                        if (game != null && game.status == GameStatus.add)
                        {
                            Log.Data($"用户检测到新游戏{popGameId}上架,更新游戏数据pop_new提醒,返回服时0注册，1新游戏PC_POP_NEW，2游戏可启动PC_POP游戏大厅可启动pop");
                            CheckUpdateNewGame.Instance.ManualAudit_PC_POP_NEW(popGameId);
                        }
                        else
                        {
                            Log.Data($"游戏已经存在本地gameid=:{popGameId}");
                        }
                        // A reply goes out whatever the lookup found.
                        UploadPcPopState(popGameId);
                    }
                    else if (newMsg[2] == 0x0F)
                    {
                        Log.Data("用户请求游戏是否损坏");
                        if (newMsg.Length < 5)
                        {
                            Log.Data("数据长度错误:" + StringUtils.ToHexString(newMsg, " "));
                            break;
                        }
                        int popGameId = System.BitConverter.ToInt16(newMsg, 3);
                        // The same id read as in 0x0E; the reply tells whether the game's exe file
                        // exists.
                        UploadGamePopInfo(popGameId);
                    }
                    else
                    {
                        Log.Data($"未定义的心跳指令" + StringUtils.ToHexString(newMsg, " "));
                    }
                    break;
                case 0x09:
                    if (newMsg.Length < 5)
                    {
                        Log.Data("数据长度错误:" + StringUtils.ToHexString(newMsg, " "));
                        break;
                    }
                    // sn is the key number and st its state.
                    int sn = newMsg[3];
                    int st = newMsg[4];
                    // Sub-commands 01 and 02 carry the left key: only sn 1 acts, st 1 meaning down
                    // and anything else up. Sub-commands 03 and 04 carry machine keys, with sn
                    // passed unchanged as the key index. Only 01 and 03 are echoed back as 0x89
                    // with the same three bytes.
                    if (newMsg[2] == 0x01 || newMsg[2] == 0x02)
                    {
                        // 对按键进行响应
                        if (newMsg[2] == 0x01)
                        {
                            SendSerialMsg(0x89, new byte[] { newMsg[2], newMsg[3], newMsg[4] });
                        }
                        Log.Data($"按键消息，按键{sn},状态{st}");
                        if (sn == 1)
                        {
                            if (st == 1)
                            {
                                OnLeftKeyDown();
                            }
                            else
                            {
                                OnLeftKeyUp();
                            }
                        }
                    }
                    else if (newMsg[2] == 0x03 || newMsg[2] == 0x04)
                    {
                        if (newMsg[2] == 0x03)
                        {
                            SendSerialMsg(0x89, new byte[] { newMsg[2], newMsg[3], newMsg[4] });
                        }
                        Log.Data($"按键消息，按键{sn},状态{st}");
                        CommonModel.Instance.SetMachineKeyState(sn, st > 0);
                    }
                    break;
                default:
                    Log.Data("未处理的消息:" + StringUtils.ToHexString(newMsg, " "));
                    break;
            }
        }

        /// <summary>
        /// 应答机身状态
        /// </summary>
        /// <param name="msg"></param>
        private void RespEquipStatus(byte[] msg)
        {
            // Reply layout: 01, eight zero bytes, then up to 24 bytes copied from the request
            // starting at index 3, which takes in its two sum bytes. E.g. a 7-byte status message
            // copies 4 bytes to offsets 9–12.
            byte[] needData = new byte[33];
            needData[0] = 0x01;
            needData[1] = 0x00;
            needData[2] = 0x00;
            needData[3] = 0x00;
            needData[4] = 0x00;
            needData[5] = 0x00;
            needData[6] = 0x00;
            needData[7] = 0x00;
            needData[8] = 0x00;
            Array.Copy(msg, 3, needData, 9, Math.Max(0, Math.Min(24, msg.Length - 3)));
            SendSerialMsg(0x80, needData);
        }

        /// <summary>
        /// 应答心跳，附带版本号
        /// </summary>
        /// <param name="version"></param>
        private void RespHeartBeat(int version)
        {
            // 01 followed by the 4-byte version in machine byte order; see HeartVersion.
            byte[] needData = new byte[5];
            needData[0] = 0x01;
            byte[] buf = BitConverter.GetBytes(version);
            Array.Copy(buf, 0, needData, 1, buf.Length);
            SendSerialMsg(0x84, needData);
        }

        /// <summary>
        /// Sub-command 0A, then the URL as UTF-8 NUL-padded to 30 bytes; a URL longer than 30 bytes
        /// makes Array.Copy throw.
        /// </summary>
        private void SendUrlInfo(string url)
        {
            byte[] buf = Encoding.UTF8.GetBytes(url);
            byte[] urlData = new byte[30];
            Array.Copy(buf, 0, urlData, 0, buf.Length);
            byte[] needData = new byte[31];
            needData[0] = 0x0A;
            Array.Copy(urlData, 0, needData, 1, urlData.Length);
            SendSerialMsg(0x84, needData);
        }

        private void CheckUpdateFromDevice(UpdateMode mode, string version)
        {
            CheckUpdate.Instance.UpdateGame(mode, version);
            // The report timer starts only after UpdateGame returns.
            StartUpdateStateTimer();
        }

        private void StartUpdateStateTimer()
        {
            // A running report timer is kept, so a second update request does not restart its
            // clock.
            if (updateTimerId == 0)
            {
                // Given 5 s, OnUpdateStateOver, OnUpdateStateTick and 0.2 s; the tick reports as
                // soon as a version is known, and the over callback reports "none".
                updateTimerId = TimerUtils.getInstance().StartTimer(5f, OnUpdateStateOver, OnUpdateStateTick, 0.2f, 1);
                updateStartTime = Time.time;
            }
        }

        private void StopUpdateStateTimer()
        {
            if (updateTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(updateTimerId);
                updateTimerId = 0;
            }
        }

        private void OnUpdateStateTick(float delay)
        {
            // The tick waits until CheckUpdate knows the online version, then allows up to 2 s
            // from the timer's start for progress to leave 0. E.g. with the version known at 0.4 s
            // and progress still 0, the report comes at the first tick past 2 s, or earlier once
            // progress shows.
            string version = CheckUpdate.Instance.OnlineVersion;
            float progress = CheckUpdate.Instance.CurrentUpdateSize;
            if (!string.IsNullOrEmpty(version))
            {
                if (progress == 0 && Time.time - updateStartTime < 2f)
                {
                    return;
                }
                StopUpdateStateTimer();
                SendUpdateState(VersionPrefix + UpdateUtil.Version, VersionPrefix + version, progress.ToString(StringUtils.Data1Digit) + "MB");
            }
        }

        private void OnUpdateStateOver()
        {
            // Only the id is cleared here; the report sends "none" as the new version with empty
            // progress.
            updateTimerId = 0;
            SendUpdateState(VersionPrefix + UpdateUtil.Version, "none", StringUtils.EmptyStr);
        }

        private void SendUpdateState(string localVersion, string newVersion, string progress)
        {
            byte[] buf1 = Encoding.ASCII.GetBytes(localVersion);
            byte[] buf2 = Encoding.ASCII.GetBytes(newVersion);
            byte[] buf3 = Encoding.ASCII.GetBytes(progress);
            byte[] needData = new byte[30];
            // Three fixed 10-byte fields at offsets 0, 10 and 20; longer text is cut to its field.
            Array.Copy(buf1, 0, needData, 0, Math.Min(buf1.Length, 10));
            // Example: "V1.2.3", "V1.2.4" and "12.5MB" fill the three fields, each as ASCII.
            Array.Copy(buf2, 0, needData, 10, Math.Min(buf2.Length, 10));
            Array.Copy(buf3, 0, needData, 20, Math.Min(buf3.Length, 10));
            SendSerialMsg(0x84, needData);
        }

        /// <summary>
        /// 移动端请求游戏大厅是否损坏
        /// </summary>
        /// <param name="gameId"></param>
        void UploadPcPopState(int gameId)
        {
            GameSetting game = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
            // ManualAudit_PC_POP runs before the checks, even when a running download decides the
            // text. The text is "<id>-" plus the Y or N description, set by whether the game
            // exists locally. A running download replaces it with "<files>-<percent>", otherwise a
            // POP game gets the damaged text. E.g. 3 files at progress 0.456 give "3-45".
            bool isPopGame = CheckUpdateNewGame.Instance.ManualAudit_PC_POP(gameId);

            string gameInfo = gameId.ToString() + "-" + (game != null ? AdultVerifyType.Y.GetDescription() : AdultVerifyType.N.GetDescription());
            if (NewGameUpdateUtil.isUpdate)//是否正在更新游戏
            {
                int fileCount;
                float progress;
                NewGameUpdateUtil.GetDownloadProgress(out fileCount, out progress);
                gameInfo = string.Format("{0}-{1}", fileCount, Mathf.Floor(progress * 100));
            }
            else if (isPopGame)
            {
                gameInfo = gameId.ToString() + "-游戏损坏待下载";
            }
            // GB2312 text NUL-padded into a 20-byte field, where each Chinese character takes two
            // bytes.
            byte[] buf = TextEncoding.GetBytes(gameInfo);
            byte[] needData = new byte[20];

            Array.Copy(buf, 0, needData, 0, buf.Length);
            SendSerialMsg(0x84, needData);
        }

        /// <summary>
        /// 移动端请求游戏是否损坏
        /// </summary>
        /// <param name="gameId"></param>
        void UploadGamePopInfo(int gameId)
        {
            GameSetting game = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
            bool isPopGame = false;
            // Y only for a locally set-up game whose exe file exists.
            if (game != null && File.Exists(game.exe))
            {
                isPopGame = true;
            }

            Log.Data($"投屏设备,点击游戏大厅图标后心跳返回当前gameid={gameId}是否损坏的状态：{isPopGame}=true正常启动，false游戏损坏，app待下载");
            string gameInfo = $"{gameId}-" + (isPopGame ? AdultVerifyType.Y.GetDescription() : AdultVerifyType.N.GetDescription());
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(gameInfo);
            byte[] needData = new byte[20];

            Array.Copy(buf, 0, needData, 0, buf.Length);
            SendSerialMsg(0x84, needData);
        }

        //上报设备登录情况
        private void SendDeviceLoginState(bool noLogin)
        {
            // noLogin true sends Y and false sends N, NUL-padded to 10 bytes.
            string content = noLogin ? AdultVerifyType.Y.GetDescription() : AdultVerifyType.N.GetDescription();
            byte[] buf = Encoding.ASCII.GetBytes(content);
            byte[] needData = new byte[10];
            Array.Copy(buf, 0, needData, 0, buf.Length);
            SendSerialMsg(0x84, needData);
        }

        /// <summary>
        /// 响应用户当前账户状态
        /// </summary>
        /// <param name="verifyType"></param>
        void RespVerifyTypeStatus(AdultVerifyType verifyType)
        {
            // 将实名制请求状态清空,防止下次进游戏时白屏问题
            CommonModel.Instance.customAdultVerify = AdultVerifyType.None;

            // customAdultVerify is cleared before the request because OnVerifyTimerTick polls it.
            // A value left from an earlier request would otherwise go out at once as this answer.
            HttpRequest.Instance.UseridVerify(verifyType);

            // 5秒后返回游戏默认数据
            StartVerifyTimer();
        }

        void StartVerifyTimer()
        {
            // If a verify timer is already running, a new request shares it instead of getting a
            // fresh 5 s.
            if (verifyTimerId == 0)
            {
                verifyTimerId = TimerUtils.getInstance().StartTimer(5f, OnVerifyTimerOver, OnVerifyTimerTick, 0.2f, 1);
            }
        }

        void StopVerifyTimer()
        {
            if (verifyTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(verifyTimerId);
                verifyTimerId = 0;
            }
        }

        void OnVerifyTimerTick(float delay)
        {
            // Sends the first value other than None, Y as Y and anything else as N, and stops the
            // timer before answering.
            AdultVerifyType enterType = CommonModel.Instance.customAdultVerify;
            if (enterType != AdultVerifyType.None)
            {
                StopVerifyTimer();
                SendVerifyText(enterType == AdultVerifyType.Y ? AdultVerifyType.Y.GetDescription() : AdultVerifyType.N.GetDescription());
            }
        }

        void OnVerifyTimerOver()
        {
            // Only the id is reset; the default text then goes out.
            verifyTimerId = 0;
            // The default text is cut to the 10-byte field.
            SendVerifyText("默认实名制用户");
        }

        void SendVerifyText(string text)
        {
            // GB2312 bytes, cut to 10: the 7-character default text is 14 bytes, so only its first
            // 5 characters are sent.
            byte[] buf = TextEncoding.GetBytes(text);
            byte[] needData = new byte[10];
            Array.Copy(buf, 0, needData, 0, Math.Min(buf.Length, needData.Length));
            SendSerialMsg(0x84, needData);
        }

        /// <summary>
        /// 获取PC相关日志信息
        /// </summary>
        void SendLogSizes()
        {
            // Unity's console log path; the second file, "Logplayer-.log", is looked for in the
            // same directory.
            string logPath = Application.consoleLogPath;
            long size1 = 0;
            long size2 = 0;
            string sizes1 = StringUtils.EmptyStr;
            string sizes2 = StringUtils.EmptyStr;
            // Sizes over 1 MiB are shown in MB and smaller ones in KB, formatted with
            // StringUtils.Data1Digit. E.g. 3,670,016 bytes give 3.5 MB and 2,048 bytes give 2 KB.
            // A missing file leaves its field empty.
            long factor = 1024 * 1024;
            if (File.Exists(logPath))
            {
                size1 = new FileInfo(logPath).Length;
                sizes1 = size1 > factor ? ((size1) * 1.0f / factor).ToString(StringUtils.Data1Digit) + "MB" : ((size1) * 1.0f / 1024).ToString(StringUtils.Data1Digit) + "KB";
            }
            logPath = Path.Combine(Path.GetDirectoryName(logPath), "Logplayer-.log");
            if (File.Exists(logPath))
            {
                size2 = new FileInfo(logPath).Length;
                sizes2 = size2 > factor ? ((size2) * 1.0f / factor).ToString(StringUtils.Data1Digit) + "MB" : ((size2) * 1.0f / 1024).ToString(StringUtils.Data1Digit) + "KB";
            }
            byte[] buf1 = Encoding.ASCII.GetBytes(sizes1);
            byte[] buf2 = Encoding.ASCII.GetBytes(sizes2);
            // Two 10-byte fields, at offsets 0 and 10.
            byte[] needData = new byte[20];
            Array.Copy(buf1, 0, needData, 0, buf1.Length);
            Array.Copy(buf2, 0, needData, 10, buf2.Length);
            SendSerialMsg(0x84, needData);
        }

        void RespUserStateStatus()
        {
            var info = CommonModel.Instance.userInfo;
            // Y or N for a logged-in user goes at offset 0. At offset 10 goes saveTime split by 60
            // into two-digit parts, e.g. 125 gives "02-05"; this field is empty with no user or a
            // saveTime of 0.
            string hasUser = info != null ? AdultVerifyType.Y.GetDescription() : AdultVerifyType.N.GetDescription();
            string timeInfo = StringUtils.EmptyStr;
            if (info != null && info.saveTime > 0)
            {
                timeInfo = (info.saveTime / 60).ToString("00") + "-" + (info.saveTime % 60).ToString("00");
            }
            byte[] buf = Encoding.ASCII.GetBytes(hasUser);
            byte[] buf01 = Encoding.ASCII.GetBytes(timeInfo);
            byte[] needData = new byte[20];

            Array.Copy(buf, 0, needData, 0, buf.Length);
            Array.Copy(buf01, 0, needData, 10, buf01.Length);
            SendSerialMsg(0x84, needData);
        }

        void UploadPopGameIds(List<int> gameIds)
        {
            // Same filtering as RespRentGames, removing unknown ids from the caller's list, but
            // the 30-byte reply goes out through SendSerialMsg as 0x84.
            if (gameIds != null && gameIds.Count > 0)
            {
                for (int i = 0; i < gameIds.Count; i++)
                {
                    if (LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameIds[i]) == null)
                    {
                        gameIds.RemoveAt(i);
                        i--;
                    }
                }
            }

            string popIds = gameIds == null || gameIds.Count == 0 ? AdultVerifyType.N.GetDescription() : string.Join(StringUtils.Comma, gameIds);
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(popIds);
            byte[] needData = new byte[30];
            Array.Copy(buf, 0, needData, 0, buf.Length);
            SendSerialMsg(0x84, needData);
        }

        /// <summary>
        /// Inner message: code, payload length byte, payload, then the 16-bit sum of those bytes,
        /// little-endian. Example: code 85 with 2C 01 (300 s) sums to B4, giving 85 02 2C 01 B4 00.
        /// </summary>
        private void SendSerialMsg(byte code, byte[] payload)
        {
            int length = payload == null ? 0 : payload.Length;
            var data = new byte[length + 4];
            data[0] = code;
            data[1] = (byte)length;
            Array.Copy(payload, 0, data, 2, length);
            var crc = 0;
            var count = length + 2;
            for (int i = 0; i < count; i++)
            {
                crc += data[i];
            }
            // The sum over code, length and payload is cut to 16 bits and written little-endian
            // after the payload, which is the check HandleVallalinMsg verifies on receive.
            var bytes = System.BitConverter.GetBytes((ushort)crc);
            Array.Copy(bytes, 0, data, length + 2, 2);

            // Encrypted form: AA, ciphertext length, ciphertext, 16-bit sum of the length byte and
            // the ciphertext, then AB; ParseSerialData_VALLALIN strips the same 2 leading and 3
            // trailing bytes.
            if (hasShakeCheckSense)
            {
                var encrypted = StringUtils.Encrypt(data, CryptKey, CryptKey);
                var newData = new byte[encrypted.Length + 5];
                newData[0] = 0xaa;
                newData[1] = (byte)encrypted.Length;
                Array.Copy(encrypted, 0, newData, 2, encrypted.Length);

                // The outer sum starts from the value of the length byte.
                crc = (byte)encrypted.Length;
                for (int i = 0; i < encrypted.Length; i++)
                {
                    crc += encrypted[i];
                }

                bytes = System.BitConverter.GetBytes((ushort)crc);
                Array.Copy(bytes, 0, newData, encrypted.Length + 2, 2);

                newData[newData.Length - 1] = 0xab;
                SerialPortUtils.Instance.Send(newData);
                if (CommonModel.Instance.SerialDataLog)
                {
                    Log.Data("上机柜SendSerialMsg:" + StringUtils.ToHexString(newData, " "));
                }
            }
            else
            {
                // Plain form: the inner message between AA and AB, e.g. AA 85 02 2C 01 B4 00 AB.
                byte[] finalData = new byte[data.Length + 2];
                finalData[0] = 0xAA;
                Array.Copy(data, 0, finalData, 1, data.Length);
                finalData[finalData.Length - 1] = 0xAB;
                SerialPortUtils.Instance.Send(finalData);
            }
        }
        #endregion

        #region 界面
        //启动机按键按下
        private void OnLeftKeyDown()
        {
            // Holding the key for KeyActiveTime seconds starts the game, releasing it within 1 s
            // closes the game, and a release between the two does nothing.
            keyDownTime = UnityEngine.Time.time;
            StartActiveTimer();
        }

        //启动机按键抬起
        private void OnLeftKeyUp()
        {
            CancelActiveTimer();
            // 0 means the hold already started the game or no press was seen, so the release is
            // ignored.
            if (keyDownTime == 0)
                return;
            float span = UnityEngine.Time.time - keyDownTime;
            keyDownTime = 0;
            if (span < 1f)
            {
                Log.Data("【退出客户端】");
                CommonModel.Instance.CloseGame();
            }
        }

        private void StartActiveTimer()
        {
            // Runs with a float.MaxValue lifetime and a 1 s tick until cancelled, so the long
            // press is noticed between 8 and 9 s after the key went down.
            if (activeTimerId == 0)
                activeTimerId = TimerUtils.getInstance().StartTimer(float.MaxValue, null, OnActiveTimerTick, 1f, 1);
        }

        private void OnActiveTimerTick(float delay)
        {
            if (keyDownTime == 0)
            {
                return;
            }
            if (UnityEngine.Time.time - keyDownTime >= KeyActiveTime)
            {
                keyDownTime = 0;
                CancelActiveTimer();
                Log.Data("【进入游戏】");
                StartGameProcess(1);
            }
        }

        private void CancelActiveTimer()
        {
            if (activeTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(activeTimerId);
                activeTimerId = 0;
            }
        }

        public void StartGameProcess(int index)
        {
            // The QR code is refreshed before the launcher call; an index of 0 or less sends plain
            // "start". ProcessGuard starts after the launcher.
            HttpRequest.Instance.GetQRCodeFromPinter();
            if (index > 0)
            {
                RunLauncher(string.Format("start {0}", index));
            }
            else
            {
                RunLauncher("start");
            }
            ProcessGuard.StartProcGuardOnly();
            Log.Data("启动游戏进程");
        }

        public void ContinueGameProcess(int index)
        {
            HttpRequest.Instance.GetQRCodeFromPinter();
            if (index > 0)
            {
                RunLauncher(string.Format("continue {0}", index));
            }
            else
            {
                RunLauncher("continue");
            }
            ProcessGuard.StartProcGuardOnly();
            Log.Data("继续游戏进程");
        }

        public void ContinueGameProcessOnce()
        {
            // lastContinueTime starts at 0, so the first call always passes, and later calls
            // within 3 s are dropped. The index sent is always 2.
            if (lastContinueTime > 0 && UnityEngine.Time.time - lastContinueTime < 3f)
            {
                return;
            }
            lastContinueTime = UnityEngine.Time.time;
            HttpRequest.Instance.GetQRCodeFromPinter();
            RunLauncher(string.Format("continue {0}", 2));
            ProcessGuard.StartProcGuardOnly();
            Log.Data("继续游戏进程(单次)");
        }

        public void StopGameProcess()
        {
            RunLauncher("stop");
            Log.Data("关闭游戏进程");
        }

        private void RunLauncher(string args)
        {
            // Process.Start throws when launcher.exe can't be started, and nothing here catches
            // it, so the exception reaches whichever handler made the call.
            System.Diagnostics.Process.Start(LauncherPath, args);
        }

        public void ReqLogUpload()
        {
            // The old protocol sends pid 0x10 with no data in cabinet framing; otherwise the
            // IsSerialUseVALLALIN path sends 0x84 carrying FF. With neither flag set nothing is
            // sent.
            if (CommonModel.Instance.IsSerialUseOldProtocol)
            {
                SendData(0x10, null);
                return;
            }
            if (CommonModel.Instance.IsSerialUseVALLALIN)
            {
                SendSerialMsg(0x84, new byte[] { 0xFF });
            }
        }

        /// <summary>
        /// 通知游戏启动
        /// </summary>
        /// <param name="type"></param>
        public void ReqGameStart(byte type = 0)
        {
            // 0x89 carrying 02, the type and FF; ReqProcessOver uses 04 in place of 02.
            SendSerialMsg(0x89, new byte[] { 0x02, type, 0xFF });
        }

        /// <summary>
        /// 通知游戏进程关闭
        /// </summary>
        /// <param name="type"></param>
        public void ReqProcessOver(byte type = 0)
        {
            SendSerialMsg(0x89, new byte[] { 0x04, type, 0xFF });
        }

        public void ResetContinueState()
        {
            // Back to unknown, so the next start or cancel request is sent whatever was last
            // reported.
            continueState = null;
        }

        public void StartContinueGame()
        {
            // Only ParseKeyData sets continueState to true or false, so requests are skipped only
            // after a key-board report.
            if (continueState == true)
            {
                return;
            }
            if (CommonModel.Instance.IsDeviceStyle_S)
            {
                // Both index 0 and index 1 are asked to continue; the other protocol instead sends
                // one 0x89 request with sub-command 0A.
                KeyContinueGame(0);
                KeyContinueGame(1);
            }
            else if (CommonModel.Instance.IsSerialUseVALLALIN)
            {
                SendSerialMsg(0x89, new byte[] { 0x0A, 0x01, 0x01, 0x01 });
            }
            Debug.Log("StartContinueGame");
        }

        public void CancelContinueGame()
        {
            if (continueState == false)
            {
                return;
            }
            // On S-style devices this returns after the key-board requests, so the
            // IsSerialUseVALLALIN branch runs only for other devices.
            if (CommonModel.Instance.IsDeviceStyle_S)
            {
                KeyCancelContinueGame(0);
                KeyCancelContinueGame(1);
                return;
            }
            if (CommonModel.Instance.IsSerialUseVALLALIN)
            {
                SendSerialMsg(0x89, new byte[] { 0x0A, 0x01, 0x00, 0x00 });
            }
        }
        #endregion

        #region 串口连接
        // The settings name no rate for the cabinet's line; 9600 8N1 is the one line the program
        // names (the top-up relay's).
        private const int BaudRate = 9600;
        private const float RetryInterval = 5f;
        // Relay 3 of the board is the machine's power: the server's restart push closes it too.
        private const int PowerRelay = 3;
        /// <summary>
        /// 0 until Connect starts the retry timer. Nothing in this class stops that timer, so
        /// Connect starts at most one.
        /// </summary>
        private int retryTimerId;

        // With neither protocol set there is no board to speak to.
        private bool HasBoard
        {
            get { return CommonModel.Instance.IsSerialUseOldProtocol || CommonModel.Instance.IsSerialUseVALLALIN; }
        }

        /// <summary>
        /// Opens the cabinet board's port (PortConfig.Port) and, when set, the key board's
        /// (PortConfig.KeyPort); SerialPortUtils polls both on its thread and update() hands their
        /// frames to OnHandleSerialPortData. A port that can't be opened is tried again every
        /// RetryInterval seconds.
        /// </summary>
        public void Connect()
        {
            // A call made while the retry timer exists does nothing. The first attempt runs at
            // once, then one follows every RetryInterval.
            if (HasBoard && retryTimerId == 0)
            {
                TryRestartSerialPort();
                retryTimerId = TimerUtils.getInstance().StartTimer(float.MaxValue, null, delay => TryRestartSerialPort(), RetryInterval, 1);
            }
        }

        /// <summary>
        /// Opens again each configured port that is not open (a board switched off, unplugged or
        /// not there yet); open ports are left as they are.
        /// </summary>
        public void TryRestartSerialPort()
        {
            if (!HasBoard)
            {
                return;
            }
            // The config is read on each attempt, so a changed port number takes effect at the
            // next retry. A port of 0 or less is skipped, e.g. a KeyPort of 0 opens no key board.
            PortConfig config = CommonModel.Instance.ReadPortConfig();
            foreach (int port in new int[] { config.Port, config.KeyPort })
            {
                if (port > 0)
                {
                    SerialPortUtils.Instance.connect(BaudRate, cnComm.Parity.None, 8, cnComm.StopBits.One, 5, port);
                }
            }
        }

        /// <summary>
        /// The shutdown time has come: the board switches the machine's power off.
        /// </summary>
        public void DoClosePower()
        {
            Log.Data("【关闭电源】");
            // Relay 3 off is the frame A0 03 00 A3.
            CloseCoinOrBillDevice(PowerRelay);
        }
        #endregion

        #region 充值开关
        /// <summary>
        /// Top-up (coin/bill) relay through the module's port, for ChargeSerialPort when its relay
        /// hangs on the module: the same 4-byte frame A0, relay, state, sum of the three bytes.
        /// </summary>
        public void OpenCoinOrBillDevice(int relay = 1)
        {
            SendRelay((byte)relay, 0x01);
        }

        public void CloseCoinOrBillDevice(int relay = 1)
        {
            SendRelay((byte)relay, 0x00);
        }

        private void SendRelay(byte relay, byte state)
        {
            // The fourth byte is the sum cut to one byte, e.g. relay 1 on is A0 01 01 A2.
            byte[] buffer = new byte[] { 0xA0, relay, state, (byte)(0xA0 + relay + state) };
            if (CommonModel.Instance.SerialDataLog)
            {
                Log.Data("SendRelay:" + StringUtils.ToHexString(buffer, " "));
            }
            SerialPortUtils.Instance.Send(buffer);
        }
        #endregion

        #region 灯呼吸控制
        /// <summary>
        /// 亮起感应距离
        /// </summary>
        /// <param name="level"></param>
        public void LightForLevel(int level)
        {
            // Only the low 8 bits of level are kept.
            LightForLightSrc((byte)level, false);
        }

        void LightForLightSrc(byte light, bool isRight = false)
        {
            // Set bit b lights slot b, because position i tests bit 7 − i and gives slot 8 − i −
            // 1; isRight adds 8. E.g. 0x05 lights slots 0 and 2. Only enter events are raised,
            // with nothing timed.
            for (int i = 0; i < 8; i++)
            {
                var flag = LightMask[i];
                if ((light & flag) == flag)
                {
                    int lightIndex = 8 - i - 1 + (isRight ? 8 : 0);
                    SerialPortModel.Instance.EventSensorEnter(lightIndex);
                }
            }
        }
        #endregion

        #region 体感灯控制
        public void LightListTiaoGanGame(int sensorIndex)
        {
            LightForTiaoGanSrc(new byte[] { (byte)sensorIndex });
        }

        void LightForTiaoGanSrc(byte[] index)
        {
            float now = Time.time;
            for (int i = 0; i < index.Length; i++)
            {
                // Sensor numbers are 1-based, so 1–16 map to slots 0–15. Other numbers are
                // ignored, though the fade timer is still started.
                int lightIndex = index[i] - 1;
                if (lightIndex >= 0 && lightIndex < LightTimeForHit.Length)
                {
                    // Each hit refreshes the time, but the enter event fires only when the slot
                    // goes from off to lit.
                    LightTimeForHit[lightIndex] = now;
                    if (!LightStateForHit[lightIndex])
                    {
                        LightStateForHit[lightIndex] = true;
                        SerialPortModel.Instance.EventSensorEnter(lightIndex);
                    }
                }
            }
            if (HitTestTimerId == 0)
            {
                HitTestTimerStart();
            }
        }

        void HitTestTimerUpdate(float delay)
        {
            // Each tick turns off slots not hit for 0.1 s and raises a leave event for each, then
            // stops the timer once nothing stays lit. E.g. a hit at 10.00 s stays lit until the
            // first tick at or after 10.10 s.
            int count = 16;
            float duration = 0.1f;

            bool hasLight = false;

            float stamp = Time.time;

            for (int i = 0; i < count; i++)
            {
                if (LightStateForHit[i])
                {
                    if (stamp - LightTimeForHit[i] >= duration)//感应指定时间后没有则关掉
                    {
                        LightTimeForHit[i] = 0;
                        LightStateForHit[i] = false;
                        SerialPortModel.Instance.EventSensorLeave(i);
                    }
                    else if (!hasLight)
                    {
                        hasLight = true;
                    }
                }
            }
            if (!hasLight)
            {
                HitTestTimerStop();
            }
        }

        void LightForClickSrc(byte oldState, byte state, int offset)
        {
            // Compares two 8-bit states of one bank, with offset picking the bank as slot offset ×
            // 8 + i. Here position i is bit 7 − i, so slot order runs from the top bit, the
            // reverse of LightForLightSrc. E.g. old 00, new 80, offset 1 enters slot 8.
            if (oldState.Equals(state))
                return;
            for (int i = 0; i < 8; i++)
            {
                var flag = LightMask[i];
                bool oldValue = (oldState & flag) == flag;
                bool needValue = (state & flag) == flag;

                int statusValue = offset * 8 + i;

                if (!oldValue && needValue)
                {
                    // Non-zero marks the light as held for ForTimeForLight, and 0.001 starts its
                    // hold clock just above 0.
                    LightReleaseTime[statusValue] = 0.001f;
                    SerialPortModel.Instance.EventSensorEnter(statusValue);
                }
                else if (oldValue && !needValue)
                {
                    LightReleaseTime[statusValue] = 0;
                    SerialPortModel.Instance.EventSensorLeave(statusValue);
                }
            }
        }

        void ForTimeForLight(float delay)
        {
            // Key repeat for held lights: each call adds Time.fixedDeltaTime, and
            // OnSingleKeyClick(i + 1) fires when the hold crosses 0.5 s, then once per further 0.1
            // s. E.g. 0.49 to 0.51 fires the first click, and 0.58 to 0.62 fires again because
            // (0.58 − 0.5)/0.1 truncates to 0 and (0.62 − 0.5)/0.1 to 1.
            int checkSensorCount = 8;   //检查体感灯8个
            bool hasLight = false;

            for (int i = 0; i < checkSensorCount; i++)
            {
                var forValue = LightReleaseTime[i];
                if (forValue != 0)
                {
                    if (!hasLight)
                    {
                        hasLight = true;
                    }
                    LightReleaseTime[i] += Time.fixedDeltaTime;

                    if (forValue < 0.5f && LightReleaseTime[i] >= 0.5f)
                    {
                        KeyHandler.OnSingleKeyClick?.Invoke(i + 1);
                    }
                    else if (forValue > 0.5f)
                    {
                        int countA = (int)((forValue - 0.5f) / 0.1f);
                        int countB = (int)((LightReleaseTime[i] - 0.5f) / 0.1f);

                        if (countA < countB)
                        {
                            KeyHandler.OnSingleKeyClick?.Invoke(i + 1);
                        }
                    }
                }
            }
            // With no light held, the timer in HitTestTimerId is stopped, the same id the
            // hit-light fade uses.
            if (!hasLight)
            {
                HitTestTimerStop();
            }
        }

        void HitTestTimerStart()
        {
            if (HitTestTimerId == 0)
            {
                // The tick interval is Time.fixedDeltaTime as read when the timer starts.
                HitTestTimerId = TimerUtils.getInstance().StartTimer(float.MaxValue, null, HitTestTimerUpdate, Time.fixedDeltaTime, 1);
            }
        }

        void HitTestTimerStop()
        {
            if (HitTestTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(HitTestTimerId);
                HitTestTimerId = 0;
            }
        }
        #endregion
    }
}
