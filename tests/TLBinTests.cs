/*
 * Checks how TLBin reads DADISP, TMR-211 and Datol100 recordings, builds blank and cut recordings,
 * writes them, finds extremes and zero points, merges them and joins a folder's consecutive
 * recordings. Written files are checked byte by byte: a 512-byte header, 96 bytes per channel,
 * then interleaved samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace LinkWave.Tests
{
    public class TLBinTests
    {
        [Fact]
        public void OpensDadispRecordingWithWholeClock()
        {
            string dir = Recordings.NewFolder();
            // RATE 10 gives Dt 0.1, and Cal matches Range over Rperc: 10/0.001 = 10000 and
            // 2.5/0.0005 = 5000. Channel 1 counts up from first = 7.
            string hed = Recordings.Dadisp(dir, "R", "TIME 10:00:00\nRATE 10\nVERT_UNITS V,mm\nRANGE 10,2.5\nSLOPE 0.001,0.0005\nNAME LOGGER", 4, 7);

            var t = new TLBin(hed);

            Assert.Equal("A-DADISP", new string(t.Head));
            Assert.Equal(formatType.DADISP, t.FormatType);
            Assert.Equal(2, t.Nch);
            Assert.Equal(4, t.NData);
            Assert.Equal(0.1f, t.Dt);
            Assert.Equal(10, t.iSamplingClock);
            Assert.Equal("2026/12/13 10:00:00", new string(t.Etime));
            Assert.Equal("CH2", new string(t.Ch[1].Name));
            Assert.Equal("mm", new string(t.Ch[1].Unit));
            Assert.Equal(2.5f, t.Ch[1].Range);
            Assert.Equal(0.0005f, t.Ch[1].Rperc);
            Assert.Equal(10000, t.Ch[0].Cal);
            Assert.Equal(5000, t.Ch[1].Cal);
            Assert.Equal("2", new string(t.Ch[1].Title));
            Assert.Equal(new[] { 7, 8, 9, 10 }, t.Ch[0].Data);
            Assert.Equal(new[] { 0, -1, -2, -3 }, t.Ch[1].Data);
        }

        [Fact]
        public void FileShorterThan256BytesOrNotAHeaderHasNoData()
        {
            string dir = Recordings.NewFolder();
            string hed = Path.Combine(dir, "S.hed");
            File.WriteAllText(hed, "DATASET S\nNUM_SAMPS 4\n");
            var t = new TLBin(Recordings.Dadisp(dir, "R", "TIME 10:00:00\nRATE 1000", 4));
            Assert.Equal(1000, t.iSamplingClock);

            // A header under 256 bytes yields no data but keeps the clock of the recording read
            // before it.
            t.Read(hed);

            Assert.Equal(0, t.NData);
            Assert.Equal(1000, t.iSamplingClock);

            string txt = Path.Combine(dir, "notes.txt");
            File.WriteAllText(txt, new string('x', 300));
            // R.hed is read again first, so the zero count below comes from the text file and not
            // from the short header.
            t.Read(Path.Combine(dir, "R.hed"));
            t.Read(txt);
            Assert.Equal(0, t.NData);
        }

        [Fact]
        public void OpensTmr211HeaderWithRoundedCalAndClock()
        {
            string dir = Recordings.NewFolder();
            // INTERVAL 0.001 gives a clock of 1000, and with ATTENATE as the range, 5/0.0003 =
            // 16666.7 rounds to 16667 and 10/0.001 gives 10000.
            string hed = Recordings.Dadisp(dir, "T", "TIME 09:30:00\nINTERVAL 0.001\nATTENATE 5,10\nSLOPE 0.0003,0.001\nNAME TMR-211", 2);

            var t = new TLBin(hed);

            Assert.Equal("A-TMR211", new string(t.Head));
            Assert.Equal(1000, t.iSamplingClock);
            Assert.Equal("2026/12/13 09:30:00", new string(t.Etime));
            Assert.Equal(16667, t.Ch[0].Cal);
            Assert.Equal(10000, t.Ch[1].Cal);
            Assert.Equal(new[] { 0, -1 }, t.Ch[1].Data);
        }

        /// <summary>
        /// Writes the header D.KFRn and the channel files D.01.KFLnc and D.02.KFLnc, each holding
        /// D1 plus the hex text padded with '0' to 128 characters.
        /// </summary>
        static string Datol100(string dir, string ch1, string ch2)
        {
            string header = Path.Combine(dir, "D.KFRn");
            // Sampling code 3 (10 Hz), post-trigger 0, one second: 10 samples a channel.
            File.WriteAllText(header, "D300000261213102030,0,0,3,0,1\rD3100\r");
            File.WriteAllText(Path.Combine(dir, "D.01.KFLnc"), "D1" + ch1 + new string('0', 128 - ch1.Length) + "\r");
            File.WriteAllText(Path.Combine(dir, "D.02.KFLnc"), "D1" + ch2 + new string('0', 128 - ch2.Length) + "\r");
            return header;
        }

        [Fact]
        public void ReadsDatol100Recording()
        {
            string dir = Recordings.NewFolder();
            var t = new TLBin(0, 0);

            // Four hex digits make one signed 16-bit sample: 0001 is 1, FFFF is -1, the padding
            // gives 0 and 7FFF is 32767.
            Assert.True(t.ReadDatol100(Datol100(dir, "0001FFFF", "7FFF")));

            Assert.Equal("B-Datol100", new string(t.Head));
            Assert.Equal("2026/12/13 10:20:30", new string(t.Etime));
            Assert.Equal(10, t.iSamplingClock);
            Assert.Equal(50, t.Npost);
            Assert.Equal(2, t.Nch);
            Assert.Equal(10, t.NData);
            Assert.Equal("2", new string(t.Ch[1].Name));
            Assert.Equal(new[] { 1, -1, 0 }, t.Ch[0].Data.Take(3));
            Assert.Equal(32767, t.Ch[1].Data[0]);
        }

        [Fact]
        public void Datol100ValueThatDoesNotParseDropsTheChannelFile()
        {
            string dir = Recordings.NewFolder();
            var t = new TLBin(0, 0);

            // 00ZZ is not hex, so reading fails, no samples remain and only the channel file that
            // failed is deleted.
            Assert.False(t.ReadDatol100(Datol100(dir, "0001", "00ZZ")));

            Assert.Equal(0, t.NData);
            Assert.True(File.Exists(Path.Combine(dir, "D.01.KFLnc")));
            Assert.False(File.Exists(Path.Combine(dir, "D.02.KFLnc")));
        }

        [Fact]
        public void MakesBlankRecording()
        {
            // Two channels of five zero samples, with a 100 Hz clock, Dt 0.01 and two-digit
            // channel names.
            var t = new TLBin(2, 5);

            Assert.Equal("B-TLBIN", new string(t.Head));
            Assert.Equal(100, t.iSamplingClock);
            Assert.Equal(0.01f, t.Dt);
            Assert.Equal("02", new string(t.Ch[1].Name));
            Assert.Equal(new int[5], t.Ch[1].Data);
        }

        [Fact]
        public void CutsSegmentAndMovesStartTime()
        {
            var src = new TLBin(1, 1000);
            src.Etime = "2026/12/13 10:00:00".ToCharArray();
            src.Ch[0].Data = Enumerable.Range(0, 1000).ToArray();

            // Cuts 100 samples starting at sample 500; at the 100 Hz default clock, 500 samples
            // are 5 seconds, so the start moves from 10:00:00 to 10:00:05.
            var cut = new TLBin(src, 500, 100, 0);

            Assert.Equal(100, cut.NData);
            Assert.Equal(new[] { 500, 501 }, cut.Ch[0].Data.Take(2));
            Assert.Equal(599, cut.Ch[0].Data[99]);
            Assert.Equal("2026/12/13 10:00:05", new string(cut.Etime));
            Assert.Equal("01", new string(cut.Ch[0].Name));
        }

        [Fact]
        public void WritesInt32SamplesForBAndInt16ForA()
        {
            string file = Path.Combine(Recordings.NewFolder(), "w.bin");
            var t = new TLBin(2, 3);
            t.Ch[1].Data = new[] { 4, 5, 70000 };

            t.Write(file);
            byte[] b = File.ReadAllBytes(file);
            // A B head stores Int32 samples, with NData as an Int32 at byte 112 and Nch as an
            // Int16 at byte 118.
            Assert.Equal(512 + 2 * 96 + 3 * 2 * 4, b.Length);
            Assert.Equal("B-TLBIN", Encoding.ASCII.GetString(b, 0, 7));
            Assert.Equal(3, BitConverter.ToInt32(b, 112));
            Assert.Equal(2, BitConverter.ToInt16(b, 118));
            Assert.Equal("02", Encoding.ASCII.GetString(b, 512 + 96, 2));
            // Samples start at 704 = 512 + 2*96 and are interleaved, so sample i of channel c sits
            // at (i*2 + c)*4.
            Assert.Equal(5, BitConverter.ToInt32(b, 704 + (1 * 2 + 1) * 4));
            Assert.Equal(70000, BitConverter.ToInt32(b, 704 + (2 * 2 + 1) * 4));

            t.Head = "A-TLBIN".ToCharArray();
            t.Write(file);
            b = File.ReadAllBytes(file);
            Assert.Equal(512 + 2 * 96 + 3 * 2 * 2, b.Length);
            Assert.Equal(5, BitConverter.ToInt16(b, 704 + (1 * 2 + 1) * 2));
        }

        [Fact]
        public void SetsMaxMinAndAmax()
        {
            var t = new TLBin(1, 4);
            t.Ch[0].Data = new[] { 5, 50, -80, 10 };

            t.SetMaxMin();
            // Amax keeps the sign of the value farthest from zero, so -80 beats 50.
            Assert.Equal(new[] { 50, -80, -80 }, new[] { t.Ch[0].Max, t.Ch[0].Min, t.Ch[0].Amax });

            // Over samples 0 and 1 only, which hold 5 and 50, the minimum becomes 5 and Amax
            // becomes 50.
            t.SetMaxMin(0, 2);
            Assert.Equal(new[] { 50, 5, 50 }, new[] { t.Ch[0].Max, t.Ch[0].Min, t.Ch[0].Amax });
        }

        [Fact]
        public void SetAverageSetsZeroOfMarkedChannelsOnly()
        {
            var t = new TLBin(3, 200);
            for (int i = 0; i < 3; i++)
            {
                t.Ch[i].Data = Enumerable.Range(0, 200).Select(j => 3 * j).ToArray();
                t.Ch[i].Zero = 7;
            }
            t.Ch[0].AutoZeroSft = true;
            t.Ch[1].Tokusei = 0x80;
            t.Ch[2].Tokusei = 0x7F;

            // Samples 100 to 199 of 3j average 448.5 and give Zero 448 on the channels marked by
            // AutoZeroSft or Tokusei 0x80, while Tokusei 0x7F keeps its Zero of 7.
            t.SetAverage(100, 200);

            Assert.Equal(new[] { 448, 448, 7 }, t.Ch.Select(c => c.Zero));
        }

        static short Sample(byte[] j, int index, int ch)
        {
            // Reads an Int16 sample of a two-channel A file, past the 512-byte header and two
            // 96-byte channel blocks.
            return BitConverter.ToInt16(j, 512 + 2 * 96 + (index * 2 + ch) * 2);
        }

        [Fact]
        public void JoinsFolderAndWritesListing()
        {
            string dir = Recordings.JoinFolder();
            string listing = Path.Combine(Recordings.NewFolder(), "list.txt");

            // A0001 to A0003 last 3 seconds each and start 3 seconds apart, so they join, while
            // A0005 is returned as it stands.
            List<string> files = new TLBin(0, 0).LinkWave(dir, listing);

            Assert.Equal(new[] { Path.Combine(dir, "A0001.hed.j"), Path.Combine(dir, "A0005.hed") }, files);
            byte[] j = File.ReadAllBytes(files[0]);
            Assert.Equal("A-DADISP", Encoding.ASCII.GetString(j, 0, 8));
            Assert.Equal("2026/12/13 10:00:00", Encoding.ASCII.GetString(j, 48, 19));
            // The joined header keeps A0001's start and counts 900 samples: sample 300 is A0002's
            // first value 1000, and sample 899 is A0003's last, 2000 + 299.
            Assert.Equal(900, BitConverter.ToInt32(j, 112));
            Assert.Equal(512 + 2 * 96 + 900 * 2 * 2, j.Length);
            Assert.Equal(new short[] { 299, 1000, 2000, 2299 }, new[] { Sample(j, 299, 0), Sample(j, 300, 0), Sample(j, 600, 0), Sample(j, 899, 0) });
            Assert.Equal(-299, Sample(j, 899, 1));
            // The listing has one line per header, four in all, giving head, file name and start,
            // with no line for the .DAT files.
            string[] lines = File.ReadAllLines(listing).Where(l => l != "").ToArray();
            Assert.Equal(4, lines.Length);
            Assert.Contains("A-DADISP, A0002.hed, 2026/12/13 10:00:03", lines);
            Assert.DoesNotContain(lines, l => l.Contains(".DAT"));
        }

        [Fact]
        public void JoinsListOnFreshObject()
        {
            string dir = Recordings.JoinFolder();
            // A0005, which starts no run, has one channel fewer than the run before it.
            Recordings.Dadisp(dir, "A0005", "SERIES CH1\nTIME 10:05:00\nRATE 100\nVERT_UNITS V", 300, 5000);
            var list = Directory.GetFiles(dir, "*.hed").ToList();

            // The list overload on a fresh object joins the same run, and the channel count of
            // A0005 does not affect it.
            List<string> files = new TLBin(0, 0).LinkWave(list);

            Assert.Equal(new[] { Path.Combine(dir, "A0001.hed.j"), Path.Combine(dir, "A0005.hed") }, files);
            Assert.Equal(900, BitConverter.ToInt32(File.ReadAllBytes(files[0]), 112));
        }

        [Fact]
        public void MergesSamplesAndChannels()
        {
            var a = new TLBin(1, 2);
            a.Ch[0].Data = new[] { 1, 2 };
            var b = new TLBin(1, 3);
            b.Ch[0].Data = new[] { 3, 4, 5 };
            b.Ch[0].Name = "B".ToCharArray();

            // Merge appends b's samples after a's, 2 + 3 = 5.
            var m = TLBin.Merge(a, b);
            Assert.Equal(5, m.NData);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, m.Ch[0].Data);

            // Merge2 sets channels side by side: unequal counts, 2 and 3, give null, while b and c
            // join with b's name kept.
            Assert.Null(TLBin.Merge2(a, b));
            var c = new TLBin(1, 3);
            c.Ch[0].Data = new[] { 6, 7, 8 };
            var m2 = TLBin.Merge2(b, c);
            Assert.Equal(2, m2.Nch);
            Assert.Equal("B", new string(m2.Ch[0].Name));
            Assert.Equal(new[] { 6, 7, 8 }, m2.Ch[1].Data);
        }

        [Fact]
        public void ReadsShiftJisText()
        {
            byte[] sjis = Encoding.GetEncoding("shift_jis").GetBytes("日本AB");
            using (var r = new BinaryReader(new MemoryStream(sjis)))
            {
                // 日本 takes four Shift_JIS bytes, so reading five bytes stops after A.
                Assert.Equal("日本A", new string(new TLBin(0, 0).ReadChar(r, 5)));
            }
        }
    }
}
