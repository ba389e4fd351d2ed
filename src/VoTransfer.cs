/*
 * Turns a received byte payload into a typed message object chosen by its numeric key, through
 * ProtoMeditor.ParseFrom. The hundreds part of the key picks the module handler, and the full key
 * picks the message type. Any key not matched at either step gives null.
 */
using proto;
using common;
using UnityEngine;

public class VoTransfer : IProtoTransfer
{
    // 模块号
    public object BytesToObject(int key, byte[] buff)
    {
        // Integer division takes the module from the key: 1003 / 100 = 10 is MODULE_USER, and 9001
        // / 100 = 90 is MODULE_CLIENT.
        int module = key / 100;

        switch (module)
        {
            case ModuleType.MODULE_USER:
                return UserModuleTransfer(key, buff);
            case ModuleType.MODULE_SERVER:
                return ServerModuleTransfer(key, buff);
            case ModuleType.MODULE_CLIENT:
                return ClientModuleTransfer(key, buff);
        }

        // Unknown modules, including keys below 100 or negative ones, give null.
        return null;
    }

    public object UserModuleTransfer(int key, byte[] buff)
    {
        // Only the listed keys are parsed; any other key in module 10 returns null instead of
        // reaching ParseFrom.
        switch (key)
        {
            case 1001:
                return ProtoMeditor.ParseFrom<m_1001_toc>(buff);
            case 1002:
                return ProtoMeditor.ParseFrom<m_1002_toc>(buff);
            case 1003:
                return ProtoMeditor.ParseFrom<m_1003_toc>(buff);
            case 1004:
                return ProtoMeditor.ParseFrom<m_1004_toc>(buff);
            case 1098:
                return ProtoMeditor.ParseFrom<m_1098_toc>(buff);
            case 1099:
                return ProtoMeditor.ParseFrom<m_1099_toc>(buff);
            default:
                return null;
        }
    }

    public object ServerModuleTransfer(int key, byte[] buff)
    {
        switch (key)
        {
            case 1101:
                return ProtoMeditor.ParseFrom<m_1101_toc>(buff);
            case 1102:
                return ProtoMeditor.ParseFrom<m_1102_toc>(buff);
            case 1103:
                return ProtoMeditor.ParseFrom<m_1103_toc>(buff);
            case 1104:
                return ProtoMeditor.ParseFrom<m_1104_toc>(buff);
            case 1105:
                return ProtoMeditor.ParseFrom<m_1105_toc>(buff);
            case 1106:
                return ProtoMeditor.ParseFrom<m_1106_toc>(buff);
            case 1107:
                return ProtoMeditor.ParseFrom<m_1107_toc>(buff);
            case 1108:
                return ProtoMeditor.ParseFrom<m_1108_toc>(buff);
            case 1109:
                return ProtoMeditor.ParseFrom<m_1109_toc>(buff);
            case 1197:
                return ProtoMeditor.ParseFrom<m_1197_toc>(buff);
            default:
                return null;
        }
    }

    public object ClientModuleTransfer(int key, byte[] buff)
    {
        // Module 90 has a single message, 9001.
        switch (key)
        {
            case 9001:
                return ProtoMeditor.ParseFrom<m_9001_toc>(buff);
            default:
                return null;
        }
    }

}
