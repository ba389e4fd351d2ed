using ProtoBuf;
using System;

namespace common
{
    /// <summary>
    /// protobuf 数据类
    /// </summary>
    public interface IProtoTransfer
    {
        /// <summary>
        /// 把字节数组转换成可读性数据类
        /// </summary>
        /// <param name="type"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        System.Object BytesToObject(int type, byte[] bytes);
    }
}
