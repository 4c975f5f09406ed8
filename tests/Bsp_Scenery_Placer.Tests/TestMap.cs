using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bsp_Scenery_Placer.Tests
{
    /// <summary>
    /// Writes a small map: tags 1 and 2 of class bitm, tag 3 of class shad, with tag 1's meta
    /// (0x400, 0x30 bytes, mapMagic 0x10000) holding a dependency, a null dependency, a reflexive
    /// and a lone ID; string ID 0 uses set2 0 and string ID 4 uses set2 1.
    /// </summary>
    static class TestMap
    {
        public static string Write()
        {
            byte[] map = new byte[0x500 + 0x10011 + 24];
            Int(map, 0x10, 0x300, 0x100, 0x50);      // index offset and size, meta size
            Int(map, 0x16C, 0x480, 0x500);           // string ID index and table
            Int(map, 0x2C4, 0x460);                  // path table
            Text(map, 0x198, "test");
            Int(map, 0x300, 0x1000, 0, 0x1010);      // entries start 0x10 past index + 32
            Int(map, 0x318, 3);
            Tag(map, 0, "bitm", 0x10001, 0x400, 0x30);
            Tag(map, 1, "bitm", 0x10002, 0x430, 0x10);
            Tag(map, 2, "shad", 0x10003, 0x440, 0x10);
            Text(map, 0x400, "mtib");
            Int(map, 0x404, 0x10002);                // dependency on tag 2
            Text(map, 0x408, "dahs");
            Int(map, 0x40C, -1, 2, 0x10420, 0, 0x10003);  // null dependency; reflexive of 2 at 0x420; lone ID of tag 3
            Text(map, 0x460, "a\\one\0a\\two\0b\\three");
            Int(map, 0x484, 0x10010);                // set1 0x10, set2 1
            Text(map, 0x500, "weapon");
            Text(map, 0x500 + 0x10011, "shotgun");
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");
            File.WriteAllBytes(path, map);
            return path;
        }

        static void Tag(byte[] map, int index, string tagClass, int id, int metaOffset, int metaSize)
        {
            Text(map, 0x330 + index * 16, new string(tagClass.Reverse().ToArray()));
            Int(map, 0x334 + index * 16, id, metaOffset + 0x10000, metaSize);
        }

        static void Int(byte[] map, int at, params int[] values)
        {
            for (int i = 0; i < values.Length; i++)
                BitConverter.GetBytes(values[i]).CopyTo(map, at + i * 4);
        }

        static void Text(byte[] map, int at, string text)
        {
            Encoding.ASCII.GetBytes(text).CopyTo(map, at);
        }
    }
}
