/*
 * Keeps the local install log as one appended file per day and exchanges messages with
 * Installation.exe through a per-run key file in the same folder. The caller makes a key with
 * MakeUniqKey and passes it to Installation.exe. The messages that Installation.exe writes under
 * that key are read back by ReadInstallationMsg.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace InsMan.Cmn
{
	/// <summary>
	/// ローカルのインストールログ（MyDocuments\Example Software\Installer\Log）
	/// </summary>
	public static class InstallLog
	{
		/// <summary>
		/// Installation.exeが書いたメッセージ
		/// </summary>
		public class InstallationMsg
		{
			public string Msg { get; set; }
			public bool Error { get; set; }
		}

		/// <summary>
		/// The lock serializes appends from threads in this process, so lines written concurrently
		/// are not interleaved.
		/// </summary>
		static readonly object lockObj = new object();

		static string LogDir()
		{
			return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Example Software", "Installer", "Log");
		}

		/// <summary>
		/// ログを一日一ファイルに追記する
		/// </summary>
		public static void WriteInstallStep(string line)
		{
			lock (lockObj)
			{
				try
				{
					System.IO.Directory.CreateDirectory(LogDir());
					// The file name carries the local date, so writes after midnight start a new
					// file. The line is appended exactly as given.
					var path = System.IO.Path.Combine(LogDir(), $"Install_{DateTime.Now:yyyyMMdd}.log");
					System.IO.File.AppendAllText(path, line, Encoding.UTF8);
				}
				catch (Exception)
				{
					// ログが書けなくてもインストールは続ける
				}
			}
		}

		/// <summary>
		/// Installation.exeに渡すログKEY
		/// </summary>
		public static string MakeUniqKey()
		{
			// The "N" format gives 32 hex digits without hyphens, which can be used directly in a
			// file name.
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Installation.exeが/LogKeyのメッセージを書くファイル
		/// </summary>
		public static string InstallationMsgPath(string logKey)
		{
			return System.IO.Path.Combine(LogDir(), $"Installation_{logKey}.log");
		}

		/// <summary>
		/// Installation.exeのメッセージ（1行「0/1 TAB メッセージ」、1はエラー）
		/// </summary>
		public static List<InstallationMsg> ReadInstallationMsg(string logKey)
		{
			var list = new List<InstallationMsg>();
			var path = InstallationMsgPath(logKey);
			if (!System.IO.File.Exists(path))
			{
				return list;
			}
			try
			{
				foreach (var line in System.IO.File.ReadAllLines(path, Encoding.UTF8))
				{
					// The line is split only at the first tab, so tabs inside the message are
					// kept. A line with no tab is skipped. Any first field other than "1" counts
					// as non-error.
					var items = line.Split(new[] { '\t' }, 2);
					if (items.Length < 2)
					{
						continue;
					}
					list.Add(new InstallationMsg { Msg = items[1], Error = items[0] == "1" });
				}
			}
			catch (Exception e)
			{
				// A read failure does not throw. It is returned as one non-error message, appended
				// after any lines already parsed.
				list.Add(new InstallationMsg { Msg = path + "読込失敗：" + e.Message, Error = false });
			}
			return list;
		}
	}
}
