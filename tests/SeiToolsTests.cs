/*
 * Checks SeiTools helpers one fact at a time: line counting, CSV reading, number, text, date and
 * byte conversions, running /bin/sh, folder creation, debug output and page settings. Each fact
 * makes its own input, mostly in a fresh folder from Recordings.NewFolder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace LinkWave.Tests
{
    public class SeiToolsTests
    {
        static readonly Encoding Sjis = Encoding.GetEncoding("Shift_JIS");

        [Fact]
        public void CountsNonEmptyLines()
        {
            string file = Path.Combine(Recordings.NewFolder(), "dir.txt");
            // Before the file exists the count is -1, and the blank middle line of the written
            // text is not counted.
            Assert.Equal(-1, SeiTools.CountDirFile(file));
            File.WriteAllText(file, "a\n\nb\n");
            Assert.Equal(2, SeiTools.CountDirFile(file));
        }

        [Fact]
        public void ReadsShiftJisCsvKeepingRowsWithHeaderFieldCount()
        {
            string file = Path.Combine(Recordings.NewFolder(), "t.csv");
            // The space after the header comma must not reach the column name "値", and the
            // one-field row "不正" is dropped, which leaves 温度 as row 1.
            File.WriteAllBytes(file, Sjis.GetBytes("名前, 値\r\n電圧,1.5\r\n不正\r\n温度,20\r\n"));

            var dt = SeiTools.ReadDataTableFromCSV(file);

            Assert.Equal(new[] { "名前", "値" }, dt.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("温度", dt.Rows[1]["名前"]);
        }

        [Fact]
        public void SetWaveRangeGivesFullScaleStep()
        {
            // 7 rises to 8 and 2500000 rises to 10000000, while 0.001 comes back unchanged.
            Assert.Equal(8, SeiTools.SetWaveRange(7));
            Assert.Equal(0.001, SeiTools.SetWaveRange(0.001), 6);
            Assert.Equal(10000000, SeiTools.SetWaveRange(2500000));
        }

        [Fact]
        public void DebugOutputGoesIntoDebugTxt()
        {
            new SeiTools().DebugListenersAdd();
            // Closing the listener flushes Debug.txt before it is read, and removing it keeps
            // later trace output out of the file.
            var listener = Debug.Listeners.OfType<TextWriterTraceListener>().Last();
            Trace.WriteLine("linkwave debug line");
            listener.Close();
            Debug.Listeners.Remove(listener);

            Assert.Contains("linkwave debug line", File.ReadAllText("Debug.txt"));
        }

        [Fact]
        public void PageSetupRoundTripsThroughRegistry()
        {
            var tools = new SeiTools();
            // GetPageSetup returns the first four values in the order they were set, and the fifth
            // value is not read back.
            tools.SetPageSetup("0.5", "0.6", "0.7", "0.8", "yes");

            tools.GetPageSetup(out string bottom, out string left, out string right, out string top);

            Assert.Equal(new[] { "0.5", "0.6", "0.7", "0.8" }, new[] { bottom, left, right, top });
        }

        [Fact]
        public void SetPdfPrinterIsFalseWithoutAdobePdf()
        {
            Assert.False(SeiTools.SetPDFPrinter());
        }

        [Fact]
        public void ConvertsText()
        {
            // CRLF2CR turns CRLF and lone LF into CR, so the empty line in "\r\n\n" vanishes;
            // CR2CRLF leaves CRLF alone and widens a lone CR or LF.
            Assert.Equal("a b", SeiTools.spssp("a    b"));
            Assert.Equal("a\rb\rc", SeiTools.CRLF2CR("a\r\nb\r\n\nc"));
            Assert.Equal("a\rb", SeiTools.CRLF2CR("a\nb"));
            Assert.Equal("a\r\nb\r\nc", SeiTools.CR2CRLF("a\rb\r\nc"));
            Assert.Equal("a\r\nb", SeiTools.CR2CRLF("a\nb"));
            Assert.Equal("a:b", SeiTools.TAB2C("a\tb"));
            Assert.Equal("a/b", SeiTools.Yen2Sura(@"a\b"));
            Assert.Equal(@"a\b", SeiTools.Sura2Yen("a/b"));
        }

        [Fact]
        public void ConvertsDatesToAndFromFileNames()
        {
            var t = new DateTime(1999, 1, 2, 3, 4, 5);
            // The 2031 date checks only that FileName2Date undoes Date2FileName.
            Assert.Equal("04443105", SeiTools.Date2FileName(t));
            Assert.Equal(t, SeiTools.FileName2Date("04443105"));
            t = new DateTime(2031, 5, 6, 7, 8, 9);
            Assert.Equal(t, SeiTools.FileName2Date(SeiTools.Date2FileName(t)));
        }

        [Fact]
        public void RunsProgramsWaitingOrNot()
        {
            string dir = Recordings.NewFolder();
            string[] r = SeiTools.RunModule("/bin/sh", "-c \"echo out; echo err >&2\"");
            Assert.Equal(new[] { "out\n", "err\n" }, r);
            // 200000 bytes go to standard error first, and the task with a 10-second limit makes
            // the fact fail instead of hanging if the streams block.
            var run = Task.Run(() => SeiTools.RunModule("/bin/sh", "-c \"head -c 200000 /dev/zero >&2; echo out\""));
            Assert.True(run.Wait(10000));
            Assert.Equal(200000, run.Result[1].Length);

            // Shell returns after the command ends, so the file exists at once, while ShellEx
            // returns while the command still sleeps.
            SeiTools.Shell("/bin/sh", "-c \"sleep 1; touch " + dir + "/shell\"");
            Assert.True(File.Exists(Path.Combine(dir, "shell")));

            SeiTools.ShellEx("/bin/sh", "-c \"sleep 1; touch " + dir + "/shellex\"");
            Assert.False(File.Exists(Path.Combine(dir, "shellex")));
            new SeiTools().wait(4);
            Assert.True(File.Exists(Path.Combine(dir, "shellex")));
        }

        [Fact]
        public void ConvertsNumbers()
        {
            // An F nibble is not taken as a BCD digit, so 0x12,0x3F gives 123, and short2bcd
            // stores the low digit pair first.
            Assert.Equal(-1, SeiTools.Hex4ToInt16("FFFF"));
            Assert.Equal(1234, SeiTools.bcd2short(0x00, 0x01, 0x23, 0x4F));
            Assert.Equal(42, SeiTools.bcd2short(0x42));
            Assert.Equal(123, SeiTools.bcd2short(new byte[] { 0x12, 0x3F }));
            Assert.Equal(new byte[] { 0x34, 0x12 }, SeiTools.short2bcd(1234));
            Assert.True(SeiTools.IsNumeric("-1.5e3"));
            Assert.False(SeiTools.IsNumeric("1a"));
            Assert.True(SeiTools.IsNumeric((object)12));
        }

        [Fact]
        public void ConvertsBytesAndText()
        {
            // The last argument is the character width, 1 for ASCII and 2 for UTF-16
            // little-endian, and the start counts bytes.
            Assert.Equal("ABC", new SeiTools().ConvertBytesToStr(new byte[] { 0x41, 0x42, 0x43 }, 0, 1));
            Assert.Equal("BC", new SeiTools().ConvertBytesToStr(new byte[] { 0x41, 0x42, 0x43 }, 1, 1));
            Assert.Equal("日本", new SeiTools().ConvertBytesToStr(Encoding.Unicode.GetBytes("日本"), 0, 2));
            Assert.Equal("本", new SeiTools().ConvertBytesToStr(Encoding.Unicode.GetBytes("日本"), 2, 2));
            Assert.Equal("日本", SeiTools.ToShiftJis("日本"));
            byte[] nihon = Sjis.GetBytes("日本");
            // 日本 is four Shift_JIS bytes, so a length of 6 pads two zero bytes and a length of 3
            // cuts into the second character.
            Assert.Equal(nihon.Concat(new byte[2]), SeiTools.ToShiftJisByte("日本", 6));
            Assert.Equal(nihon.Take(3), SeiTools.ToShiftJisByte("日本", 3));
            Assert.Equal("ab  ", new string(SeiTools.ctrim("ab".ToCharArray(), 4)));
            Assert.Equal("abc", new string(SeiTools.ctrim("abcdef".ToCharArray(), 3)));
            Assert.Equal("\0\0", new string(SeiTools.ctrim(null, 2)));
        }

        [Fact]
        public void MkPathCreatesFoldersButNotTheFile()
        {
            string dir = Recordings.NewFolder();

            // The last part of the path is taken as a file name and is not created.
            Assert.True(SeiTools.MkPath(dir + "/a/b/file.txt"));

            Assert.True(Directory.Exists(dir + "/a/b"));
            Assert.False(File.Exists(dir + "/a/b/file.txt"));
        }
    }
}
