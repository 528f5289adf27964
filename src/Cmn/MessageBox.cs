/*
 * Shows WPF message boxes titled by Install.MakeTitleText. ShowAlertPresenMagic asks Yes or No
 * only when Install.InstalledPresenMagic holds and Config.IsNewVer accepts the version against
 * "3.00.010".
 */
using System.Windows;

namespace InsMan.Cmn
{
	public static class MessageBox
	{
		public static MessageBoxResult Show(string msg)
		{
            //ダイアログを表示する。
            //オーナーを指定しない場合
            return System.Windows.MessageBox.Show(msg, Install.MakeTitleText());
        }

		public static MessageBoxResult ShowAlertPresenMagic(string asInstallVer) {
			// プレゼンマジックがインストール済みの場合
			if (Install.InstalledPresenMagic() && Config.IsNewVer(asInstallVer, "3.00.010"))
			{
				// インストーラーを終了させれば、インストール は行われない
				return System.Windows.MessageBox.Show(string.Format("「{0} Ver {1}」 は 「プレゼンマジック」 への 「オートプレゼン連携機能」 のサポートを終了しました。ご了承ください。\r\nインストールを継続しますか？", 
					Config.GetProductName(ProductShape.As), 
					asInstallVer), 
					Install.MakeTitleText(), 
					MessageBoxButton.YesNo);
			}
			// Returning Yes when no dialog is needed lets callers treat both paths alike.
			return MessageBoxResult.Yes;
		}
	}
}
