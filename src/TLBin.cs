/*
 * Holds one multi-channel recording in memory as header fields plus one OJKS_CH entry per channel,
 * and moves it between files and other recordings. Read passes .hed headers to ReadDADISP, which
 * hands TMR-series headers to ReadTMR211Head and then loads samples from the matching .DAT file.
 * ReadDatol100 builds channels from a text header and hex-encoded per-channel .KFLnc files. Write
 * stores the result as a binary header followed by interleaved samples whose width follows the
 * first character of Head. The slicing constructor, Merge and Merge2 build new recordings from
 * existing ones, while both LinkWave overloads read many files one after another into this same
 * instance, so each read overwrites the previous file's header and channels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace LinkWave
{
    public class TLBin
    {
        /// <summary>
        /// Set to DADISP by ReadDADISP, to Datol100 by ReadDatol100 and to BTLBIN by the size
        /// constructor; CopyHeder2 carries it across to other instances.
        /// </summary>
        public formatType FormatType;

        public char[] Head;       //B-TLBINファイルの最初の6文
        public char[] Name;		//proNAMEなんの測定か								
        public char[] Etime;		//測定時刻（年/月/日 時:分:秒）
        public char[] Stime;		//内部時間				
        public byte[] Memo;         //！測定者コメント(384)
        public int NData;		//データ数  	           
        public short Dum1;
        public short Nch;		//測定チャンネル数  		
        public short Dum2;
        public Int16 Npost;     //ポストトリガ因数 0
        public float Dt;		//ｻﾝﾌﾟﾘﾝｸﾞ間隔[s]  		
        public OJKS_CH[] Ch;    //各測定チャンネルのヘッダー  

        /// <summary>
        /// Accumulator that LinkWave uses while joining a run: it starts with the first file's
        /// channel info and empty sample arrays, and each file's samples are appended to it in
        /// turn.
        /// </summary>
        public OJKS_CH[] Ch0;


        /// <summary>
        /// なるべくコピーをパフォーマンスを上げる
        /// </summary>
        /// <param name="i"></param>
        /// <param name="work"></param>
        public void CopyCh(int i, ref OJKS_CH work)
        {
            // Copies every channel field from Ch[i] into the caller's element through ref, cloning
            // the Name, Unit, Title and Data arrays so that later edits to either side stay
            // separate. Unlike CopyChInfo, a null array in any of those four throws here.
            work.AutoZeroSft = Ch[i].AutoZeroSft;
            work.Name = (char[])Ch[i].Name.Clone();
            work.Unit = (char[])Ch[i].Unit.Clone();
            work.Range = Ch[i].Range;
            work.Cal = Ch[i].Cal;
            work.Rperc = Ch[i].Rperc;
            work.Tokusei = Ch[i].Tokusei;
            work.Zero = Ch[i].Zero;
            work.Max = Ch[i].Max;
            work.Min = Ch[i].Min;
            work.Gain = Ch[i].Gain;
            work.Amax = Ch[i].Amax;
            work.Title = (char[])Ch[i].Title.Clone();
            work.Data = (Int32[])Ch[i].Data.Clone();
        }

        /// <summary>
        /// データ以外の情報だけ。
        /// </summary>
        /// <param name="i"></param>
        /// <param name="work"></param>
        public void CopyChInfo(int i, ref OJKS_CH work)
        {
            // Same as CopyCh without the samples: work.Data is left as it was, and a null Name,
            // Unit or Title in the source keeps whatever work already held. Merge, Merge2 and the
            // slicing constructor call this and then set Data themselves.
            work.AutoZeroSft = Ch[i].AutoZeroSft;
            if (Ch[i].Name != null)
            {
                work.Name = (char[])Ch[i].Name.Clone();
            }
            if (Ch[i].Unit != null)
            {
                work.Unit = (char[])Ch[i].Unit.Clone();
            }
            work.Range = Ch[i].Range;
            work.Cal = Ch[i].Cal;
            work.Rperc = Ch[i].Rperc;
            work.Tokusei = Ch[i].Tokusei;
            work.Zero = Ch[i].Zero;
            work.Max = Ch[i].Max;
            work.Min = Ch[i].Min;
            work.Gain = Ch[i].Gain;
            work.Amax = Ch[i].Amax;
            if (Ch[i].Title != null)
            {
                work.Title = (char[])Ch[i].Title.Clone();
            }
        }

        /// <summary>
        /// Copies the header-level fields from work into this instance and clones each char or byte
        /// array; a null array on work leaves this instance's own array in place. Nch, NData, Dum1,
        /// Dum2 and the channels are not touched, so callers set those separately.
        /// </summary>
        public void CopyHeder2(TLBin work)
        {
            FormatType = work.FormatType;
            if (work.Head != null)
            {
                Head = (char[])work.Head.Clone();
            }
            if (work.Name != null)
            {
                Name = (char[])work.Name.Clone();
            }
            if (work.Etime != null)
            {
                Etime = (char[])work.Etime.Clone();
            }
            if (work.Stime != null)
            {
                Stime = (char[])work.Stime.Clone();
            }
            if (work.Memo != null)
            {
                Memo = (byte[])work.Memo.Clone();
            }
            iSamplingClock = work.iSamplingClock;
            Npost = work.Npost;
            Dt = work.Dt;
        }

        /// <summary>
        /// Path passed to the last Read call, set even when the file turns out too short to parse.
        /// </summary>
        public string ReadFileName = "";
        
        /// <summary>
        /// Sampling rate in Hz, with Dt as its reciprocal in seconds. Read derives it from Dt when
        /// it is still 0, and LinkWave treats a clock of 0 as unusable data.
        /// </summary>
        public int iSamplingClock = 0;

        public string cpath = "";     
        
        /// <summary>
        /// Builds an empty B-TLBIN recording of nch channels by nData samples at 100 Hz, with every
        /// sample at 0. Merge and Merge2 start from this and then overwrite the header and channel
        /// info.
        /// </summary>
        public TLBin(int nch, int nData)
        {
            Nch = (short)nch;
            NData = nData;
            Ch = new OJKS_CH[nch];
            FormatType = formatType.BTLBIN;
            Head = "B-TLBIN".ToCharArray();
            Name = "-".ToCharArray();
            Etime = "-".ToCharArray();
            Stime = "-".ToCharArray();
            iSamplingClock = 100;       //サンプリングクロック
            Npost = 0;
            Dt = 0.01f;          //ｻﾝﾌﾟﾘﾝｸﾞ間隔[s]
            Memo = new byte[384];
            for (int i = 0; i < Nch; i++)
            {
                // D2 pads the number to two digits, so channel 1 becomes "01" and channel 12 stays
                // "12".
                Ch[i].Name = (i + 1).ToString("D2").ToCharArray();
                Ch[i].Title = (i + 1).ToString("D2").ToCharArray();
                Ch[i].Unit = "-".ToCharArray();
                Ch[i].Range = 1;            //ﾚﾝｼﾞ
                Ch[i].Cal = 1;            //ｽｹｰﾙ
                Ch[i].Rperc = 1;            //ﾃﾞｰﾀ１ｶｳﾝﾄ当りの値
                Ch[i].Tokusei = 0;          //ﾁｬﾝﾈﾙ特性
                Ch[i].Zero = 0;            //ゼロ点位置(マウント状態)
                Ch[i].Max = 0;
                Ch[i].Min = 0;
                Ch[i].Gain = 1;
                Ch[i].Data = new Int32[NData];
            }
        }

        /// <summary>
        /// Takes a window of totalLen samples starting at index start from every channel of tlbin0,
        /// together with its header and channel info. start + totalLen must stay within tlbin0's
        /// sample arrays, or the copy loop throws.
        /// </summary>
        public TLBin(TLBin tlbin0, int start, int totalLen, int mode)
        {
            Nch = tlbin0.Nch;
            NData = totalLen;
            Ch = new OJKS_CH[Nch];
            CopyHeder2(tlbin0);
            // Moves the start time forward by the skipped samples; start = 500 at Dt = 0.01 gives
            // a time 5 s later. tlbin0.Etime must hold text that DateTime.Parse accepts.
            Etime = (DateTime.Parse(new string(tlbin0.Etime)).AddSeconds(start * tlbin0.Dt)).ToString("yyyy/MM/dd HH:mm:ss").ToCharArray();

            for (int i = 0; i < Nch; i++)
            {
                tlbin0.CopyChInfo(i, ref Ch[i]);
            }

            for (int i = 0; i < Nch; i++)
            {
                Ch[i].Data = new Int32[NData];
                for (int k = 0; k < totalLen; k++)
                {
                    Ch[i].Data[k] = tlbin0.Ch[i].Data[start + k];
                }
            }


        }

        /// <summary>
        /// ファイルを指定して作る。
        /// </summary>
        /// <param name="fileName"></param>
        public TLBin(string fileName)
        {
            // Loads the file through Read, which binds the channel array it produces to Ch, and
            // then replaces whatever clock Read left with one derived from Dt.
            Read(fileName);
            // Rounds 1/Dt to the nearest whole sampling clock in Hz; for example, Dt = 0.01 gives
            // 100, also where the float Dt makes 1/Dt fall just under it.
            double x = 1.0 / Dt + 0.0000000000000001;
            iSamplingClock = (int)Math.Round(x);
        }

        /// <summary>
        /// Reads a recording whose Shift_JIS text header has a D30 record (start time, rate code,
        /// length) and a D31 record (channel count), followed by one .KFLnc file per channel that
        /// holds hex samples. Returns false when any sample field fails to parse.
        /// </summary>
        public bool ReadDatol100(string fileName)
        {
            //データが無いときはfalse
            bool ret = true;
            string f;
            string[] vs;
            string[] a;
            int AS = 0;
            bool[] goodData = null;
            using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding("Shift_JIS")))
            {
                f = sr.ReadToEnd();
                sr.Close();
                vs = f.Split('\r');
                foreach (var item in vs)
                {
                    // The scan stops at the first record shorter than 3 characters, so a blank
                    // line ends the header.
                    if (item.Length < 3) break;
                    if (item.Substring(0, 3) == "D30")
                    {
                        a = item.Split(',');
                        // Characters 7 to 18 of the D30 record are taken as yyMMddHHmmss and
                        // prefixed with "20", giving Etime in yyyy/MM/dd HH:mm:ss form.
                        Etime = ("20" + item.Substring(7, 2) +
                            "/" + item.Substring(9, 2) +
                            "/" + item.Substring(11, 2) +
                            " " + item.Substring(13, 2) +
                            ":" + item.Substring(15, 2) +
                            ":" + item.Substring(17, 2)).ToCharArray();
                        // Field 3 is a rate code: 0 gives 200 Hz, 1 gives 100 Hz, 2 gives 50 Hz
                        // and anything else gives 10 Hz.
                        switch (int.Parse(a[3]))
                        {
                            case 0: iSamplingClock = 200; break;
                            case 1: iSamplingClock = 100; break;
                            case 2: iSamplingClock = 50; break;
                            default: iSamplingClock = 10; break;
                        }
                        //個数を計算
                        NData = iSamplingClock * short.Parse(a[5]);
                        // Field 5 is the length in seconds, so NData is clock × seconds; code 1
                        // with 60 gives 6000. Npost is clock × AS, where AS is field 4 × 10, or 5
                        // when field 4 is 0. For example, field 4 = 2 at 100 Hz gives 100 × 20 =
                        // 2000.
                        Npost = (short)iSamplingClock;
                        AS = int.Parse(a[4]);
                        AS = AS * 10;
                        if (AS == 0) AS = 5;
                        Npost *= (short)AS;
                        
                    }
                    if (item.Substring(0, 3) == "D31")
                    {
                        a = item.Split(',');
                        // A first field other than this all-zero form only reaches Print, which
                        // does nothing, and parsing continues.
                        if(a[0]!="D31000000000000")
                        {
                            Print("ゲインが0以外だよ！");
                        }
                        // One character per channel follows the "D31" tag: "D31000000000000" has
                        // 15 characters, which gives 12 channels.
                        Nch = (short)a[0].Length;
                        Nch -= 3;
                    }
                }
            }
            // Channels are rebuilt from the parsed Nch; if no D31 record was seen, Nch keeps its
            // earlier value.
            Ch = new OJKS_CH[Nch];
            for (int i = 0; i < Nch; i++)
            {
                // X1 writes the channel number as one hex digit, so channels 10 to 12 are named A,
                // B and C.
                Ch[i].Name = (i + 1).ToString("X1").ToCharArray();
                Ch[i].Title = (i + 1).ToString("X1").ToCharArray();
                Ch[i].Unit = "-".ToCharArray();
                Ch[i].Range = 1;            //ﾚﾝｼﾞ
                Ch[i].Cal = 1;            //ｽｹｰﾙ
                Ch[i].Rperc = 1;            //ﾃﾞｰﾀ１ｶｳﾝﾄ当りの値
                Ch[i].Tokusei = 0;          //ﾁｬﾝﾈﾙ特性
                Ch[i].Zero = 0;            //ゼロ点位置(マウント状態)
                Ch[i].Max = 0;
                Ch[i].Min = 0;
                Ch[i].Gain = 1;
                Ch[i].Data = new Int32[NData];
            }
            Head = "B-Datol100".ToCharArray();
            // Dt follows from the clock chosen above; 50 Hz gives 0.02 s.
            Dt = 1.0f / iSamplingClock;          //ｻﾝﾌﾟﾘﾝｸﾞ間隔[s]


            FormatType = formatType.Datol100;
            //各ファイル見る。
            string fPath = Path.GetDirectoryName(fileName) + "/" + Path.GetFileNameWithoutExtension(fileName);
            goodData = new bool[Nch];
            for (int i = 0; i < Nch; i++)
            {
                goodData[i] = true;
                // Channel files sit beside the header with its extension replaced: for header
                // P/X.ext, channel 3 is read from P/X.03.KFLnc. A missing file is skipped, and
                // that channel keeps its zero-filled samples.
                string file = fPath + "." + (i + 1).ToString("00") + ".KFLnc";
                if (File.Exists(file))
                {
                    using (StreamReader sr = new StreamReader(file, Encoding.GetEncoding("Shift_JIS")))
                    {
                        f = sr.ReadToEnd();
                        sr.Close();
                        vs = f.Split('\r');
                        int getPoint = 0;
                        for (int j = 0; j < vs.Length; j++)
                        {
                            // A D1 record carries 32 four-digit hex samples after its 2-character
                            // tag, 2 + 32 × 4 = 130 characters, so a shorter record ends that
                            // channel.
                            if (vs[j].Length < 130) break;
                            if (vs[j].Substring(0, 2) == "D1")
                            {
                                int offset = 2;
                                for (int k = 0; k < 32; k++)
                                {
                                    try
                                    {
                                        // Each field is parsed as a 16-bit two's-complement value,
                                        // so "FFFF" becomes -1 and "7FFF" becomes 32767, and is
                                        // then widened to Int32.
                                        Ch[i].Data[getPoint] = Convert.ToInt16(vs[j].Substring(offset, 4), 16);
                                    }
                                    catch
                                    {
                                        // A field that is not valid hex marks both this channel
                                        // and the whole read as bad; continue skips the offset and
                                        // count update for that field.
                                        goodData[i] = false;
                                        ret=false;
                                        continue;
                                    }
                                    offset += 4;
                                    getPoint++;
                                    // Reading stops as soon as NData samples are stored, even in
                                    // the middle of a record.
                                    if (getPoint == Ch[i].Data.Length) break;
                                }
                                if (getPoint == Ch[i].Data.Length) break;
                            }
                            if (goodData[i] == false)
                            {
                                // Once a channel is marked bad, NData is set to 0 and that
                                // channel's .KFLnc file is deleted; the Ch arrays keep their
                                // allocated length.
                                NData = 0;
                                File.Delete(file);
                            }
                        }


                    }

                }
            }
            return ret;
        }

        /// <summary>
        /// データを読み込む。
        /// </summary>
        /// <param name="fileName"></param>
        public void Read(string fileName)
        {
            // Binds the array that Read produces directly to Ch, replacing the previous channels.
            Read(fileName, out Ch);
        }

        /// <summary>
        /// Reads a recording and hands back its channel array through `ch`. `ch` is null and
        /// NData is 0 if no reader ran.
        /// </summary>
        public void Read(string fileName, out OJKS_CH[] ch)
        {
            // Memo is replaced by a fresh 384-byte block before parsing, so a previous recording's
            // memo never carries over.
            ch = null;
            NData = 0;
            Memo = new byte[384];
            FileInfo fi = new FileInfo(fileName);
            ReadFileName = fileName;
            // Files under 256 bytes are not opened; the clock is then recomputed from the current
            // Dt at the end.
            if (fi.Length < 256)
            {
                NData = 0;
            }
            else
            {
                bool failed = false;
                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(fs, System.Text.Encoding.ASCII))
                    {
                        // Head keeps these 192 ASCII characters for any file that is not a DADISP
                        // header, and LinkWave prints them in its listing.
                        Head = binaryReader.ReadChars(192);
                        string ext = Path.GetExtension(fileName).ToLower();
                        // Only a .hed file whose header starts with "DATASET" is parsed here. For
                        // any other file, the other fields keep their earlier values.
                        if (ext == ".hed" && new string(Head).Substring(0, 7) == "DATASET")
                        {
                            // Both streams are closed before ReadDADISP reopens the .hed as text
                            // and opens the .DAT file.
                            binaryReader.Close();
                            fs.Close();
                            if (!ReadDADISP(fileName, out ch)) failed = true;
                        }
                    }
                }

                if (!failed)
                {
                    // A clock still at 0 is derived from Dt (Dt = 0.002 gives 500); a nonzero
                    // clock, including one left by an earlier read, is kept.
                    if (iSamplingClock == 0)
                    {
                        double x = 1.0f / Dt + 0.0000000000000001;
                        iSamplingClock = (int)Math.Round(x);
                    }
                    return;
                }
            }
            // Reached for short files or a failed DADISP read; on this path the clock is always
            // rederived from Dt.
            double x0 = 1.0f / Dt + 0.0000000000000001;
            iSamplingClock = (int)Math.Round(x0);
        }



        /// <summary>
        /// Shift-jisでかな対応
        /// </summary>
        /// <param name="kf"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public char[] ReadChar(BinaryReader kf, int len)
        {
            // Reads len raw bytes and decodes them as Shift_JIS, so double-byte kana or kanji
            // collapse to single chars and the returned array can be shorter than len.
            byte[] bc = kf.ReadBytes(len);
            String str = Encoding.GetEncoding("shift_jis").GetString(bc);
            return str.ToCharArray();
        }

        
        /// <summary>
        /// ファイルへ保存する
        /// </summary>
        /// <param name="FileName"></param>
        public void Write(string FileName)
        {
            // Creates or truncates FileName, then writes the text header fields, NData (int),
            // Dum1, Nch and Dum2 (shorts), Dt (float), Npost (short), a 384-byte Memo block, one
            // info record per channel and finally the samples. BinaryWriter writes the numbers
            // little-endian.
            using (System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(fs, System.Text.Encoding.ASCII))
                {
                    binaryWriter.Write(SeiTools.ctrim(Head, 16));
                    binaryWriter.Write(SeiTools.ToShiftJisByte(new string(Name), 32));
                    binaryWriter.Write(SeiTools.ctrim(Etime, 48));
                    binaryWriter.Write(SeiTools.ctrim(Stime, 16));
                    binaryWriter.Write(NData);
                    binaryWriter.Write(Dum1);
                    binaryWriter.Write(Nch);
                    binaryWriter.Write(Dum2);
                    binaryWriter.Write(Dt);
                    binaryWriter.Write(Npost);
                    if (Memo == null)
                    {
                        Memo = new Byte[384];
                    }
                    // All 384 bytes of Memo are written; the size constructor, Read and ReadDADISP
                    // each allocate Memo at exactly that size.
                    for (int i = 0; i < 384; i++)
                    {
                        binaryWriter.Write(Memo[i]);
                    }
                    for (int i = 0; i < Nch; i++)
                    {
                        binaryWriter.Write(SeiTools.ToShiftJisByte(new string(Ch[i].Name), 32));
                        binaryWriter.Write(SeiTools.ctrim(Ch[i].Unit, 8));
                        binaryWriter.Write(Ch[i].Range);
                        binaryWriter.Write(Ch[i].Cal);
                        binaryWriter.Write(Ch[i].Rperc);
                        binaryWriter.Write(Ch[i].Tokusei);
                        binaryWriter.Write(Ch[i].Zero);
                        binaryWriter.Write(Ch[i].Max);
                        binaryWriter.Write(Ch[i].Min);
                        binaryWriter.Write(Ch[i].Gain);
                        binaryWriter.Write(SeiTools.ctrim(Ch[i].Title, 24));
                    }
                    // Samples are interleaved by sample index: sample j of channels 0 to Nch-1,
                    // then sample j+1. An 'A' header (DADISP, TMR211) stores each sample as Int16,
                    // and the cast keeps only the low 16 bits. A 'B' header stores full Int32
                    // values, and any other first character writes no samples at all.
                    if (Head[0] == 'A')
                    {
                        for (int j = 0; j < NData; j++)
                        {
                            for (int i = 0; i < Nch; i++)
                            {
                                binaryWriter.Write((Int16)Ch[i].Data[j]);
                            }
                        }
                    }
                    else if (Head[0] == 'B')
                    {
                        for (int j = 0; j < NData; j++)
                        {
                            for (int i = 0; i < Nch; i++)
                            {
                                binaryWriter.Write(Ch[i].Data[j]);
                            }
                        }
                    }
                    
                    binaryWriter.Close();
                }
            }
        }

        public void SetMaxMin()
        {
            // Covers every sample, from index 0 to NData.
            SetMaxMin(0, NData);
        }

        /// <summary>
        /// num is an exclusive end index, not a count: SetMaxMin(100, 200) scans samples 100 to
        /// 199. With an empty range, Max and Min keep their sentinels of -999999999 and 999999999.
        /// </summary>
        public void SetMaxMin(int offset, int num)
        {
            for (int i = 0; i < Nch; i++)
            {
                Ch[i].Max = -999999999;
                Ch[i].Min = 999999999;
                int x;
                for (int j = offset; j < num; j++)//１つのチャンネルのデータを上から順に見る
                {
                    x = Ch[i].Data[j];
                    if (Ch[i].Max < x)//maxより多かったらmaxを上にずらす。
                    {
                        Ch[i].Max = x;
                    }
                    if (Ch[i].Min > x)//minより少なかったらminを下にずらす。
                    {
                        Ch[i].Min = x;
                    }
                }
                // Amax takes whichever extreme lies farther from Zero, and ties go to Min. With
                // Zero = 10, Max = 50 and Min = -100, it compares 40 with 110 and picks -100.
                if (Math.Abs(Ch[i].Max - Ch[i].Zero) > Math.Abs(Ch[i].Min - Ch[i].Zero))
                {
                    Ch[i].Amax = Ch[i].Max;
                }
                else
                {
                    Ch[i].Amax = Ch[i].Min;
                }
            }
        }

        public void SetAverage(int offset, int num)
        {
            for (int i = 0; i < Nch; i++)
            {
                // Only channels flagged AutoZeroSft, or with bit 7 (0x80) of Tokusei set, get a
                // new Zero; the others keep theirs. As in SetMaxMin, num is an end index, and the
                // range must not be empty.
                if (Ch[i].AutoZeroSft || (Ch[i].Tokusei & 0b10000000) > 0)
                {
                    //平均とってみる。
                    double ave = 0;
                    for (int j = offset; j < num; j++)
                    {
                        int x = Ch[i].Data[j];
                        ave += x;
                    }
                    // Divides the sum by the number of samples summed and truncates toward zero to
                    // get Zero.
                    ave /= num - offset;
                    Ch[i].Zero = (int)ave;
                }
            }
        }

        /// <summary>
        /// 同じフォルダにあるtlbinファイルをつなげる。
        /// </summary>
        public List<string> LinkWave(string wavePath, string savefileName = null)
        {
            // Scans every file under wavePath and lists each one's header, name and start time. It
            // keeps the files with at least one second of samples and then joins time-continuous
            // runs through the list overload. Returns an empty list when the folder does not
            // exist.
            string listing = "";
            List<string> goodFiles = new List<string>();
            if (!Directory.Exists(wavePath)) return goodFiles;
            //'調整用に0001.~のファイルは消してしまう
            if (Directory.GetFiles(wavePath, "*.evt", SearchOption.AllDirectories).Length != 0)
            {
                // When any .evt file is present anywhere under the folder, files matching *.0* and
                // *.SHD are deleted before the scan, so they never reach the listing.
                foreach (var item in Directory.GetFiles(wavePath, "*.0*", SearchOption.AllDirectories))
                {
                    File.Delete(item);
                }
                foreach (var item in Directory.GetFiles(wavePath, "*.SHD", SearchOption.AllDirectories))
                {
                    File.Delete(item);
                }
            }

            //フォルダで判定
            foreach (var item in Directory.GetFiles(wavePath, "*.*", SearchOption.AllDirectories))
            {
                int NData2 = 0;
                // Joined output (.j), per-channel data (.KFLnc), DADISP samples (.DAT) and .err
                // files are left out of the scan.
                if (Path.GetExtension(item) == ".j" || Path.GetExtension(item) == ".KFLnc" ||
                    Path.GetExtension(item) == ".DAT" || Path.GetExtension(item) == ".err")
                {
                }
                else
                {
                    // Read overwrites this instance's fields, so the listing line below shows
                    // whatever Head and Etime hold after this call.
                    Read(item);
                    string head = new string(Head);
                    string startTime = new string(Etime);
                    listing += head;
                    // For B-SC800 headers whose third extension character after the dot is not
                    // 'b', the time that SeiTools.FileName2Date decodes from the file name is
                    // listed next to the header time. If decoding throws, 変換できず is listed instead.
                    if (head.Length >= 7 && head.Substring(0, 7) == "B-SC800"
                        && Path.GetExtension(item).Substring(3, 1) != "b" )
                    {
                        try
                        {
                            DateTime d = SeiTools.FileName2Date(Path.GetFileNameWithoutExtension(item));
                            listing += ", " + Path.GetFileName(item) + ", " + startTime + ", " + d.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine;
                        }
                        catch (Exception)
                        {
                            listing += ", " + Path.GetFileName(item) + ", " + startTime + ", 変換できず" + Environment.NewLine;
                        }
                    }
                    else
                    {
                        listing += ", " + Path.GetFileName(item) + ", " + startTime + Environment.NewLine;
                    }
                    Print(startTime);
                    // A file with fewer samples than one second's worth, or with no clock, only
                    // goes to Print; every other file joins goodFiles.
                    if (NData < iSamplingClock || iSamplingClock==0)
                    {
                        Print("データがおかしい？:" + item);
                    }
                    else
                    {
                        if (NData2 == 0)
                        {
                            NData2 = NData;
                        }
                        if (NData2 != NData)
                        {
                            Print("個数が一致しない:" + item);
                        }
                        goodFiles.Add(item);
                    }
                }
            }

            // The listing is written only when a save path is given; each entry already ends in a
            // newline, and WriteLine adds one more at the end.
            if (savefileName != null)
            {
                using (StreamWriter sw = new StreamWriter(savefileName))
                {
                    sw.WriteLine(listing);
                    sw.Close();
                }
            }
            if (goodFiles.Count > 0)
            {
                // The first kept file's extension decides for the whole list: .KFRn or .evt
                // returns the files unjoined, and anything else goes on to the joining overload.
                if (Path.GetExtension(goodFiles[0]) == ".KFRn" || Path.GetExtension(goodFiles[0]) == ".evt")
                {
                    return goodFiles;
                }
            }
                
            return LinkWave(goodFiles);
        }

        /// <summary>
        /// Groups the sorted files into runs in which each start time equals the previous start
        /// plus one file length. Each run of two or more files is concatenated and written as the
        /// first file's name plus .j, and single files are returned as they are. The result lists
        /// the .j names and untouched names in order.
        /// </summary>
        public List<string> LinkWave(List<string> waveFileName)
        {
            // Fewer than two names returns the same list object unchanged.
            if (waveFileName.Count < 2)
            {
                return waveFileName;
            }
            List<string> run = new List<string>();
            List<string> results = new List<string>();
            if (waveFileName.Count == 0) return results;
            //ファイル名からデータを繋ぎ、その後、ファイル名で保存しなおす。
            //ファイル名Yをすべて読んで、繋ぐ。
            waveFileName.Sort();
            // The caller's list has just been sorted in place with the default string comparer, so
            // run order follows file names; this first file sets FileSec and the first start time.
            Read(waveFileName[0]);
            // The file length in seconds comes from NData and the clock of the first file. For
            // example, 6000 samples at 100 Hz is 60 s, so after a start of 10:00:00 the next file
            // is expected at 10:01:00.
            double FileSec = (double)NData / iSamplingClock;
            DateTime start = DateTime.Parse(new string(Etime));
            run.Add(waveFileName[0]);
            for (int i = 1; i < waveFileName.Count; i++)
            {
                // FileSec stays the first file's length, so every file is expected to be as long
                // as the first.
                DateTime expectedStart = start.AddSeconds(FileSec);
                Read(waveFileName[i]);
                start = DateTime.Parse(new string(Etime));

                Print(i.ToString() + "---" + expectedStart.ToLongDateString() + expectedStart.ToLongTimeString() + "^^" + waveFileName[i] + "*" + start.ToLongDateString() + start.ToLongTimeString());
                //時間は後に1つシフトすると一致します
                if (start != expectedStart || i + 1 == waveFileName.Count)//つまりこれが最後なら！
                {
                    if (start == expectedStart && i + 1 == waveFileName.Count)//つなげちゃう！
                    {
                        run.Add(waveFileName[i]);
                    }
                    if (run.Count > 1)
                    {
                        //'チャンネルを一周させる
                        Read(run[0]);
                        // Ch0 takes run[0]'s channel info with empty sample arrays; each file in
                        // the run is then read and its NData samples appended per channel, which
                        // expects every file in the run to have the same channel count.
                        Ch0 = new OJKS_CH[Nch];
                        for (int j = 0; j < Nch; j++)
                        {
                            CopyCh(j, ref Ch0[j]);
                            Ch0[j].Data = new Int32[0];
                        }
                        for (int k = 0; k < run.Count; k++)
                        {
                            Read(run[k]);
                            Print("   " + k.ToString() + ":" + new string(Etime));
                            for (int j = 0; j < Nch; j++)
                            {
                                // Each append allocates a new array holding the old contents plus
                                // this file's samples; after two 6000-sample files it holds 12000.
                                Int32[] a = new Int32[Ch0[j].Data.Length + NData];
                                Array.Copy(Ch0[j].Data, 0, a, 0, Ch0[j].Data.Length);
                                Array.Copy(Ch[j].Data, 0, a, Ch0[j].Data.Length, NData);
                                Ch0[j].Data = a;
                            }
                        }
                        // run[0] is read again so the header written below, including its start
                        // time, is the first file's; NData and Ch then take the joined data.
                        Read(run[0]);
                        NData = Ch0[0].Data.Length;
                        for (int j = 0; j < Nch; j++)
                        {
                            Ch[j].Data = (Int32[])Ch0[j].Data.Clone();
                        }
                        // The joined recording is written next to the first file with .j appended
                        // to its full name, so a.dat becomes a.dat.j, which the folder scan skips
                        // on a later pass.
                        Write(run[0] + ".j");
                        results.Add(run[0] + ".j");
                        Print(" つなげた:" + run[0] + ".j");
                    }
                    else
                    {
                        results.Add(run[0]);
                        Print(" そのまま:" + run[0]);
                    }
                    // When the last file breaks the chain, it was not added to run, so it is
                    // reported on its own here.
                    if (start != expectedStart && i + 1 == waveFileName.Count)
                    {
                        results.Add(waveFileName[i]);
                        Print(" そのまま:" + waveFileName[i]);
                    }
                    run.Clear();
                }
                // The current file becomes the next run's first member after a break, or extends
                // the run otherwise.
                run.Add(waveFileName[i]);
            }
            return results;
        }

        /// <summary>
        /// Has no body, so every status message passed to it is dropped.
        /// </summary>
        private void Print(string s)
        {
        }

        /// <summary>
        /// Appends b's samples after a's on each channel, taking the header and channel info from
        /// a; 6000 + 3000 samples gives a 9000-sample recording. The channel count comes from a, so
        /// b needs at least that many channels.
        /// </summary>
        public static TLBin Merge(TLBin tlbina, TLBin tlbinb)
        {
            short nch = tlbina.Nch;
            
            //足したのデータサイズを作成
            int n = tlbina.NData + tlbinb.NData;
            TLBin ans = new TLBin(nch, n);
            ans.CopyHeder2(tlbina);
            for (int i = 0; i < nch; i++)
            {
                tlbina.CopyChInfo(i, ref ans.Ch[i]);
            }
            ans.NData = n;
            ans.Nch = nch;
            for (int i = 0; i < nch; i++)
            {
                int k = 0;
                for (int j = 0; j < tlbina.NData; j++)
                {
                    ans.Ch[i].Data[k++] = tlbina.Ch[i].Data[j];
                }
                for (int j = 0; j < tlbinb.NData; j++)
                {
                    ans.Ch[i].Data[k++] = tlbinb.Ch[i].Data[j];
                }
            }
            return ans;
        }

        /// <summary>
        /// Places b's channels after a's in one recording of equal length; 4 + 2 channels gives 6,
        /// with b's first channel at index 4. Returns null when the sample counts differ. The
        /// header comes from a, and each channel's data is cloned.
        /// </summary>
        public static TLBin Merge2(TLBin tlbina, TLBin tlbinb)
        {
            //足したのデータサイズを作成
            short nch = (short)(tlbina.Nch + tlbinb.Nch);
            if (tlbina.NData != tlbinb.NData) return null;
            int n = tlbina.NData;
            TLBin tlbin=new TLBin(nch,n);
            tlbin.CopyHeder2(tlbina);
            
            tlbin.Nch = nch;
            tlbin.NData = n;
            int j = 0;
            for (int i = 0; i < tlbina.Nch; i++)
            {
                tlbina.CopyChInfo(i, ref tlbin.Ch[j]);
                tlbin.Ch[j].Data = (Int32[])tlbina.Ch[i].Data.Clone();
                j++;
            }
            for (int i = 0; i < tlbinb.Nch; i++)
            {
                tlbinb.CopyChInfo(i, ref tlbin.Ch[j]);
                tlbin.Ch[j].Data = (Int32[])tlbinb.Ch[i].Data.Clone();
                j++;
            }
            return tlbin;
        }
        /// <summary>
        /// hedからTLbinを作る。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="chd"></param>
        /// <returns></returns>
        private bool ReadDADISP(string fileName, out OJKS_CH[] chd)
        {
            // Parses a DADISP text header line by line, taking the first space-separated word as
            // the key and the second as its value. TMR-series headers are handed to
            // ReadTMR211Head, and every channel is then filled from the matching .DAT file. The
            // 'A' Head set here makes Write store this data as 16-bit samples.
            FormatType = formatType.DADISP;
            Head = "A-DADISP".ToCharArray();
            Npost = 0;
            chd = null;
            int[] DaPoints=null;
            string sd = "";
            string st = "";
            string sname = "";
            using (StreamReader sr = new StreamReader(fileName))
            {
                while (!sr.EndOfStream)
                {
                    string data = sr.ReadLine();
                    string[] word = data.Split(' ');
                    // SERIES must come before VERT_UNITS, RANGE and SLOPE, because those write
                    // into the chd array that SERIES allocates and that sets Nch.
                    if(word.Length >= 2)
                    {
                        if (word[0] == "SERIES") { string[] t = word[1].Split(','); chd = new OJKS_CH[t.Length]; Nch = (short)t.Length; for (int i = 0; i < t.Length; i++) { chd[i].Name = t[i].ToCharArray(); } DaPoints = new int[t.Length]; }
                        // DATE's characters 6 to 9 become the year, followed by characters 0 to 1
                        // and then 3 to 4; a value shaped AA-BB-CCCC gives CCCC/AA/BB.
                        if (word[0] == "DATE") { sd = word[1].Substring(6,4)+"/"+ word[1].Substring(0, 2) +"/"+ word[1].Substring(3, 2); }
                        if (word[0] == "TIME") { st = word[1]; }
                        if (word[0] == "RATE") { iSamplingClock = int.Parse(word[1]);Dt= 1.0f/iSamplingClock; }
                        // A single VERT_UNITS entry blanks every unit; otherwise one entry per
                        // channel is expected.
                        if (word[0] == "VERT_UNITS") { string[] t = word[1].Split(','); if (t.Length != 1) { for (int i = 0; i < Nch; i++) { chd[i].Unit = t[i].ToCharArray(); } } else { for (int i = 0; i < Nch; i++){chd[i].Unit ="".ToCharArray();} } }
                        if (word[0] == "NUM_SAMPS") { NData = int.Parse(word[1]);    }
                        // DaPoints records how many digits follow the decimal point in each RANGE
                        // entry: "10.00" gives 2 and "10" gives 0.
                        if (word[0] == "RANGE") { string[] t = word[1].Split(',');  for (int i = 0; i < t.Length; i++) { chd[i].Range =float.Parse(t[i]); string[] a = t[i].Split('.');if(a.Length ==2) { DaPoints[i] = a[1].Length; } else { DaPoints[i] = 0; } } }
                        if (word[0] == "SLOPE") { string[] t = word[1].Split(','); for (int i = 0; i < Nch; i++) { chd[i].Rperc = float.Parse(t[i]); } }
                        if (word[0] == "NAME") { sname = word[1]; }
                    }
                }
            }
            // TMR-211, and names starting with TMR-3, re-read the same file with the TMR keywords,
            // whose channel array replaces chd; other sources set time, titles and Cal here.
            if (sname == "TMR-211" || sname.Length >= 5 && sname.Substring(0, 5) == "TMR-3")
            {
                if (!ReadTMR211Head(fileName, out chd))
                {
                    return false;
                }
            }
            else
            {
                Etime = (sd + " " + st).ToCharArray();
                // Name and Etime share one array here, so a later edit to one changes the other.
                Name = Etime;
                Stime = "-".ToCharArray();
                for (int i = 0; i < Nch; i++)
                {
                    // Cal is Range / Rperc truncated, and adding 0.001 first lets a quotient just
                    // below a whole number, such as 9999.9995 for Range 10 and Rperc 0.001, still
                    // reach 10000.
                    chd[i].Cal = (int)(chd[i].Range / chd[i].Rperc + 0.001);
                    chd[i].Gain = 1;
                    chd[i].Title = (i + 1).ToString().ToCharArray();
                }

            }

            Memo = new byte[384];
            for (int i = 0; i < Nch; i++)
            {
                chd[i].Data = new Int32[NData];
            }

            //ここで数字データ読む。
            string datFileName = fileName.Substring(0, fileName.Length - 3) +"DAT";
            // Samples come from the file named by replacing the header name's last three
            // characters with DAT (x.hed becomes x.DAT). They are read as NData frames of Nch
            // little-endian Int16 values, one per channel within each frame, and a shorter file
            // throws at end of stream.
            using (System.IO.FileStream fs = new System.IO.FileStream(datFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(fs, System.Text.Encoding.ASCII))
                {
                    for (int j = 0; j < NData; j++)
                    {
                        for (int i = 0; i < Nch; i++)
                        {
                            Int16 k = binaryReader.ReadInt16();
                            chd[i].Data[j] = k;
                        }
                    }
                }
            }


            
            return true;
        }

        /// <summary>
        /// xdrからTLbinを作る。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="chd"></param>
        /// <returns></returns>
        private bool ReadTMR211Head(string fileName, out OJKS_CH[] chd)
        {
            // Re-parses a TMR-series .hed with its own keywords: INTERVAL gives Dt in seconds and
            // ATTENATE gives each channel's Range. It builds only the header and channel info;
            // ReadDADISP then allocates and loads the samples using the NData and Nch set here,
            // and FormatType stays as ReadDADISP set it.
            Head = "A-TMR211".ToCharArray();
            Npost = 0;
            chd = null;
            int[] DaPoints = null;
            string sd = "";
            string st = "";
            using (StreamReader sr = new StreamReader(fileName))
            {
                while (!sr.EndOfStream)
                {
                    string data = sr.ReadLine();
                    string[] word = data.Split(' ');
                    if (word.Length >= 2)
                    {
                        if (word[0] == "SERIES") { string[] t = word[1].Split(','); Nch = (short)t.Length; chd = new OJKS_CH[Nch]; for (int i = 0; i < Nch; i++) { chd[i].Name = t[i].ToCharArray(); } DaPoints = new int[Nch]; }
                        if (word[0] == "DATE") { sd = word[1].Substring(6, 4) + "/" + word[1].Substring(0, 2) + "/" + word[1].Substring(3, 2); }
                        if (word[0] == "TIME") { st = word[1]; }
                        // The clock is 1/Dt plus 0.01, truncated; INTERVAL 0.001 gives 1000.
                        if (word[0] == "INTERVAL") { Dt =float.Parse(word[1]); iSamplingClock = (int)(1 / Dt + 0.01) ; }
                        if (word[0] == "VERT_UNITS") { string[] t = word[1].Split(','); if (t.Length != 1) { for (int i = 0; i < Nch; i++) { chd[i].Unit = t[i].ToCharArray(); } } else { for (int i = 0; i < Nch; i++) { chd[i].Unit = "".ToCharArray(); } } }
                        if (word[0] == "NUM_SAMPS") { NData = int.Parse(word[1]); }
                        if (word[0] == "ATTENATE") { string[] t = word[1].Split(','); for (int i = 0; i < Nch; i++) { chd[i].Range = float.Parse(t[i]); } }
                        if (word[0] == "SLOPE") { string[] t = word[1].Split(','); for (int i = 0; i < Nch; i++) { chd[i].Rperc = float.Parse(t[i]); } }
                    }
                }
            }
            Etime = (sd + " " + st).ToCharArray();
            Name = Etime;
            Stime = "-".ToCharArray();
            for (int i = 0; i < Nch; i++)
            {
                // Unlike ReadDADISP, Cal here is rounded to the nearest whole number after adding
                // 0.001.
                chd[i].Cal = (int)Math.Round(chd[i].Range / chd[i].Rperc + 0.001);
                chd[i].Gain = 1;
                chd[i].Title = (i + 1).ToString().ToCharArray();
            }

            return true;
        }

    }
    

}
