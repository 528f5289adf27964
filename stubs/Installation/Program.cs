// スタンドイン: ベンダーが製品ごとに配る Installation.exe（インストール前後の環境調整）の代わり。
// Install.MakeProductArguments の引数を受け取り、受け取った内容を /LogKey のログへ書いて 0 で終わる。
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Installation
{
	static class Program
	{
		static readonly string[] keys = { "Event", "Type", "Id", "Name", "Ver", "Path", "LogKey", "NetType" };

		static int Main(string[] args)
		{
			// 「/キー 値」の並び（値は一つの引数。空のこともある）
			var arg = new Dictionary<string, string>();
			string key = null;
			foreach (var a in args)
			{
				if (a.StartsWith("/") && Array.IndexOf(keys, a.Substring(1)) >= 0)
				{
					key = a.Substring(1);
					arg[key] = string.Empty;
				}
				else if (key != null)
				{
					arg[key] = a;
					key = null;
				}
			}
			// 引数なし（ダウンロード直後の起動）は何もしない
			if (!arg.TryGetValue("LogKey", out var logKey) || logKey.Length == 0)
			{
				return 0;
			}
			string Get(string k) => arg.TryGetValue(k, out var v) ? v : string.Empty;

			// InstallLog.ReadInstallationMsg が読む場所へ「0<TAB>メッセージ」で追記
			string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Example Software", "Installer", "Log");
			Directory.CreateDirectory(logDir);
			string msg = $"0\tInstallation実行: Event={Get("Event")} Type={Get("Type")} Id={Get("Id")} Ver={Get("Ver")} Path={Get("Path")}{Environment.NewLine}";
			File.AppendAllText(Path.Combine(logDir, $"Installation_{logKey}.log"), msg, new UTF8Encoding(false));
			return 0;
		}
	}
}
