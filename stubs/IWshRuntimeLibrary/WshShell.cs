// Stand-in for the Windows Script Host type library (IWshRuntimeLibrary): only the members that
// the Launcher calls. A shortcut's Description is read from the .lnk file itself.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>Opens the shortcut file at path.</summary>
        public object CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    public class WshShortcut
    {
        private const int HeaderSize = 0x4C;
        private const uint HasLinkTargetIdList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, IsUnicode = 0x80;

        private readonly string description = "";

        /// <summary>
        /// Reads the description (the NAME_STRING of the Shell Link format, present when the header's
        /// HasName flag is set); it stays empty when the file has none.
        /// </summary>
        public WshShortcut(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length < HeaderSize || reader.ReadUInt32() != HeaderSize)
                    return;
                reader.BaseStream.Seek(20, SeekOrigin.Begin);
                uint flags = reader.ReadUInt32();
                if ((flags & HasName) == 0)
                    return;
                reader.BaseStream.Seek(HeaderSize, SeekOrigin.Begin);
                if ((flags & HasLinkTargetIdList) != 0)
                    reader.BaseStream.Seek(reader.ReadUInt16(), SeekOrigin.Current);
                if ((flags & HasLinkInfo) != 0)
                    reader.BaseStream.Seek(reader.ReadUInt32() - 4, SeekOrigin.Current);
                int count = reader.ReadUInt16();
                description = (flags & IsUnicode) != 0
                    ? Encoding.Unicode.GetString(reader.ReadBytes(count * 2))
                    : Encoding.Default.GetString(reader.ReadBytes(count));
            }
        }

        public string Description
        {
            get { return description; }
        }
    }
}
