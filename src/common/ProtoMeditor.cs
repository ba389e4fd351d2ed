/*
 * Wraps protobuf-net to convert objects to and from bytes. Serialize and ParseFrom work by generic
 * type, while Deserialize picks the type from an integer code through the registered
 * IProtoTransfer.
 */
using ProtoBuf;
using System;
using UnityEngine;

namespace common
{
    public class ProtoMeditor
    {
        public static void register(IProtoTransfer protoTransfer)
        {
            codeTransfer = protoTransfer;
        }

        public static byte[] Serialize<T>(T data)
        {
            if(data == null)
            {
                // A null value gives null, not an empty array.
                return null;
            }
            var temp = new System.IO.MemoryStream();
            Serializer.Serialize(temp, data);
            return temp.ToArray();
        }

        public static T ParseFrom<T>(byte[] datas)
        {
            T temp = default(T);
            // Null or empty input returns default(T), which is null for classes, without calling
            // the serializer.
            if( datas != null && datas.Length != 0)
            {
                var temp2 = new System.IO.MemoryStream(datas);
                temp = Serializer.Deserialize<T>(temp2);
            }
            return temp;
        }

        public static object Deserialize(int cd,byte[] data)
        {
            // register must be called first; otherwise code-based decoding throws.
            if(codeTransfer == null)
            {
                throw new Exception(aa.a.cfu());
            }
            return codeTransfer.BytesToObject(cd, data);
        }

        /// <summary>
        /// Set by register; a later register call replaces it for every Deserialize that follows.
        /// </summary>
        private static IProtoTransfer codeTransfer;

    }
}
