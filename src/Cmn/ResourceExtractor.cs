/*
 * Writes an embedded resource of the running assembly to disk, leaving any existing file
 * untouched.
 */
using System.Reflection;
using System.IO;

namespace InsMan.Cmn {
	public static class ResourceExtractor {

		public static void ExtractResourceToFile(string resourceName, string filename) {
			//ファイルが存在していなければリソースからファイルを展開
			if (!System.IO.File.Exists(filename)) {
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
				using (FileStream fs = new FileStream(filename, FileMode.Create)) {

					// The whole resource is buffered in memory, sized by the stream's Length.
					byte[] bytes = new byte[s.Length];
					s.Read(bytes, 0, bytes.Length);

					fs.Write(bytes, 0, bytes.Length);
				}
			}
		}
	}
}
