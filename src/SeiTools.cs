using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Data;
using System.Data.Sql;
using System.Data.OleDb;
using System.Drawing.Printing;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Security.Principal;

namespace LinkWave
{
	public class SeiTools
	{
		public static int CountDirFile(string dirFile)
		{
			int count = -1;
			if (File.Exists(dirFile))
			{
				using (StreamReader sr = new StreamReader(dirFile))
				{
					int tmpCount = 0;
					while (!sr.EndOfStream)
					{
						string str = sr.ReadLine();
						// Empty lines are not counted; -1 means the file does not exist.
						if (!str.Equals(""))
							tmpCount++;
					}
					count = tmpCount;
				}
			}
			return count;
		}
		/// <summary>
		/// CSVファイルからDataTableに読み込む
		/// BindingSourceよりFilterされたDataTableの場合は読み込めない
		/// </summary>
		/// <param name="fileName">読み込むCSVファイル名（フルパス）</param>
		public static DataTable ReadDataTableFromCSV(string fileName)
		{
			DataTable dt = new DataTable();

			//CSVを使って新しいDataTableにデータを取り込む
			using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding("Shift_JIS")))
			{
				string wk = sr.ReadToEnd(); //CSVファイルのデータ取得
				sr.Close();
				// Lines are normalized to lone CR before splitting, so CRLF, LF-only and CR-only
				// files all split the same way.
				wk = CRLF2CR(wk);					//CR+LFの場合あり
				string[] stLine = wk.Split('\r');	//R(LF) or "\r\n"で改行して１行づつおｋ

				// The first line supplies the column names; every column is typed as string.
				string[] stColumn = stLine[0].Split(',');	//指定の文字で列数を分割
				int i;
				//列は全部文字列として固定で可
				for (i = 0; i < (stColumn.Length); i++)
				{
					DataColumn column = new DataColumn();
					column.DataType = Type.GetType("System.String");
					column.ColumnName = stColumn[i].Trim();
					dt.Columns.Add(column);
				}

				//列数の合う行だけDataRowに入れる
				for (i = 1; i < stLine.Length; i++)
				{
					string[] stRow = stLine[i].Split(',');
					// Rows whose comma count differs from the header, including blank lines and
					// the empty piece after a trailing line break, are skipped silently. Quoted
					// commas are not handled, so such rows usually drop out here.
					if (stRow.Length != dt.Columns.Count)
						continue;
					DataRow row = dt.NewRow();
					for (int j = 0; j < stRow.Length; j++)
						row[j] = stRow[j];
					dt.Rows.Add(row);
				}
			}
			return dt;
		}

		public static double SetWaveRange(double max)
		{
			double[] util = new double[60];
			double gmax = 0;
			util[0] = 0.001;
			util[1] = 0.002;
			util[2] = 0.003;
			util[3] = 0.005;
			util[4] = 0.008;
			util[5] = 0.01;
			util[6] = 0.015;
			util[7] = 0.02;
			util[8] = 0.03;
			util[9] = 0.05;
			util[10] = 0.08;
			util[11] = 0.1;
			util[12] = 0.15;
			util[13] = 0.2;
			util[14] = 0.3;
			util[15] = 0.5;
			util[16] = 0.8;
			util[17] = 1;
			util[18] = 1.5;
			util[19] = 2;
			util[20] = 3;
			util[21] = 4;
			util[22] = 5;
			util[23] = 6;
			util[24] = 8;
			util[25] = 10;
			util[26] = 15;
			util[27] = 20;
			util[28] = 30;
			util[29] = 40;
			util[30] = 50;
			util[31] = 60;
			util[32] = 80;
			util[33] = 100;
			util[34] = 150;
			util[35] = 200;
			util[36] = 300;
			util[37] = 400;
			util[38] = 500;
			util[39] = 600;
			util[40] = 800;
			util[41] = 1000;
			util[42] = 1500;
			util[43] = 2000;
			util[44] = 3000;
			util[45] = 5000;
			util[46] = 8000;
			util[47] = 10000;
			util[48] = 15000;
			util[49] = 20000;
			util[50] = 30000;
			util[51] = 50000;
			util[52] = 80000;
			util[53] = 100000;
			util[54] = 150000;
			util[55] = 200000;
			util[56] = 300000;
			util[57] = 500000;
			util[58] = 800000;
			util[59] = 1000000;

			// For max at or below 0.001 the loop never assigns, so this floor stays; a negative or
			// zero max returns 0.001.
			if (max <= 0.001)
				gmax = (float)0.001;

			// Picks the step just above the last table entry below max; entries are ascending, so
			// the result is the smallest entry not below max. Example: max 7 gives util[24] = 8,
			// max 8 also gives 8.
			for (int i = 0; i <= 58; i++)
			{
				if (util[i] < max)
				{
					gmax = util[i + 1];
				}
			}

			// Above the table's top, scales by tens until max fits. Example: max 2500000 goes
			// 1000000 → 10000000.
			while (max > gmax)
			{
				gmax *= 10;
			}
			return gmax;

		}

		public void DebugListenersAdd()
		{
			Debug.Listeners.Add(new TextWriterTraceListener(File.Create("Debug.txt")));
		}
		/// <summary>
		/// ページセットアップの余白の指定
		/// </summary>
		public void SetPageSetup(string bot, string left, string right, string top, string Shrink_To_Fit)
		{
			Microsoft.Win32.RegistryKey regkey;
			regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
				@"Software\Microsoft\Internet Explorer\PageSetup");
			regkey.SetValue("margin_bottom", bot);
			regkey.SetValue("margin_left", left);
			regkey.SetValue("margin_right", right);
			regkey.SetValue("margin_top", top);
			regkey.SetValue("Shrink_To_Fit", Shrink_To_Fit);
			regkey.Close();
		}

		/// <summary>
		/// レジストリより、ページセットアップの情報を取得
		/// </summary>
		public void GetPageSetup(out string smargin_bottom, out string smargin_left,
			out string smargin_right, out string smargin_top)
		{
			double dmargin_bottom;
			Microsoft.Win32.RegistryKey regkey;
			regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
				@"Software\Microsoft\Internet Explorer\PageSetup", false);
			if (regkey == null)
			{
				//無印はデフォルトの値
				smargin_bottom = "";
				smargin_left = "";
				smargin_right = "";
				smargin_top = "";
			}
			else
			{
				smargin_bottom = (string)regkey.GetValue("margin_bottom");
				smargin_left = (string)regkey.GetValue("margin_left");
				smargin_right = (string)regkey.GetValue("margin_right");
				smargin_top = (string)regkey.GetValue("margin_top");
				// The parsed value is unused; a missing or non-numeric margin_bottom does not throw.
				double.TryParse(smargin_bottom, out dmargin_bottom);
				regkey.Close();
			}
		}

		/// <summary>
		/// デフォルトのプリンター取得
		/// </summary>
		public string GetDefaultPrinter()
		{
			System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
			//実際使われるプリンタ名を取得
			string defaultPrinterName = pd.PrinterSettings.PrinterName;
			return defaultPrinterName;
		}

		/// <summary>
		/// デフォルトのプリンターを変更する
		/// </summary>
		public static void SetDefaultPrinter(string printerName)
		{
			//.NET FrameworkにはデフォルトのプリンタをMicrosoft.NETの機能だけで設定する機能は用意されていないので、
			//PInvoke経由でWin32 APIを使うことが一般的です。
			//Win32 APIの設定方法はわりと複雑で、なんと言ってもDEVMODE構造体のAPIがアレです。

			//んでVistaだったらWScriptの機能使わせてよ
			Type WSH = Type.GetTypeFromProgID("WScript.Network");
			// Goes through the WScript.Network COM object; throws when that ProgID is not
			// registered.
			object instance = Activator.CreateInstance(WSH);
			WSH.InvokeMember("SetDefaultPrinter",
							 BindingFlags.InvokeMethod, null, instance,
							 new object[] { printerName });
		} //SetDefaultPrinter

		/// <summary>
		/// プリンター一覧調査して、Adobe PDFがあったら、デフォルトに設定
		/// </summary>
		/// <returns></returns>
		public static bool SetPDFPrinter()
		{
			foreach (string installedPrinter in PrinterSettings.InstalledPrinters)
			{
				if (@"Adobe PDF" == installedPrinter)
				{
					SetDefaultPrinter(@"Adobe PDF");
					return true;
				}
			}
			return false;
		}

		#region ファイル名処理
		/// <summary>
		/// 16進数表示のShortをShortに変換
		/// </summary>
		/// <param name="hex"></param>
		/// <returns></returns>
		public static short Hex4ToInt16(string hex)
		{
			return Convert.ToInt16(hex, 16);
		} //Hex4ToInt16

		/// <summary>
		///  数値から文字列変換Byte配列からString(ANSI)に変換(EUC->SJISに変換されて帰ってくる)
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public string ConvertBytesToStr(byte[] bytes, int offset, int byteSize)
		{
			char[] ch;
			string str;
			if (byteSize == 1)
			{
				// Copies the bytes from offset to the end of the array.
				ch = new char[bytes.Length - offset];
				for (int i = 0, j = offset; i < ch.Length; i++, j++)
					ch[i] = Convert.ToChar(bytes[j]);
			}
			else
			{
				// The two-byte path reads UTF-16 little-endian pairs from offset on.
				ch = new char[(bytes.Length - offset) / 2];
				int j = offset;
				for (int i = 0; i < ch.Length; i++)
				{
					ch[i] = BitConverter.ToChar(bytes, j);
					j += 2;
				}
			}
			str = new string(ch);
			return str;
		} //ConvertBytesToStr
		#endregion

		/// <summary>
		/// 半角スペース２個以上を１個にする
		/// </summary>
		public static string spssp(string s)
		{
			// Each run of two or more spaces becomes one space.
			Regex re = new Regex(" {2,}");
			s = re.Replace(s, " ");
			return s;
		}			//半角スペース２個以上を１個に変換
		/// <summary>
		/// CR+LFをCRに変換
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string CRLF2CR(string s)
		{
			if (s.IndexOf('\r') > -1)
			{
				// The "\r\n\n" pass runs first so a CRLF followed by an extra LF collapses to one
				// CR instead of becoming two line breaks.
				Regex re = new Regex("\r\n\n");
				s = re.Replace(s, "\r");

				re = new Regex("\r\n");
				s = re.Replace(s, "\r");
			}
			else
			{
				Regex re = new Regex("\n");
				s = re.Replace(s, "\r");
			}
			return s;
		}				//改行(+LF)また、改行付き２重改行を削除

		public static string CR2CRLF(string s)
		{
			if (s.IndexOf('\r') > -1)
			{
				Regex re = new Regex("\r");
				s = re.Replace(s, "\r\n");

				// After every CR becomes CRLF, a former CRLF reads "\r\n\n"; this pass folds it
				// back to one CRLF.
				re = new Regex("\r\n\n");
				s = re.Replace(s, "\r\n");
			}
			else
			{
				Regex re = new Regex("\n");
				s = re.Replace(s, "\r\n");
			}
			return s;
		}	//LF(CRのみ)->CRLF

		public static string TAB2C(string s)
		{
			if (s.IndexOf('\t') > -1)
			{
				Regex re = new Regex("\t");
				s = re.Replace(s, ":");
			}
			return s;
		}								//TABを:に変換
		/// <summary>
		/// \を/に変換：日本語VCで、\は実装しにくいのでむりやり
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string Yen2Sura(string s)
		{
			Regex re = new Regex(@"\\");
			s = re.Replace(s, @"/");
			return s;
		}					//\を/に
		/// <summary>
		/// /を\に変換
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string Sura2Yen(string s)
		{
			Regex re = new Regex(@"/");
			s = re.Replace(s, @"\");
			return s;
		}					///を\に

		/// <summary>
		/// １６進数文字列（Yyyy-Ymm-Ddd-Hh-Mm-Ss）を日付に変換
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static DateTime FileName2Date(string str)
		{
			// Unpacks in the reverse order of Date2FileName, lowest field first: 6 bits second, 6
			// bits minute, 5 bits hour, 5 bits day, 4 bits month, and the rest as years after
			// 1998.
			long i = Convert.ToInt64(str, 16);
			long ss, mm, hh, dd, yy, mo;
			ss = i & 0x3F;
			i /= 0x40;
			mm = i & 0x3F;
			i /= 0x40;
			hh = i & 0x1F;
			i /= 0x20;
			dd = i & 0x1f;
			i /= 0x20;
			mo = i & 0xF;
			i /= 0x10;
			yy = i + 1998;

			// DateTime.Parse reads this "y/m/d h:m:s" text with the current culture, so the field
			// order it accepts depends on that culture.
			str = string.Format("{0}/{1}/{2} {3}:{4}:{5}", yy, mo, dd, hh, mm, ss);
			DateTime t = DateTime.Parse(str);
			return t;
		} //FileName2Date

		/// <summary>
		/// DateTimeをファイル名に変換
		/// ローカルの日付に限る
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static string Date2FileName(DateTime t)
		{
			//--年月日はビットを順に押し込む
			//--	年の16*Yyyy
			//--	月の16*Ymm
			//--	日の16*Ydd
			//--	時の32*Yhh
			//--	分の64*Ymm
			//--	秒の64*Yss

			//年:16(Now)
			int Yy = t.Year;		//年
			//月:8(Jan->)16(Jan,Feb->)
			int Mo = t.Month;		//月
			//日:16(1->)32(2->)
			int Dd = t.Day;		//日
			//時:16(0->)32(1->)
			int Hh = t.Hour;		//時
			//分:64
			int Mm = t.Minute;		//分
			//秒:64
			int Ss = t.Second;		//秒
			// Packs the fields most-significant first: year offset from 1998, then 4 bits month, 5
			// bits day, 5 bits hour, 6 bits minute, 6 bits second. Example: 1999-01-02 03:04:05
			// gives 1*67108864 + 1*4194304 + 2*131072 + 3*4096 + 4*64 + 5 = 71577861, written as
			// "04443105".
			// The sum is a long, so years from 2030 on do not overflow.
			long res = (Yy - 1998L) * (16 * 32 * 32 * 64 * 64) +  //年と上位ビット
						Mo * (32 * 32 * 64 * 64) +	//月と上位ビット
						Dd * (32 * 64 * 64) +		//日と上位ビット
						Hh * (64 * 64) +			//時と上位ビット
						Mm * (64) + 				//分と上位ビット
						Ss;							//秒

			string str = res.ToString("X8");
			return str;
		} //Date2FileName

		/// <summary>
		/// 別の実行ファイル（引数付き）をWaitして実行（たまにException）
		/// </summary>
		/// <param name="exeFile"></param>
		/// <param name="arguments"></param>
		public static string[] RunModule(string exeFile, string arguments)
		{
			string[] ret = new string[2];
			Process p = new Process();
			ProcessStartInfo info = p.StartInfo;
			info.FileName = exeFile;
			info.Arguments = arguments;					//引数
			info.UseShellExecute = false;				//必須
			info.RedirectStandardError = true;			//必須
			info.RedirectStandardOutput = true;			//必須
			info.WindowStyle = ProcessWindowStyle.Hidden;	//隠れる
			try
			{
				p.Start();
				// Stderr is read in the background while stdout is read, so a child that fills
				// either pipe does not stall both processes.
				var err = p.StandardError.ReadToEndAsync();
				ret[0] = p.StandardOutput.ReadToEnd();
				ret[1] = err.Result;
				p.WaitForExit();
				return (ret);
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.StackTrace);
				// On failure the array is returned with null entries.
				return (ret);
			}
		} //RunModule

		/// <summary>
		/// 別の実行ファイル（引数付き）をShell的に実行
		/// </summary>
		/// <param name="exeFile"></param>
		/// <param name="arguments"></param>
		public static void Shell(string exeFile, string arguments)
		{
			Process p = new Process();
			ProcessStartInfo info = p.StartInfo;
			info.FileName = exeFile;
			info.Arguments = arguments;					//引数
			// UseShellExecute lets documents and URLs open with their associated program;
			// redirection cannot be used in this mode.
			info.UseShellExecute = true;				//必須
			info.RedirectStandardError = false;			//必須
			info.RedirectStandardOutput = false;			//必須
			info.WindowStyle = ProcessWindowStyle.Normal;	//隠れる
			try
			{
				p.Start();
				p.WaitForExit();
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.StackTrace);
			}
		} //Shell

		/// <summary>
		/// 別の実行ファイル（引数付き）をShell的に実行Sloatを待たない
		/// </summary>
		/// <param name="exeFile"></param>
		/// <param name="arguments"></param>
		public static void ShellEx(string exeFile, string arguments)
		{
			Process p = new Process();
			ProcessStartInfo info = p.StartInfo;
			info.FileName = exeFile;
			info.Arguments = arguments;					//引数
			info.UseShellExecute = false;				//必須
			info.RedirectStandardError = false;			//必須
			info.RedirectStandardOutput = false;			//必須
			info.WindowStyle = ProcessWindowStyle.Normal;	//隠れる
			try
			{
				p.Start();
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.StackTrace);
			}
		} //ShellEx

		/// <summary>
		/// nSec *500ms Waitする（ハンドラから他のActivateが来た時のためのIdle？）
		/// </summary>
		/// <param name="n"></param>
		public void wait(int n)
		{
			for (int i = 0; i < n; i++)
			{
				System.Threading.Thread.Sleep(500);
			}
		} //wait
		#region BCD
		/// <summary>
		/// BCD変換
		/// </summary>
		/// <returns></returns>
		public static short bcd2short(byte b1, byte b2, byte b3, byte b4)
		{
			byte[] abcd = new byte[4];
			abcd[0] = b1;
			abcd[1] = b2;
			abcd[2] = b3;
			abcd[3] = b4;
			return bcd2short(abcd);
		}
		public static short bcd2short(byte b1)
		{
			byte[] abcd = new byte[1];
			abcd[0] = b1;
			return bcd2short(abcd);
		}
		public static short bcd2short(byte[] ABcd)
		{
			string str = "0";
			foreach (byte b in ABcd)
			{
				// Nibbles of 10 or more are skipped, so filler nibbles such as 0xF drop out.
				// Example: bytes 0x12, 0x3F give "0123" = 123. More than 4 valid digits, or a
				// value above 32767, throws on conversion.
				byte bb = (byte)(b >> 4);
				if (bb < 10) str += Convert.ToString(bb);
				bb = (byte)(b & 0x0F);
				if (bb < 10) str += Convert.ToString(bb);
			}
			short wk = Convert.ToInt16(str);
			return wk;
		} //bcd2short
		/// <summary>
		/// BCD逆変換
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public static byte[] short2bcd(int i)
		{
			byte[] wk = new Byte[2];
			int s1, s10, s100, s1000;
			// Splits 0–9999 into four decimal digits and packs them low byte first. Example: 1234
			// gives {0x34, 0x12}. Values of 10000 or more overflow the high byte.
			s1000 = i / 1000;
			s100 = (i - s1000 * 1000) / 100 % 100;
			s10 = (i - s1000 * 1000 - s100 * 100) / 10 % 10;
			s1 = i - s1000 * 1000 - s100 * 100 - s10 * 10;
			s100 += s1000 * 16;
			s1 += s10 * 16;
			wk[0] = (byte)s1;
			wk[1] = (byte)s100;
			return wk;
		} //short2bcd
		#endregion //BCD
		/// <summary>
		/// Pathの作成
		/// </summary>
		/// <param name="spath"></param>
		public static bool MkPath(string spath)
		{
			string tmpstr = Yen2Sura(spath);
			string FullPath = "";
			string[] tmpdir = tmpstr.Split('/');
			FullPath = tmpdir[0];
			// The last segment is treated as a file name and never created, so a folder path must
			// end with a separator to create its last folder.
			for (int i = 1; i < tmpdir.Length - 1; i++)
			{
				FullPath = FullPath + "/" + tmpdir[i];
				if (!Directory.Exists(FullPath))
				{
					Directory.CreateDirectory(FullPath);
				}
			}
			return true;
		} //MkPath

		public static string ToShiftJis(string unicodeStrings)
		{
			System.Text.Encoding unicode = System.Text.Encoding.Unicode;
			byte[] unicodeBytes = unicode.GetBytes(unicodeStrings);
			System.Text.Encoding shiftJis = System.Text.Encoding.GetEncoding("shift_jis");
			byte[] shiftJisBytes = System.Text.Encoding.Convert(unicode, shiftJis, unicodeBytes);
			char[] shiftJisChars = new char[shiftJis.GetCharCount(shiftJisBytes, 0, shiftJisBytes.Length)];
			shiftJis.GetChars(shiftJisBytes, 0, shiftJisBytes.Length, shiftJisChars, 0);
			return new String(shiftJisChars);
		}

		//文字列をshift_jisのByte[num]に変換
		//num<shiftjisに変換した長さのときは切り詰め
		public static byte[] ToShiftJisByte(string unicodeStrings, int num)
		{
			System.Text.Encoding unicode = System.Text.Encoding.Unicode;
			byte[] unicodeBytes = unicode.GetBytes(unicodeStrings);
			System.Text.Encoding shiftJis = System.Text.Encoding.GetEncoding("shift_jis");
			byte[] shiftJisBytes = System.Text.Encoding.Convert(unicode, shiftJis, unicodeBytes);
			byte[] retbyte = new byte[num];
			for (int i = 0; i < num; i++)
			{
				// Output shorter than num is padded with zero bytes; longer output is cut,
				// possibly in the middle of a two-byte character.
				if (i == shiftJisBytes.Length)
					break;
				retbyte[i] = shiftJisBytes[i];
			}
			return retbyte;
		}

		/// <summary>
		/// n文字を超える文字を削る,n文字以下ならblankを要素数nまで
		/// </summary>
		/// <param name="c"></param>
		/// <param name="n"></param>
		/// <returns></returns>
		public static char[] ctrim(char[] c, int n)
		{
			char[] retval = new char[n];
			// A null input gives n NUL characters, not blanks.
			if (c != null)
			{
				for (int i = 0; i < n; i++)
				{
					if (c.Length > i)
						retval[i] = c[i];
					else
						retval[i] = ' ';
				}
			}
			return retval;
		}//ctrim
		/// <summary>
		/// 数値チェック
		/// </summary>
		/// <param name="stTarget"></param>
		/// <returns></returns>
		public static bool IsNumeric(string stTarget)
		{
			double dTarget;
			return double.TryParse(stTarget,
				 System.Globalization.NumberStyles.Any, null, out dTarget);
		}
		public static bool IsNumeric(object oTarget)
		{
			// Throws on a null argument.
			return IsNumeric(oTarget.ToString());
		}
	}
}
