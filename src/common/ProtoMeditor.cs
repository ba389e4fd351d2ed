using ProtoBuf;
using System;
using UnityEngine;

namespace common
{
    /// <summary>
    /// Static protobuf helpers plus a lookup that turns a message code into a typed message.
    /// </summary>
    public class ProtoMeditor
    {
        public static void eur(IProtoTransfer protoTransfer)
        {
            codeTransfer = protoTransfer;
        }

        public static byte[] eus<T>(T data)
        {
            // A null message gives null rather than an empty array.
            if(data == null)
            {
                return null;
            }
            var temp = new System.IO.MemoryStream();
            Serializer.eau(temp, data);
            return temp.ToArray();
        }

        public static T eut<T>(byte[] datas)
        {
            T temp = default(T);
            // Null or empty input returns default(T), which is null for classes.
            if( datas != null && datas.Length != 0)
            {
                var temp2 = new System.IO.MemoryStream(datas);
                temp = Serializer.eas<T>(temp2);
            }
            return temp;
        }

        public static object euu(int cd,byte[] data)
        {
            // eur must be called first; otherwise code-based decoding throws.
            if(codeTransfer == null)
            {
                throw new Exception(aa.a.cfu());
            }
            return codeTransfer.buv(cd, data);
        }

        private static IProtoTransfer codeTransfer;

    }
}
