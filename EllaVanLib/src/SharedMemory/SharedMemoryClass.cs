// Part of the product's EllaVanLib assembly, missing from the tree: the named shared memory through
// which the console and a change reporter's engine pass commands and progress. Only the members the
// providers call. Here a channel is a small file named after the channel in the temporary folder, so
// two processes on the machine still see the same text.
using System;
using System.IO;
using System.Windows.Forms;

namespace EllaVanLib.SharedMemory
{
    public class SharedMemoryClass
    {
        private readonly string path;

        public SharedMemoryClass(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            path = Path.Combine(Path.GetTempPath(), "EllaVanSM_" + name);
        }

        public void WriteToSM(string text)
        {
            File.WriteAllText(path, text ?? string.Empty);
        }

        /// <summary>Writes a flag, as its text (089: the engine is to read the logs' state again).</summary>
        public void WriteToSM(bool value)
        {
            WriteToSM(value.ToString());
        }

        /// <summary>The last text written to the channel; empty when nothing was written.</summary>
        public string ReadFromSM()
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>The progress bar style named in a progress record; Blocks when it names none.</summary>
        public static ProgressBarStyle GetPbStyle(string pbStyle)
        {
            ProgressBarStyle style;
            if (!string.IsNullOrEmpty(pbStyle) && Enum.TryParse(pbStyle.Trim(), true, out style))
                return style;
            return ProgressBarStyle.Blocks;
        }
    }
}
