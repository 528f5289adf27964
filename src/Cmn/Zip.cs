/*
 * Extracts zip archives from a file or a stream into a folder with DotNetZip, overwriting existing
 * files silently. Files named in an ignore map are skipped. Progress goes to subscribers of a
 * static event as a count against the number of entries to extract. Because the event is static,
 * InitEventProc clears earlier handlers before a new run. A separate cleanup pass deletes the
 * temporary files that an interrupted extraction can leave behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;

namespace InsMan.Cmn
{
	/// <summary>
	/// インストールデータ(zip)の展開
	/// </summary>
	public static class Zip
	{
		public delegate void ExtractProgressChangedHandler(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount);

		public static event ExtractProgressChangedHandler OnExtractProgressChanged;

		// 展開中にDotNetZipが作る一時ファイル
		private static readonly string[] tmpFilePatterns = { "DotNetZip-*.tmp", "*.PendingOverwrite" };

		/// <summary>
		/// 前の展開で登録した進捗イベントを外す
		/// </summary>
		public static void InitEventProc()
		{
			// Setting the event to null removes every handler at once, so handlers attached in an
			// earlier run do not keep receiving progress.
			OnExtractProgressChanged = null;
		}

		/// <summary>
		/// zipファイルをフォルダへ展開（上書き）
		/// </summary>
		public static async Task<bool> DecompressRootTaskAsync(string zipPath, string dir, string password)
		{
			return await DecompressRootOverWriteIgnoreTaskAsync(zipPath, dir, null, password);
		}

		/// <summary>
		/// zipのストリームをフォルダへ展開（上書き）
		/// </summary>
		public static async Task<bool> DecompressRootTaskAsync(Stream stream, string dir, string password)
		{
			// The caller's stream is read in place. Only the ZipFile wrapper is disposed here, not
			// the stream.
			return await Task.Run(() => Decompress(() => ZipFile.Read(stream), dir, null, password));
		}

		/// <summary>
		/// zipファイルをフォルダへ展開（ignoreMapのファイルは上書きしない）
		/// </summary>
		public static async Task<bool> DecompressRootOverWriteIgnoreTaskAsync(string zipPath, string dir, Dictionary<string, string> ignoreMap, string password)
		{
			return await Task.Run(() => Decompress(() => ZipFile.Read(zipPath), dir, ignoreMap, password));
		}

		private static bool Decompress(Func<ZipFile> read, string dir, Dictionary<string, string> ignoreMap, string password)
		{
			try
			{
				using (var zip = read())
				{
					// キーはインストール先からの相対パス（「/」区切り）
					var ignore = new HashSet<string>(ignoreMap?.Keys ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
					var entries = zip.Entries.Where(entry => !ignore.Contains(entry.FileName)).ToList();
					int now = 0;
					zip.ExtractProgress += (sender, e) =>
					{
						if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
						{
							// The count advances only on after-entry events and is reported
							// against the number of entries that are not ignored.
							OnExtractProgressChanged?.Invoke(sender, e, ++now, entries.Count);
						}
					};
					foreach (var entry in entries)
					{
						// Each entry is extracted on its own with the password. An exception stops
						// the loop, leaves earlier files in place, is logged and returns false.
						entry.ExtractWithPassword(dir, ExtractExistingFileAction.OverwriteSilently, password);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep($"{dir}への展開失敗：{e.Message}", true);
				return false;
			}
		}

		/// <summary>
		/// 中断した展開が残した一時ファイルを消す
		/// </summary>
		public static async Task CleanUpTmpFileTaskAsync(string dir)
		{
			await Task.Run(() =>
			{
				if (!Directory.Exists(dir))
				{
					return;
				}
				try
				{
					foreach (var pattern in tmpFilePatterns)
					{
						// Every subfolder is searched for each pattern. An exception ends the
						// whole cleanup and is logged rather than thrown.
						foreach (var path in Directory.GetFiles(dir, pattern, SearchOption.AllDirectories))
						{
							File.DeleteFile(path);
						}
					}
				}
				catch (Exception e)
				{
					Log.InstallStep($"{dir}の一時ファイル削除失敗：{e.Message}");
				}
			});
		}
	}
}
