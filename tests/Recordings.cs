using System;
using System.IO;

namespace LinkWave.Tests
{
    /// <summary>
    /// Writes small recordings for the tests into a new temporary folder.
    /// </summary>
    static class Recordings
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "linkwave-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A DADISP header (padded to 256 bytes) with two channels and its .DAT beside it:
        /// channel 1 holds first + j, channel 2 holds -j.
        /// </summary>
        public static string Dadisp(string dir, string name, string keys, int n, int first = 0)
        {
            string hed = Path.Combine(dir, name + ".hed");
            File.WriteAllText(hed, "DATASET " + name + "\nSERIES CH1,CH2\nDATE 12-13-2026\n" + keys +
                "\nNUM_SAMPS " + n + "\n" + new string('-', 256) + "\n");
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, name + ".DAT"))))
            {
                for (int j = 0; j < n; j++)
                {
                    w.Write((short)(first + j));
                    w.Write((short)-j);
                }
            }
            return hed;
        }

        /// <summary>
        /// Four recordings of 300 samples at 100 Hz: A0001 to A0003 follow each other from
        /// 10:00:00, A0005 starts at 10:05:00.
        /// </summary>
        public static string JoinFolder()
        {
            string dir = NewFolder();
            Dadisp(dir, "A0001", "TIME 10:00:00\nRATE 100\nVERT_UNITS V,V", 300, 0);
            Dadisp(dir, "A0002", "TIME 10:00:03\nRATE 100\nVERT_UNITS V,V", 300, 1000);
            Dadisp(dir, "A0003", "TIME 10:00:06\nRATE 100\nVERT_UNITS V,V", 300, 2000);
            Dadisp(dir, "A0005", "TIME 10:05:00\nRATE 100\nVERT_UNITS V,V", 300, 5000);
            return dir;
        }
    }
}
