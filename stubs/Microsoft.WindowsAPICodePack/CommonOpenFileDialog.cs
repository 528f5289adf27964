// スタンドイン: Microsoft.WindowsAPICodePack（レジストリで配布されていない外部ライブラリ）の代替。
// フォルダの選択だけを持ち、WinForms の FolderBrowserDialog に渡す。
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		None,
		Ok,
		Cancel,
	}

	public class CommonOpenFileDialog
	{
		public CommonOpenFileDialog(string title)
		{
			Title = title;
		}

		public string Title { get; set; }
		public bool IsFolderPicker { get; set; }
		public string InitialDirectory { get; set; }
		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog()
		{
			// IsFolderPicker is ignored: this stub always picks a folder, unlike the real dialog.
			using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory })
			{
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return CommonFileDialogResult.Cancel;
				}
				FileName = dialog.SelectedPath;
				return CommonFileDialogResult.Ok;
			}
		}
	}
}
