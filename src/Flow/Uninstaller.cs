/*
 * Removes an installed product's registration and files in a fixed order, logging each uninstall.
 * The install directory is read first, then the registry uninstall entry and install-directory
 * entry are removed, followed by installed-product info, installer data, shortcuts and the App
 * Paths entry. Uninstall applies this to AsCloud alone. AllUninstall applies it to every
 * ProductShape and then removes the installer's own directory registration if no CPU product
 * remains.
 */
namespace InsMan.Flow
{
    public static class Uninstaller
    {
        public static bool Uninstall()
        {
            // Sets up logging for LogType.Uninstall before anything is logged. DeleteProductInfo
            // does the same, so it can also be called on its own, as AllUninstall does.
            Cmn.Log.InitUserInfo(LogType.Uninstall);

            if (DeleteProductInfo(ProductShape.AsCloud) == false)
            {
                return false;
            }

            // The completion message is written only when DeleteProductInfo returned true.
            Cmn.Log.InstallStep($"{Cmn.Config.GetProductName(ProductShape.AsCloud)}のアンインストールの完了");

            return true;
        }

        public static bool DeleteProductInfo(ProductShape uninsatllProductShape)
        {
            Cmn.Log.InitUserInfo(LogType.Uninstall);

            //インストーラー本体のバージョンをログに記録する
            string installver = Cmn.Config.GetInstallerVer();
            Cmn.Log.InstallStep($"{Cmn.Config.GetProductName(uninsatllProductShape)}のアンインストールの開始：インストーラー本体のバージョン：{installver}");

            //インストール先を取得する。製品情報を削除後は取れなくなるためここで取得しておく
            Cmn.Config.ReadInstallTargetDir(out var installdir, uninsatllProductShape);

            //レジストリからアンインストール情報の削除
            Cmn.WinCtrl.UnRegUninstallInfo(uninsatllProductShape);

            //レジストリからインストール先の削除
            Cmn.Config.UnregInstallTargetDir(uninsatllProductShape);

            //インストール済み製品情報の削除
            var product = new InstallProduct
            {
                ProductIdShape = uninsatllProductShape
            };
            // Only ProductIdShape is set on this InstallProduct. The install directory comes from
            // the value read before the registry entries were removed.
            Cmn.Config.DeleteInstalledProductInfo(installdir, product);

            //インストーラーデータの削除
            Cmn.Config.DeleteInstallerData(installdir, uninsatllProductShape);

            // The shortcut names always come from AsCloud's name, whatever shape is passed in; the
            // As and Nenpinavi names are used only as the first argument to UnRegStartMenu.
            var pname = Cmn.Config.GetProductName(ProductShape.AsCloud);
            var pname_As = Cmn.Config.GetProductName(ProductShape.As);
            var pname_Siawase = Cmn.Config.GetProductName(ProductShape.Nenpinavi);

            //デスクトップとスタートメニューに登録したアプリケーションショートカットの削除
            Cmn.WinCtrl.UnRegDesktopShortcut(System.IO.Path.Combine(installdir, Installer.programFileName), pname);
            // The same shortcut name is removed three times: with an empty first argument, and
            // with the As and Nenpinavi product names.
            Cmn.WinCtrl.UnRegStartMenu("", pname);
            Cmn.WinCtrl.UnRegStartMenu(pname_As, pname);
            Cmn.WinCtrl.UnRegStartMenu(pname_Siawase, pname);

            //レジストリからEXEパス削除
            Cmn.Config.UnRegAppPaths(Installer.programFileName);

            // Returns true once every step has run; no step's result is checked in this method.
            return true;
        }

        /// <summary>
        /// CPU製品をすべてアンインストールした時に使用
        /// </summary>
        public static void AllUninstall()
        {
            // GetValues includes Non and CpuInfo, so DeleteProductInfo runs, and logs, once for
            // each of the 11 members. Its return values are ignored.
            var types = System.Enum.GetValues(typeof(ProductShape));
            foreach (var type in types)
            {
                DeleteProductInfo((ProductShape)type);
            }

            if (!Cmn.Install.InstalledCPUProductExists())
            {
                // Runs only when Cmn.Install.InstalledCPUProductExists() returns false after the
                // loop.
                Cmn.Config.UnregInstallerDir();
            }
        }

    }
}
