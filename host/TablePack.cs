/*
 * Packs the game table into one encrypted binary file. Write parses the JSON into GameSetting rows
 * and builds two named records: those rows, and an empty DeviceSetting table. Table turns each row
 * into cells through Cell and Text. Write then joins the records with length prefixes and
 * DES-encrypts the whole buffer to PackPath. Counts and string lengths are written as ushort, so
 * each must stay under 65536.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Unity's build step for the game table: packs the shipped rows (src/StreamingAssets/games.json)
    /// in the layout LocalDataUtil reads, encrypted with the key it uses, where it looks for them.
    /// </summary>
    public static class TablePack
    {
        public static string SourceFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "games.json"); }
        }

        /// <summary>The path LocalDataUtil reads the pack from.</summary>
        public static string PackPath
        {
            get { return string.Format(AA_BK.AA.sr(), Application.streamingAssetsPath); }
        }

        public static void Write(string json)
        {
            var rows = JsonConvert.DeserializeObject<List<lo.GameSetting>>(json);
            var records = new Dictionary<string, byte[]>
            {
                { typeof(lo.GameSetting).FullName, Table(rows) },
                { typeof(lo.DeviceSetting).FullName, Table(new List<lo.DeviceSetting>()) },
            };
            var plain = new MemoryStream();
            var w = new BinaryWriter(plain);
            // Layout: the record count, then for each record a name length, its UTF-8 name, an int
            // byte length and the table bytes.
            w.Write((ushort)records.Count);
            foreach (var record in records)
            {
                var name = Encoding.UTF8.GetBytes(record.Key);
                w.Write((ushort)name.Length);
                w.Write(name);
                w.Write(record.Value.Length);
                w.Write(record.Value);
            }
            // Short keys are padded with '0' up to 16 characters, so a 10-character key gets six
            // zeros appended. Characters 8 to 15 become the DES key and characters 0 to 7 the IV,
            // both read as ASCII.
            var key = AA_BK.AA.ss().PadRight(16, '0');
            using (var des = DES.Create())
            {
                var data = plain.ToArray();
                var cipher = des.CreateEncryptor(Encoding.ASCII.GetBytes(key.Substring(8, 8)), Encoding.ASCII.GetBytes(key.Substring(0, 8)))
                    .TransformFinalBlock(data, 0, data.Length);
                // Creates the pack's folder first, so the write does not fail when the folder is
                // missing.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(PackPath)));
                File.WriteAllBytes(PackPath, cipher);
            }
        }

        static byte[] Table<T>(List<T> rows)
        {
            // The same field array orders both the header and each row's cells, which keeps the
            // two aligned.
            var fields = typeof(T).GetFields();
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // A zero ushort comes before the header.
            w.Write((ushort)0);
            var header = Encoding.UTF8.GetBytes(string.Join(",", Array.ConvertAll(fields, f => f.Name)));
            w.Write((ushort)header.Length);
            w.Write(header);
            w.Write((ushort)rows.Count);
            foreach (var row in rows)
                foreach (var f in fields)
                    Cell(w, f.FieldType, f.GetValue(row));
            return ms.ToArray();
        }

        static void Cell(BinaryWriter w, Type type, object value)
        {
            // An int takes four bytes and a bool one byte (1 or 0). A string is length-prefixed
            // UTF-8, with null written as empty. Any other type is written as its JSON text.
            if (type == typeof(int)) w.Write((int)value);
            else if (type == typeof(bool)) w.Write((bool)value ? (byte)1 : (byte)0);
            else if (type == typeof(string)) Text(w, (string)value ?? "");
            else Text(w, JsonConvert.SerializeObject(value));
        }

        static void Text(BinaryWriter w, string text)
        {
            // The length prefix counts UTF-8 bytes, not characters.
            var bytes = Encoding.UTF8.GetBytes(text);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }
    }
}
