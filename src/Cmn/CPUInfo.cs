/*
 * Reads this machine's CPU vendor, name, identifier, architecture and clock from the first
 * processor's registry key, and falls back to environment variables or defaults where a value is
 * missing. Install calls Load and writes the result as one line to the install log.
 */
using System;
using Microsoft.Win32;

namespace InsMan.Cmn
{
	/// <summary>
	/// このPCのCPU情報
	/// </summary>
	public static class CPUInfo
	{
		private const string cpuRegKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";

		/// <summary>
		/// CPU情報の読込（レジストリが無ければ環境変数から）
		/// </summary>
		/// <param name="brand">メーカー（GenuineIntelなど）</param>
		/// <param name="model">製品名</param>
		/// <param name="processor">識別子（ファミリ・モデル・ステッピング）</param>
		/// <param name="cpu">アーキテクチャ</param>
		/// <param name="maxClock">最大クロック(MHz)</param>
		public static void Load(out string brand, out string model, out string processor, out string cpu, out int maxClock)
		{
			using (var key = Registry.LocalMachine.OpenSubKey(cpuRegKey))
			{
				// If the key cannot be opened, key is null and every registry value falls back
				// through the null-conditional calls instead of throwing.
				brand = key?.GetValue("VendorIdentifier") as string ?? string.Empty;
				// The processor name is trimmed of surrounding whitespace before it is used.
				model = (key?.GetValue("ProcessorNameString") as string ?? string.Empty).Trim();
				// The identifier falls back to the PROCESSOR_IDENTIFIER environment variable, and
				// to an empty string if that is also absent.
				processor = key?.GetValue("Identifier") as string ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? string.Empty;
				// "~MHz" is read as an int; a missing value or one of another type gives 0.
				maxClock = key?.GetValue("~MHz") as int? ?? 0;
			}
			// The architecture comes only from the environment. When PROCESSOR_ARCHITECTURE is
			// unset it is guessed from OS bitness as "AMD64" or "x86".
			cpu = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? (Environment.Is64BitOperatingSystem ? "AMD64" : "x86");
		}

		/// <summary>
		/// CPU情報をインストールログに残す
		/// </summary>
		public static void Install()
		{
			Load(out var brand, out var model, out var processor, out var cpu, out var maxClock);
			Log.InstallStep($"CPU情報：{brand} {model} {processor} {cpu} {maxClock}MHz");
		}
	}
}
