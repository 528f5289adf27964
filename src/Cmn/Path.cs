/*
 * Gives the installer's fixed locations, the embedded image pack URI and the folder holding the
 * running executable, and passes the remaining path helpers straight through to System.IO.Path.
 */
namespace InsMan.Cmn
{
	/// <summary>
	/// インストーラーのパス（System.IO.Pathの呼び出しはそのまま渡す）
	/// </summary>
	public static class Path
	{
		// アイコン画像の場所（埋め込みのImagesフォルダ）
		public static string AppIconPath()
		{
			// This pack URI points into the images embedded as resources in the InsMan assembly,
			// not into a folder on disk.
			return "pack://application:,,,/InsMan;component/Images";
		}

		// インストーラー本体のあるフォルダ
		public static string Ini2LocalProgram()
		{
			// The trailing separator is removed so that callers can append "\name" without getting
			// a doubled separator.
			return System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar);
		}

		public static string Combine(params string[] paths)
		{
			return System.IO.Path.Combine(paths);
		}

		public static string GetFileName(string path)
		{
			return System.IO.Path.GetFileName(path);
		}

		public static string GetDirectoryName(string path)
		{
			return System.IO.Path.GetDirectoryName(path);
		}

		public static string GetFileNameWithoutExtension(string path)
		{
			return System.IO.Path.GetFileNameWithoutExtension(path);
		}

		public static string GetFullPath(string path)
		{
			return System.IO.Path.GetFullPath(path);
		}
	}
}
