/*
 * Provides the base WPF page that runs product installs and reports their progress on screen.
 * InstallAllDataTaskAsync takes each product in turn through InstallProductTaskAsync, which does
 * these steps in order: create folders, clean up, run the Installation check, carry over old data,
 * download, back up, then extract and register one version group at a time. InitInstallAll and
 * TermInstallAll bracket a run. They reset the shared Install.Step counter and attach or detach
 * the progress handlers, which turn Install.Step and InstallDataCountMax into a percentage.
 * Derived pages must set ProgressText and PercentageText before a run starts. A run ends on the
 * Finish page, which DispFinishPage shows on success and DispErrorPage shows on failure.
 */
using InsMan.Cmn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Path = System.IO.Path;

namespace InsMan.InsPage
{
    /// <summary>
    /// プロダクトインストール画面のベースページクラス
    /// </summary>
    public class InstallPage : Page
    {
        /// <summary>
        /// 「次へ」ボタン押下デリゲート
        /// </summary>
        public event NextPageDelegate OnNextPageNavigated = delegate { };

        /// <summary>
        /// 「戻る」ボタン押下デリゲート
        /// </summary>
        public event PrevPageDelegate OnPrevPageNavigated = delegate { };

        /// <summary>
        /// Raised by OnShutdown. Like the other events here, it starts with an empty delegate, so
        /// raising it when nothing has subscribed does nothing instead of throwing.
        /// </summary>
        public event ShutdownDelegate OnShutdownNavigated = delegate { };

        /// <summary>
        /// このページを押下でダイアログを閉じるデリゲート
        /// </summary>
        public event ClosePageDelegate OnClosePageNavigated = delegate { };

        /// <summary>
        /// ページが移動した時のデリゲート
        /// </summary>
        public event PageChangeDelegate OnPageChanged = delegate { };

        /// <summary>
        /// Homeボタンが押された時のデリゲート
        /// </summary>
        public event HomeDelegate OnHomeNavigated = delegate { };

        /// <summary>
        /// 非表示ページになったデリゲート
        /// </summary>
        public event HiddenPageDelegate OnHiddenPageNavigated = delegate { };

        /// <summary>
        /// インストール完了後の完了ページを表示するか
        /// </summary>
        public bool IsDispFinishPage { get; set; } = true;

        /// <summary>
        /// 次のページ
        /// </summary>
        public InstallPage NextPage { get; set; }

        /// <summary>
        /// 前のページ
        /// </summary>
        public InstallPage PrevPage { get; set; }


        /// <summary>
        /// 進捗メッセージテキスト
        /// </summary>
        protected LabelData ProgressText { get; set; }

        /// <summary>
        /// 進捗メッセージパーセンテージテキスト
        /// </summary>
        protected LabelData PercentageText { get; set; }

        /// <summary>
        /// インストール状況メッセージテキスト
        /// </summary>
        protected LabelData InstallInfoText { get; set; }

        /// <summary>
        /// 「次へ」ボタンの色
        /// </summary>
        protected LabelData NextButtonLabel { get; set; }

        /// <summary>
        /// エラーテキスト
        /// </summary>
        protected LabelData ErrorMessage { get; set; }

        /// <summary>
        /// インストールするトータル数
        /// </summary>
        protected int InstallDataCountMax { get; set; }

        /// <summary>
        /// 「OK」ボタン押下
        /// </summary>
        public void OnOk()
        {
            // Finish pages created here attach their close event to this method, so closing a
            // Finish page also raises this page's OnClosePageNavigated.
            OnClosePageNavigated();
        }

        /// <summary>
        /// Only raises OnShutdownNavigated; the page does not navigate or stop anything on its own.
        /// </summary>
        public void OnShutdown()
        {
            OnShutdownNavigated();
        }        

        /// <summary>
        /// 「次へ」ボタン押下
        /// </summary>
        public void OnNext()
        {
            // The page does no navigation here; moving forward is left to whatever handles
            // OnNextPageNavigated.
            OnNextPageNavigated();
        }

        /// <summary>
        /// 「戻る」ボタン押下
        /// </summary>
        public void OnBack()
        {
            // Subscribers are notified before the journal step. When the NavigationService has no
            // back entry, the event is still raised but the page stays where it is.
            OnPrevPageNavigated();
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }

        }

        /// <summary>
        /// 「HOME」ボタン押下
        /// </summary>
        public void OnHome()
        {
            OnHomeNavigated();
        }

        /// <summary>
        /// ページが変わった時の通知
        /// </summary>
        /// <param name="pageNo">現在のページ</param>
        public void OnChanged(int pageNo)
        {
            // Passes the page number through unchanged to the OnPageChanged subscribers.
            OnPageChanged(pageNo);

        }

        /// <summary>
        /// ページが隠れた時のイベント
        /// </summary>
        public void OnHidden()
        {
            OnHiddenPageNavigated();
        }

        /// <summary>
        /// コントロールを有効/無効  ぼかしの有無
        /// </summary>
        /// <param name="enable">コントロール</param>
        protected BlurEffect CtrlEffect(Boolean enable)
        {
            // Returns a new effect on every call rather than changing an existing one. An enabled
            // control gets radius 0, which shows no blur; a disabled one gets radius 5.
            BlurEffect e = new();
            e.Radius = enable ? 0 : 5;
            e.KernelType = KernelType.Gaussian;
            return e;
        }

        /// <summary>
        /// 入力コントロールをON/OFF
        /// </summary>
        /// <param name="enable">コントロール</param>
        public virtual void EnableInputCtrl(Boolean enable)
        {

        }

        /// <summary>
        /// インストール中か
        /// </summary>
        /// <returns>trueインストール中。falseインストール中じゃない</returns>
        public virtual Boolean IsInstallNow()
        {
            // This is the default for pages that do not override it: they never report an install
            // in progress.
            return false;
        }

        /// <summary>
        /// インストールの終了処理
        /// </summary>
        public virtual void EndInstall()
        {

        }

        /// <summary>
        /// インストール失敗ページの表示
        /// </summary>
        protected void DispErrorPage(ProductShape errorProductShape, InstallMode installMode)
        {
            // These are the same closing steps TermInstallAll starts with. Sleep deterrence is
            // switched off and input is re-enabled before the Finish page replaces this one.
            EndInstall();
            WinCtrl.DeterWindowsSleepOFF();
            EnableInputCtrl(true);

            Finish finishPage = new();
            finishPage.ErrorProductShape = errorProductShape;
            // The error list from Log is handed to the Finish page together with the product and
            // mode that failed.
            finishPage.ExceptionList = InsMan.Cmn.Log.GetAllError();
            finishPage.InstallMode = installMode;
            // Closing the Finish page reaches this page's OnOk, so a host only needs to listen to
            // this page's OnClosePageNavigated.
            finishPage.OnClosePageNavigated += () => { OnOk(); };
            this.NavigationService.Navigate(finishPage);
        }

        /// <summary>
        /// インストール完了ページの表示
        /// </summary>
        protected void DispFinishPage(List<ProductShape> selectInstallProductShapeList, List<InstallProduct> installedProductList)
        {
            //100%を表示してから終了画面
            ProgressText.Text = "完了";
            // The text is forced to 100% here. ConvTotalPercentage counts only completed steps
            // (nowStep - 1), so the last progress event can show less than 100.
            PercentageText.Text = "100%";

            // On success no ErrorProductShape is set. The page gets the installed and selected
            // product lists instead.
            Finish finishPage = new(); 
            finishPage.InstalledProductList = installedProductList;
            finishPage.SelectInstallProductShapeList = selectInstallProductShapeList;

            finishPage.OnClosePageNavigated += () => { OnOk(); };
            // The debug timings are only appended when Config.DebugMode is set. Each one starts
            // with a space, so the two read as one line.
            if (Config.DebugMode)
            {
                finishPage.DebugMsg += " DL時間:" + Install.DownloadTimeToString();
            }
            if (Config.DebugMode)
            {
                finishPage.DebugMsg += " 展開時間:" + Install.ExtractTimeToString();
            }
            // These four timings are always logged. They cover download, extraction, the
            // CopyTimeCheck span from CopyOldProductFileTaskAsync and the whole InstallTimeCheck
            // span. Both callers stop that last span in TermInstallAll before this method runs.
            Log.InstallStep(string.Format("インストール実測：ダウンロード {0}", Install.DownloadTimeToString()));
            Log.InstallStep(string.Format("インストール実測：解凍 {0}", Install.ExtractTimeToString()));
            Log.InstallStep(string.Format("インストール実測：環境引継ぎ {0}", Install.CopyTimeToString()));
            Log.InstallStep(string.Format("インストール実測：全体 {0}", Install.InstallTimeToString()));
            this.NavigationService.Navigate(finishPage);
        }

        /// <summary>
        /// 旧バージョンプレマジの引き継ぎ情報の取得
        /// </summary>
        /// <param name="dirNames">ディレクトリ名の一覧</param>
        /// <param name="outputDirPath">出力先のディレクトリパス</param>
        /// <param name="installProductList">今回のインストール対象製品一覧</param>
        /// <param name="overwritePaths">アンインストール情報</param>
        /// <returns>true引継ぎする。false引継ぎしない</returns>
        private bool GetTakeOverPremagiInfo(out string[] dirNames, out string outputDirPath, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // The out values are set first. Every false return therefore leaves dirNames null and
            // outputDirPath empty, and callers must test the result before using them.
            dirNames = null;
            outputDirPath = string.Empty;

            if (overwritePaths == null)
            {
                return false;
            }
            // An empty pmagic path means there is no old folder to take data from.
            if (string.IsNullOrEmpty(overwritePaths.pmagic))
            {
                return false;
            }

            //プレマジのインストール対象を探す
            InstallProduct dPro = installProductList.Find(p => p.ProductIdShape == ProductShape.Designer);
            // Only a ProductShape.Designer entry receives the carried-over folders, and Find takes
            // the first such entry.
            if (dPro == null)
            {
                return false;
            }

            //プレマジパスの取得
            outputDirPath = dPro.installTargetDir;

            //対象のディレクトリ名の取得
            dirNames = new string[4] { "MyTemplate", "Template", "Template（2階）", "Template（3階）" };
            // The folder list is fixed at four names. CountInstallAllStepTaskAsync adds 4 to the
            // step total, and CopyInstalledPremagiData makes one Install.Step++ per name, so the
            // two stay in line.
            return true;
        }

        /// <summary>
        /// フレスティの旧ver環境の引継ぎ（手動アンインストール）
        /// </summary>
        /// <param name="installProductList">インストール対象のプロダクトのサエット</param>
        /// <param name="overwritePaths">引継ぎ対象のパスがかかれたフルパス</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> CopyInstalledOldFlestyData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            if (overwritePaths == null)
            {
                return false;
            }

            // The Flesty entry supplies the destination; without it, or without a target dir,
            // nothing is copied and false is returned.
            InstallProduct info = installProductList.Find(p => p.ProductIdShape == ProductShape.Flesty);
            if (info == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(info.installTargetDir))
            {
                return false;
            }

            // The start and end log lines bracket the whole-folder copy from overwritePaths.flesty
            // and the single-file copy that follows it.
            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ開始:{0}", overwritePaths.flesty));

            //みつもりフレスティの環境引継ぎ
            await File.CopyDirectoryTaskAsyncProgress(overwritePaths.flesty, info.installTargetDir, null, null);

            //制約条件書作成画面の定義ファイルの引継ぎ
            //フレスティ終了時にデスクトップに生成されるので、インストールフォルダにコピーする
            if (!string.IsNullOrEmpty(overwritePaths.flestySystemFile) && System.IO.File.Exists(overwritePaths.flestySystemFile))
            {
                // The extra file keeps its file name but goes straight into the install folder
                // root, whatever folder it came from.
                string moveFile = Path.Combine(info.installTargetDir, System.IO.Path.GetFileName(overwritePaths.flestySystemFile));
                // A failure on this one file is caught and logged with the error flag set. The
                // method still goes on to log completion and return true.
                try
                {
                    // The parent of moveFile is the install folder itself; creating it first
                    // ensures the copy has somewhere to land.
                    File.CreateDir(System.IO.Path.GetDirectoryName(moveFile));
                    await File.CopyFile(overwritePaths.flestySystemFile, moveFile);
                }
                catch (Exception e)
                {
                    Log.InstallStep(e.Message, true);
                }
            }
            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ完了:{0}", overwritePaths.flesty));

            // True here means both steps ran; the result of the folder copy does not affect it.
            return true;
        }

        /// <summary>
        /// A'sのバックアップ対象ファイルをバックアップする
        /// </summary>
        /// <param name="installTargetDir">バックアップ対象</param>
        /// <param name="targetFilePaths">バックアップ対象ファイルの一覧</param>
        public async Task<bool> CopyAsBkupFiles(string installTargetDir, List<string> targetFilePaths)
        {
            // Each run gets a folder BACKUP_S\<yyyyMMdd_HHmm> under the install dir, so a run at
            // 14:05 gets a name ending in _1405. Two runs within the same minute share one folder.
            string outputDirPath = Path.Combine(installTargetDir, "BACKUP_S", System.DateTime.Now.ToString("yyyyMMdd_HHmm"));
            File.CreateDir(outputDirPath);
            // The listed files are copied from installTargetDir into the timestamped folder, and
            // the result of CopyTargetFilesTaskAsync is returned unchanged.
            return await File.CopyTargetFilesTaskAsync(installTargetDir, outputDirPath, targetFilePaths);
        }

        /// <summary>
        /// リフォーム＆マイホームパレットの旧ver環境の引継ぎ（手動アンインストール）
        /// </summary>
        /// <param name="installTargetDir">インストール対象のディレクトリ</param>
        /// <param name="overwriteDir">引継ぎ対象のディレクトリ</param>
        /// <param name="productShape">リフォームorマイホームパレット</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> CopyReformOrMyhomePaletteUserData(string installTargetDir, string overwriteDir, ProductShape productShape)
        {
            // Without an old folder there is nothing to carry over, so this returns false before
            // any path is built.
            if (string.IsNullOrEmpty(overwriteDir))
            {
                return false;
            }

            try
            {
                // The app subfolder name is used on both sides, so the layout under the old root
                // matches the layout under the new one.
                string appDirName = Config.InstallAppDirName(productShape);

                //UserDataの引継ぎ
                string copySourceDirUserData = Path.Combine(overwriteDir, appDirName, "UserData");
                // For example, overwriteDir\<appDirName>\UserData is copied to
                // installTargetDir\<appDirName>\UserData, and UserData.mdb next to it follows the
                // same way.
                string moveDirUserData = Path.Combine(installTargetDir, appDirName, "UserData");
                await File.CopyDirectoryTaskAsyncProgress(copySourceDirUserData, moveDirUserData, null, null);
                string copySourceFileMdb = Path.Combine(overwriteDir, appDirName, "UserData.mdb");
                string moveMdbUserDataFile = Path.Combine(installTargetDir, appDirName, "UserData.mdb");
                // The parent folder is created before the single-file copy. CopyFile is given the
                // full destination path, not a folder.
                File.CreateDir(System.IO.Path.GetDirectoryName(moveMdbUserDataFile));
                await File.CopyFile(copySourceFileMdb, moveMdbUserDataFile);

                // Reform also carries the Data0 folder and Data0.mdb, using the same pairing of
                // folder and mdb file. MyHomePalette stops after UserData.
                if (productShape == ProductShape.Reform)
                {
                    //Data0の引継ぎ
                    string copySourceDirData0 = Path.Combine(overwriteDir, appDirName, "Data0");
                    string moveDirData0 = Path.Combine(installTargetDir, appDirName, "Data0");
                    await File.CopyDirectoryTaskAsyncProgress(copySourceDirData0, moveDirData0, null, null);
                    string copySourceFileData0Mdb = Path.Combine(overwriteDir, appDirName, "Data0.mdb");
                    string moveMdbData0File = Path.Combine(installTargetDir, appDirName, "Data0.mdb");
                    File.CreateDir(System.IO.Path.GetDirectoryName(moveMdbData0File));
                    await File.CopyFile(copySourceFileData0Mdb, moveMdbData0File);
                }
            }
            catch(Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A'sの環境バックアップをするユーザーデータのリストを作成
        /// </summary>
        /// <param name="installProductList">インストール対象</param>
        /// <returns>バックアップ対象</returns>
        private async Task<List<string>?> GetBackupAsUserDataListTaskAsync(List<InstallProduct> installProductList)
        {
            //強制非表示のとき
            if (!Config.AsUserDataBkup)
            {
                // When Config.AsUserDataBkup is off, the backup is skipped. Null is returned, the
                // same value as "no files to back up".
                Log.InstallStep(string.Format("A'sユーザーデータバックアップ処理の強制スキップ"));
                return null;
            }

            // Either ProductShape.As or ProductShape.Nenpinavi counts as the product to back up;
            // Find returns the first match.
            InstallProduct? asPro = installProductList.Find(product => (product.ProductIdShape == ProductShape.As || product.ProductIdShape == ProductShape.Nenpinavi));
            if (asPro == null)
            {
                return null;
            }

            try
            {
                var backUpFileList = await Config.GetAsBkupFilePathsTaskAsync(asPro.installTargetDir);
                // An empty list is turned into null, so callers only need to test for null.
                if (backUpFileList.Count <= 0)
                {
                    return null;
                }
                return backUpFileList;
            }
            catch (Exception e)
            {
                // A failure while building the list is logged as an error, and the method falls
                // through to null.
                Log.InstallStep(e.Message, true);
            }
            return null;
        }

        /// <summary>
        /// A'sの環境バックアップ
        /// </summary>
        /// <param name="installProductList">インストール対象</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> BackupAsUserData(List<InstallProduct> installProductList)
        {
            // The product is looked up again here because the list helper returns only file paths,
            // not the product whose install dir they sit in.
            InstallProduct? asPro = installProductList.Find(product => (product.ProductIdShape == ProductShape.As || product.ProductIdShape == ProductShape.Nenpinavi));
            if (asPro == null)
            {
                return false;
            }

            List<string>? backUpFileList = await GetBackupAsUserDataListTaskAsync(installProductList);
            if (backUpFileList == null)
            {
                return false;
            }

            // The helper already maps an empty list to null; this check guards the count as well.
            if (backUpFileList.Count <= 0)
            {
                return false;
            }

            Log.InstallStep(string.Format("A'sバックアップ対象ファイルのコピー開始"));
            // One step is consumed for the whole backup. This matches the +1 that
            // CountInstallAllStepTaskAsync adds when the same helper returns a list.
            Install.Step++;
            // A failed copy returns false before the completion line is logged, so the log shows a
            // start line without an end line.
            if (!await CopyAsBkupFiles(asPro.installTargetDir, backUpFileList))
            {
                return false;
            }
            Log.InstallStep(string.Format("A'sバックアップ対象ファイルのコピー完了"));
            return true;
        }

        /// <summary>
        /// リフォーム＆マイホームパレットの旧ver環境の引継ぎ（手動アンインストール）
        /// </summary>
        /// <param name="installProductList">インストール対象</param>
        /// <param name="overwritePaths">引き継ぎパス</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> CopyInstalledOldMyhomePaletteData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // Without carry-over paths nothing can be copied, whatever products are in the list.
            if (overwritePaths == null)
            {
                return false;
            }

            // Reform is checked first and returns right away. If a list held both shapes, the
            // MyHomePalette branch would not run in the same call.
            InstallProduct infoReform = installProductList.Find(p => p.ProductIdShape == ProductShape.Reform);
            if (infoReform != null)
            {
                if (string.IsNullOrEmpty(infoReform.installTargetDir))
                {
                    return false;
                }

                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ開始:{0}", overwritePaths.reform));
                //リフォーム
                await CopyReformOrMyhomePaletteUserData(infoReform.installTargetDir, overwritePaths.reform, ProductShape.Reform);
                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ完了:{0}", overwritePaths.reform));
                return true;
            }

            // This point is reached only when no Reform entry exists; the MyHomePalette entry then
            // gets the same treatment using overwritePaths.myhomepalette.
            InstallProduct infoMyHome = installProductList.Find(p => p.ProductIdShape == ProductShape.MyHomePalette);
            if (infoMyHome != null)
            {
                if (string.IsNullOrEmpty(infoMyHome.installTargetDir))
                {
                    return false;
                }

                Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ開始:{0}", overwritePaths.myhomepalette));
                //マイホームパレット
                await CopyReformOrMyhomePaletteUserData(infoMyHome.installTargetDir, overwritePaths.myhomepalette, ProductShape.MyHomePalette);
                Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ完了:{0}", overwritePaths.myhomepalette));
                return true;
            }
            // Neither Reform nor MyHomePalette is in the list, so there was nothing to carry over.
            return false;
        }

        /// <summary>
        /// プレマジの旧ver環境の引継ぎ（手動アンインストール）
        /// </summary>
        /// <param name="installProductList">今回のインストール対象一覧</param>
        /// <param name="overwritePaths">引継ぎパスを格納したもの</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> CopyInstalledPremagiData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {

            if (overwritePaths == null)
            {
                return false;
            }

            //対象のディレクトリ名と出力先ディレクトリパスの取得
            string installTargetDir;
            string[] arrayDirName;
            // The helper supplies both the four folder names and the Designer install dir, and it
            // refuses when pmagic is empty or there is no Designer entry.
            if (!GetTakeOverPremagiInfo(out arrayDirName, out installTargetDir, installProductList, overwritePaths))
            {
                return false;
            }

            Log.InstallStep(string.Format("プレマジの環境引継ぎ開始:{0}", overwritePaths.pmagic));

            // The copied folders go under the Designer app subfolder, not straight under the
            // install dir.
            string programDirName = Config.InstallAppDirName(ProductShape.Designer);
            foreach (string dirName in arrayDirName)
            {
                // One step per folder keeps the progress bar in line with the four steps counted
                // in advance.
                Install.Step++;
                string sourceDir = Path.Combine(overwritePaths.pmagic, dirName);
                // For example, <pmagic>\Template is copied to
                // <installTargetDir>\<programDirName>\Template.
                string moveDir = Path.Combine(installTargetDir, programDirName, dirName);
                await File.CopyDirectoryTaskAsyncProgress(sourceDir, moveDir, null, null);
            }
            Log.InstallStep(string.Format("プレマジの環境引継ぎ完了:{0}", overwritePaths.pmagic));
            return true;
        }

        /// <summary>
        /// A'sの旧ver環境の引継ぎ（手動アンインストール）
        /// </summary>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        private async Task<bool> CopyInstalledData(List<InstallProduct> installProductList)
        {
            // Unlike the other carry-over methods, this one takes nothing from an old location. It
            // makes a dated copy of the mdb already in the As or Nenpinavi install dir.
            InstallProduct asProduct = installProductList.Find(pro => (pro.ProductIdShape == ProductShape.As || pro.ProductIdShape == ProductShape.Nenpinavi));
            if (asProduct == null)
            {
                return false;
            }

            //現在のデータをバックアップしておく
            string sourceFilePath = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA", "D00_BUKKEN.mdb");
            // If the install dir has no CGBK\DATA\D00_BUKKEN.mdb yet, there is nothing to back up
            // and this returns false.
            if (!System.IO.File.Exists(sourceFilePath))
            {
                return false;
            }

            //バックアップのファイル名の取得
            string bkupFileName = string.Format("D00_BUKKEN_BK{0}.mdb", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            // The copy sits next to the original, named with a 14-digit yyyyMMddHHmmss stamp, so
            // backups made in different seconds do not collide.
            string backupFilePath = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA", bkupFileName);
            // A failed copy returns false and skips the log line, so the log only names backups
            // that were made.
            if (!await File.CopyFile(sourceFilePath, backupFilePath))
            {
                return false;
            }
            Log.InstallStep(string.Format("インストール先の「D00_BUKKEN.mdb」をバックアップ「{0}」", bkupFileName));
           
            return true;
        }

        /// <summary>
        /// AD1のいつも案件コピーtoプロダクトインストール
        /// </summary>
        /// <param name="installProductList">インストール対象のプロダクトのサエット</param>
        /// <param name="overwritePaths">引継ぎ対象のパスがかかれたフルパス</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> CopyInstalledAD1Data(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            if (overwritePaths == null)
            {
                return false;
            }
            // The ad section holds the three AD1 source paths; without it there is nothing to
            // copy.
            if (overwritePaths.ad == null)
            {
                return false;
            }
            // The destination is the As or Nenpinavi install dir; the first match is used.
            InstallProduct? asProduct = installProductList.Find(p => (p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi));
            if(asProduct == null)
            {
                return false;
            }

            // The three sources are independent. Each non-empty path triggers only its own copy
            // below, in the fixed order setting, bukken, bukkenSkip.
            bool existsOldSetting = !string.IsNullOrEmpty(overwritePaths.ad.setting);
            bool existsOldBukken = !string.IsNullOrEmpty(overwritePaths.ad.bukken);
            bool existsOldBukkenSkip = !string.IsNullOrEmpty(overwritePaths.ad.bukkenSkip);
            if (existsOldSetting)
            {
                Log.AD1SettingCopyStart();
                // All three setting copies read from the same overwritePaths.ad.setting source
                // into the same install dir. This block has no Install.Step++ of its own.
                await Install.CopyAD1Setting(asProduct.installTargetDir, overwritePaths.ad.setting);
                await Install.CopyAD1BukkenSysSetting(asProduct.installTargetDir, overwritePaths.ad.setting);
                await Install.CopyAD1Reflest(asProduct.installTargetDir, overwritePaths.ad.setting);
                Log.AD1SettingCopyEnd();
            }
            if (existsOldBukken)
            {
                // This one step matches the +1 that CountInstallAllStepTaskAsync adds when
                // ad.bukken is set.
                Install.Step++;
                Log.AD1BukkenCopyStart();
                // bukken data goes into CGBK\DATA, while bukkenSkip data below goes into the
                // top-level DATA folder.
                string moveBukkenDir = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA");
                await File.CopyDirectoryTaskAsyncProgress(overwritePaths.ad.bukken, moveBukkenDir, null, null);
                Log.AD1BukkenCopyEnd();
            }
            if (existsOldBukkenSkip)
            {
                // This one step matches the +1 counted in advance for ad.bukkenSkip.
                Install.Step++;
                Log.AD1BukkenSkipCopyStart();
                string moveBukkenSkipDir = Path.Combine(asProduct.installTargetDir, "DATA");
                await File.CopyDirectoryTaskAsyncProgress(overwritePaths.ad.bukkenSkip, moveBukkenSkipDir, null, null);
                Log.AD1BukkenSkipCopyEnd();
            }

            // True only says the AD1 section and the product were found; the copy results are not
            // checked.
            return true;
        }

        /// <summary>
        /// 個別製品インストール（プロダクトに紐づいたデータのインストール）
        /// </summary>
        /// <param name="productShape">プロダクト</param>
        /// <param name="installProductList">製品のインストールデータの一覧</param>
        /// <returns>true成功。false失敗</returns>
        public async Task<bool> ResourceInstallStart(ProductShape productShape, List<InstallProduct> installProductList)
        {
            EnableInputCtrl(false);
            
            //インストールする製品データがなかったらインストールしない
            if (installProductList == null)
            {
                return false;
            }
            //デバックモードかどうか
            Config.CheckDebugMode();
            EnableInputCtrl(false);
            // Progress starts from zero before InitInstallAll resets Install.Step and attaches the
            // progress handlers.
            PercentageText.Text = "0%";

            // InitInstallAll must come before any extraction. Otherwise the progress handlers are
            // not attached, and Install.Step and the error cache keep values from an earlier run.
            InitInstallAll();
            //最大ステップ数の取得
            InstallDataCountMax = installProductList.Sum(pro => pro.dataList?.Sum(data => data.dataPath.Count()) ?? 0);

            //インストール先の作成
            CreateInstallDirs(installProductList);

            //インストール先の非定型ファイルの削除（バックアップ処理含む）
            await CleanUpInstallDir(productShape, installProductList);

            // Only products that had a dataList and extracted without failing are collected; they
            // go to the Finish page.
            List<InstallProduct> installedProductList = new();

            //解凍処理の実行
            foreach (InstallProduct info in installProductList)
            {
                if (info.dataList != null)
                {
                    // This path extracts straight into each target dir with
                    // Install.ExtractTaskAsync. It has no download, Installation check, carry-over
                    // or version grouping step.
                    if (!await Install.ExtractTaskAsync(info, info.installTargetDir))
                    {
                        // The first failure shows the error page and skips the remaining products,
                        // registration and TermInstallAll. DispErrorPage runs its own closing
                        // steps instead.
                        DispErrorPage(info.ProductIdShape, InstallMode.Non);
                        return false;
                    }
                    installedProductList.Add(info);
                }

            }

            // Registration happens once for the whole list. With localDataList null,
            // SaveInstalledMaintenanceLimit returns false without saving anything.
            await RegInstallProductInfo(productShape, installProductList, InstallMode.Non, null, OptionInstall.Non);

            //インストール後の非定型処理
            await SuccessEndProc();

            //インストールの終了処理
            TermInstallAll();

            //インストール完了ページを表示するか
            if (this.IsDispFinishPage)
            {
                // The Finish page lists only the one product this call installed.
                List<ProductShape> installedProductShapeList = new();
                installedProductShapeList.Add(productShape);
                DispFinishPage(installedProductShapeList, installedProductList);
            }
            else
            {                
                // When no Finish page is wanted, the close event is raised at once, after
                // TermInstallAll has already run.
                OnClosePageNavigated();
            }

            return true;
        }

        /// <summary>
        /// オフラインインストール時の動作
        /// </summary>
        /// <param name="dataList">残メンテ情報を格納したリスト</param>
        /// <param name="installProductShapeList">製品</param>
        /// <param name="installProductList">インストールに必要なデータ一覧</param>
        /// <param name="overwritePaths">旧製品の引継ぎしたいファイル又はフォルダのパス</param>
        /// <returns>true成功。false失敗</returns>
        public async Task<bool> OfflineInstallStart(List<LocalInstallData> dataList, List<ProductShape> installProductShapeList, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // An offline install is a full InstallAllDataTaskAsync run in New mode with no option.
            // The offline maintenance data is passed through as localDataList.
            return await InstallAllDataTaskAsync(installProductShapeList, installProductList, overwritePaths, InstallMode.New, dataList, OptionInstall.Non);
        }


        /// <summary>
        /// インストール先の作成
        /// </summary>
        /// <param name="installProductList">インストールするリスト</param>
        public void CreateInstallDirs(List<InstallProduct> installProductList)
        {
            foreach (InstallProduct info in installProductList)
            {
                // Each product's target dir is created, including any duplicates in the list.
                File.CreateDir(info.installTargetDir);
            }
        }

        /// <summary>
        /// インストールの終了処理
        /// </summary>
        private async Task<bool> CallFinalDisposal(List<InstallProduct> installedProductList)
        {
            // When the list has no As or Nenpinavi product, there is nothing to run, so this
            // counts as success.
            InstallProduct? asPro = installedProductList.Find(p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi);
            if (asPro == null)
            {
                return true;
            }
            // The module is looked for inside the product's app subfolder of its install dir.
            string asAppDir = Path.Combine(asPro.installTargetDir, Config.InstallAppDirName(asPro.ProductIdShape));

            //フルバージョンだと、AdjustInstall.exe 
            string path = Path.Combine(asAppDir, "AdjustInstall.exe");
            // AdjustInstall.exe is used when it exists. Otherwise the MergeBuhinIni.exe path is
            // chosen without a check that it exists, and Install.CallModule handles that case.
            if (!System.IO.File.Exists(path))
            {
                //Basicだと、MergeBuhinIni.exe
                path = Path.Combine(asAppDir, "MergeBuhinIni.exe");
            }

            // The install fails or succeeds with the result of the module call.
            return await Install.CallModule(path);

        }

        /// <summary>
        /// インストール成功後の非定型処理
        /// </summary>
        public virtual async Task SuccessEndProc()
        {

        }

        /// <summary>
        /// インストール先のお掃除
        /// </summary>
        /// <param name="installProductList">お掃除するプロダクト一覧</param>
        private async Task CleanUpInstallDir(ProductShape poductShape, List<InstallProduct> installProductList)
        {
            // Only the product named by poductShape is cleaned, and only the first entry with that
            // shape.
            if (installProductList == null)
            {
                return;
            }
            //引数の製品のみをお掃除する
            InstallProduct findPro = installProductList.Find(p => p.ProductIdShape == poductShape);
            if (findPro == null)
            {
                return;
            }
            // Only the cleanup under that product's install dir is awaited; the other entries'
            // dirs are not touched.
            await Zip.CleanUpTmpFileTaskAsync(findPro.installTargetDir);
        }

        /// <summary>
        /// 製品インストール後に残メンテを保存
        /// </summary>
        /// <param name="installTargetDir">インストール先</param>
        /// <param name="productShape">インストールする製品</param>
        /// <param name="localDataList">残メンテを所持した製品一覧</param>
        private static bool SaveInstalledMaintenanceLimit(string installTargetDir, ProductShape productShape, List<LocalInstallData> localDataList)
        {
            // Online installs pass null here, so nothing is saved and this returns false.
            if (localDataList == null)
            {
                return false;
            }
            // The maintenance entry is matched by product shape, and the first match is used.
            LocalInstallData localData = localDataList.Find(data => (data.shape == productShape));
            if (localData == null)
            {
                return false;
            }
            // The limit is saved into the main program's install dir for this product.
            return Config.SaveMaintenanceLimit(localData.MaintenanceLimit, installTargetDir, productShape);
        }

        //リンクドメインの設定
        protected virtual void AddNewReleaseNoteLink(Hyperlink link)
        {
        }

        //更新内容のハイパーリンク作成
        protected void MakeNewReleaseNoteLink(List<ProductShape> installProductShapeList, List<ReleaseNoteData> releaseNoteDataList)
        {
            // One link is built per product that has release-note data with a non-blank path, in
            // the order of installProductShapeList.
            foreach (ProductShape shape in installProductShapeList)
            {
                ReleaseNoteData? data = releaseNoteDataList.Find(d => d.ProductIdShape == shape);
                if (data == null)
                {
                    continue;
                }

                if (System.String.IsNullOrWhiteSpace(data.path))
                {
                    continue;
                }

                Hyperlink link = new Hyperlink();
                // new Uri(string) throws for a string that is not a valid absolute URI, and
                // nothing here catches that.
                link.NavigateUri = new Uri(data.path);
                link.Inlines.Add(data.text);
                // Clicks go to hyperlinkReleaseNote_RequestNavigate, which opens the URI outside
                // the page.
                link.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(hyperlinkReleaseNote_RequestNavigate);

                // The base class does nothing with the link; a derived page's override decides
                // where it is shown.
                AddNewReleaseNoteLink(link);
            }
        }

        /// <summary>
        /// デザイナーの起動権限の設定
        /// </summary>
        /// <param name="activationType">起動権限</param>
        /// <param name="installMode">インストールモード</param>
        /// <returns>true成功。false失敗</returns>
        private bool ResotrDesignerActivationType(string activationType, InstallMode installMode)
        {
            // The activation type is only written back after an Update install, the same mode in
            // which BackupDesignerActivationType reads it.
            if (installMode != InstallMode.Update)
            {
                return false;
            }
            // Only the value "USB", in any letter case, is written back. Any other saved value,
            // including the empty string left after a failed read, is not restored.
            if (String.Compare(activationType, "USB", true) != 0)
            {
                return false;
            }
            return Config.RegDesignerActivationType(activationType);
        }

        /// <summary>
        /// デザイナーの起動権限を保存する
        /// </summary>
        /// <param name="activationType">起動権限</param>
        /// <param name="installMode">インストールモード</param>
        /// <returns>true成功。false失敗</returns>
        private bool BackupDesignerActivationType(out string activationType, InstallMode installMode)
        {
            // The value starts empty, so a caller that ignores the result still gets a string that
            // ResotrDesignerActivationType will refuse.
            activationType = string.Empty;
            if (installMode != InstallMode.Update)
            {
                return false;
            }
            // The activation type is read before extraction, so the value the old install held is
            // what gets restored afterwards.
            return Config.ReadDesignerActivationType(out activationType);
        }

        /// <summary>
        /// 旧製品のファイルを引き継いだりバックアップする
        /// </summary>
        /// <param name="productShape"></param>
        /// <param name="installProductList"></param>
        /// <param name="overwritePaths"></param>
        /// <param name="optionType"></param>
        /// <returns></returns>
        private async Task<bool> CopyOldProductFileTaskAsync(ProductShape productShape, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // CopyTimeCheck measures only this carry-over stage; DispFinishPage logs it as the
            // environment carry-over time.
            Install.CopyTimeCheck.Start();
            //製品ごとの引継設定
            switch (productShape)
            {
                // As and Nenpinavi share one path. The mdb backup runs first, then the AD1 copies,
                // and neither result stops the other.
                case ProductShape.As:
                case ProductShape.Nenpinavi:
                    await CopyInstalledData(installProductList);
                    await CopyInstalledAD1Data(installProductList, overwritePaths);
                    break;
                case ProductShape.Flesty:
                    //みつもりフレスティのデータを引き継ぐ
                    await CopyInstalledOldFlestyData(installProductList, overwritePaths);
                    break;
                case ProductShape.Designer:
                    //プレマジの手動アンインストールの環境引継ぎ
                    await CopyInstalledPremagiData(installProductList, overwritePaths);
                    break;
                case ProductShape.Reform:
                case ProductShape.MyHomePalette:
                    //リフォーム・マイホームパレットの手動アンインストールの環境引継ぎ
                    await CopyInstalledOldMyhomePaletteData(installProductList, overwritePaths, optionType);
                    break;

                // Other product shapes have no carry-over step, so the result depends only on
                // errors logged earlier in the run.
                default:
                    break;
            }
            Install.CopyTimeCheck.Stop();
            // The copy helpers' own results are not used. Success means that Log reports no error
            // at all, including errors logged before this stage.
            return !Log.ErrorExists();
        }

        /// <summary>
        /// インストールファイルをダウンロードする
        /// </summary>
        /// <param name="installProductList">ダウンロード対象</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> DownloadInstallFileTaskAsync(List<InstallProduct> installProductList)
        {
            // In offline mode there is nothing to download, so this counts as success.
            if (Offline.OfflineMode)
            {
                return true;
            }

            Log.InstallStep("全てのインストールデータ（ZIPファイル）のダウンロードを開始");

            //インストールファイルのダウンロード
            foreach (InstallProduct info in installProductList)
            {
                if (info.dataList != null)
                {
                    // The first product whose download fails stops the loop; products after it are
                    // not downloaded.
                    if (!await Install.DownloadResumeTaskAsync(info))
                    {
                        return false;
                    }
                }
            }

            Log.InstallStep("全てのインストールデータ（ZIPファイル）のダウンロードを完了");
            return true;
        }

        /// <summary>
        /// Installation.exeをダウンロードして実行チェックする
        /// </summary>
        /// <param name="installProductList">チェック対象</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> DownloadAndCheckInstallationTaskAsync(List<InstallProduct> installProductList)
        {
            // In offline mode the Installation.exe check is skipped and counts as passed.
            if (Offline.OfflineMode)
            {
                return true;
            }

            Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを開始");
            //インストールファイルのダウンロード
            foreach (InstallProduct info in installProductList)
            {
                if (info.dataList != null)
                {
                    // The first product that fails the check stops the loop and the whole product
                    // install.
                    if (!await Install.DownloadAndCheckSecurityInstallation(info))
                    {
                        return false;
                    }
                }
            }

            Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを完了");
            return true;
        }


        /// <summary>
        /// インストールファイルを解凍する
        /// </summary>
        /// <param name="installProductList">解凍対象</param>
        /// <returns>true成功。false失敗</returns>
        private async Task<bool> ExtractInstallFileTaskAsync(List<InstallProduct> installProductList)
        {
            //プログラムの解凍処理
            foreach (InstallProduct info in installProductList)
            {
                if (info.dataList != null)
                {
                    // The dictionary Config builds for this product and target dir goes along with
                    // the extraction, so each product has its own list.
                    Dictionary<string, string> dicIgnoreList = Config.GetOverWriteIgnoreList(info.ProductIdShape, info.installTargetDir);
                    // The first failed extraction stops the loop, and the rest of this version
                    // group is not extracted.
                    if (!await Install.ExtractResumeTaskAsync(info, info.installTargetDir, dicIgnoreList))
                    {
                        return false;
                    }
                }
                
            }
            return true;
        }

        /// <summary>
        /// インストール情報のレジストリ登録
        /// </summary>
        /// <param name="productShape">製品インストール名</param>
        /// <param name="installProductList">インストール対象一覧</param>
        /// <param name="installMode">新規インストールか</param>
        /// <param name="localDataList">オフラインの場合に残メンテ情報を格納したリスト</param>
        private async Task RegInstallProductInfo(ProductShape productShape, List<InstallProduct> installProductList, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            //メインプログラムのインストール先の取得
            DataShape mainDataShape = Config.GetMainProgramDataShape(productShape);
            // The main program entry is the one whose DataIdShape matches the product's main data
            // shape. When a version group has no such entry, only the product info list is saved.
            InstallProduct mainInstall = installProductList.Find(p => p.DataIdShape == mainDataShape);
            
            if (mainInstall != null)
            {
                // On Update the install path and the Windows uninstall entry stay as they are; New
                // and Non register both again.
                if(installMode != InstallMode.Update)
                {
                    //パスの設定
                    Config.RegInstallTargetDir(mainInstall.installTargetDir, productShape);

                    //Windowsのアプリケーションアンインストールに登録
                    Install.RegInstallInfoToWindows(mainInstall.installTargetDir, mainInstall, installMode);
                }

                //残メンテ更新データ
                SaveInstalledMaintenanceLimit(mainInstall.installTargetDir, productShape, localDataList);

                //インストールデータの取得と設定情報
                InstallerData installerData = MakeInstallerData(Offline.OfflineMode, productShape, optionType);
                // The installer data records online or offline and, for Reform or MyHomePalette
                // only, the install option.
                Config.SaveInstallerData(mainInstall.installTargetDir, productShape, installerData);

                //オフラインの場合はサイレントインストールモジュールのコピーも必要
                if (Offline.OfflineMode)
                {
                    // Offline installs also copy the silent-install module files into the main
                    // install dir.
                    await CopySilentInstallModlue(mainInstall.installTargetDir, productShape);
                }
            }

            // The list passed in is saved for this product. InstallProductTaskAsync passes one
            // version group at a time, so this runs once per group.
            Config.SaveInstalledProductInfo(installProductList, productShape);
        }

        /// <summary>
        /// バージョンのテキストから数値情報を取得する
        /// </summary>
        /// <param name="verText"></param>
        /// <returns></returns>
        private bool GetNumValueFromVersionText(out int verNumValue, String verText)
        {
            // The dots are dropped and the digits joined, so "1.2.10" becomes 1210 and "1.10"
            // becomes 110. The sort only uses this to test whether a version parses; the order
            // comes from Config.
            String[] texts = verText.Split('.');
            StringBuilder builder = new StringBuilder();
            foreach (String text in texts)
            {
                builder.Append(text);
            }
            // A part that is not a digit, or a string whose digits overflow int, makes TryParse
            // fail and the version counts as unparsable.
            return int.TryParse(builder.ToString(), out verNumValue);
        }

        /// <summary>
        /// バージョン一覧のバージョン順を作成
        /// </summary>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        List<String> MakeVersionTextList(List<InstallProduct> installProductList)
        {
            List<String> verTextList = new List<String>();

            // Every data entry of every product adds its installVer once; products with a null
            // dataList add nothing.
            installProductList.ForEach(d => d.dataList?.ForEach(p =>
            {
                if (!verTextList.Exists(v => v == p.installVer))
                {
                    verTextList.Add(p.installVer);
                }
            })
            );
            // Two unparsable versions compare equal, and an unparsable one sorts after any
            // parsable one. Otherwise equal versions give 0, and if Config.IsNewVer(t1, t2) is
            // true, t1 is placed after t2.
            verTextList.Sort((t1, t2) => {
                int verNum1;
                bool parsed1 = GetNumValueFromVersionText(out verNum1, t1);
                int verNum2;
                bool parsed2 = GetNumValueFromVersionText(out verNum2, t2);
                if (!parsed1 && !parsed2)
                {
                    return 0;
                }
                if (!parsed1)
                {
                    return 1;
                }
                if (!parsed2)
                {
                    return -1;
                }
                return Config.IsSameVer(t1, t2) ? 0 : (Config.IsNewVer(t1, t2) ? 1 : -1);
            });
            return verTextList;
        }

        /// <summary>
        /// データＩＤ一覧のＩＤ順を作成
        /// </summary>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        List<int> MakeDataIdList(List<InstallProduct> installProductList)
        {
            // Duplicate ids are kept here and removed by Distinct in
            // SortDataIdOrderInstallProductList.
            List<int> dataIdList = installProductList.Select(d => d.dataId).ToList();
            dataIdList.Sort();
            return dataIdList;
        }

        /// <summary>
        /// インストール製品にID順に並んだのリストを作る
        /// </summary>
        ///<param name="dataIdList"></param>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        List<InstallProduct> SortDataIdOrderInstallProductList(List<int> dataIdList, List<InstallProduct> installProductList)
        {
            List<InstallProduct> dataIdInstallProductList = new List<InstallProduct>();

            // Distinct keeps the ascending order, and FindAll keeps the original order among
            // entries with the same id. For example, ids 3, 1, 3 become every id-1 entry followed
            // by both id-3 entries.
            dataIdList.Distinct().ToList().ForEach(id => {
                dataIdInstallProductList.AddRange(installProductList.FindAll(d => d.dataId == id));
            });
            return dataIdInstallProductList;
        }
        /// <summary>
        /// データリストにデータを分割する
        /// </summary>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        List<InstallProduct> SplitDataListInstallProductList(List<InstallProduct> installProductList)
        {
            List<InstallProduct> splitDataListInstallProductList = new List<InstallProduct>();

            // Each data entry becomes its own InstallProduct with a one-item dataList. A product
            // with entries for versions 1.1 and 1.2 turns into two items; a product with a null
            // dataList is dropped.
            installProductList.ForEach(d => d.dataList?.ForEach(p =>
            {
                InstallProduct installProduct = new InstallProduct(d);
                installProduct.dataList.Clear();
                installProduct.dataList.Add(p);
                splitDataListInstallProductList.Add(installProduct);
            })
            );
            return splitDataListInstallProductList;
        }


        //ソートされた順のインストール製品並びで、バージョン別に製品をリストに分ける
        //[ver.1.1 にID1(1123),ID2(1130)] [ver.1.2 にID1(1130),ID2(1212)] みたいに分ける
        List<List<InstallProduct>> SortVerGroupInstallProductList(List<String> verTextList, List<InstallProduct> installProductList)
        {
            List<List<InstallProduct>> verInstallProductList = new List<List<InstallProduct>>();

            verTextList.ForEach(v =>
            {
                // The version of an item is read from its first data entry, which after splitting
                // is its only one. Items keep their data-id order inside each group.
                verInstallProductList.Add(installProductList.Where(d => d.dataList?[0]?.installVer == v).ToList());
            });

            return verInstallProductList;
        }


        //ID順番にソートされた順を、バージョン順に変換する。もともと[ID1(ver1.1),ID2(ver1.1),ID1(ver1.2),ID2(ver1.2)]っていうリストでもちゃんとIDごとのバージョン順を考慮する。
        //戻り値[ver.1.1 にID1(1123),ID2(1130)] [ver.1.2 にID1(1130),ID2(1212)] みたいに作りたい
        void SortIdGroupVerOrderToVerGroupIdOrderInstallProductList(out List<List<InstallProduct>> verInstallProductList, List<InstallProduct> installProductList)
        {

            try
            {
                // The ordering steps run in this sequence: versions, ids, sort by id, split per
                // data entry, then group by version.
                Log.InstallStep("インストール順番の並び替え開始");

                //バージョン順に並んだのリストを作る
                List<String> verTextList = MakeVersionTextList(installProductList);

                //データＩＤ順に並んだのリストを作る
                List<int> dataIdList = MakeDataIdList(installProductList);

                // The id order must be fixed before splitting, so that within each version group
                // the items come out in ascending data id.
                List<InstallProduct> dataIdInstallProductList = SortDataIdOrderInstallProductList(dataIdList, installProductList);

                List<InstallProduct> splitDataListInstallProductList = SplitDataListInstallProductList(dataIdInstallProductList);

                verInstallProductList = SortVerGroupInstallProductList(verTextList, splitDataListInstallProductList);

                Log.InstallStep("インストール順番の並び替え終了");
            }
            catch (Exception e)
            {
                // If any step throws, a single group holding the unsplit list is used, so the
                // install still goes ahead in the original order.
                verInstallProductList = new List<List<InstallProduct>>();
                verInstallProductList.Add(installProductList);
                Log.InstallStep(e.Message, true);
            }
        }

        /// <summary>
        /// プロダクトのインストールタスク
        /// </summary>
        /// <param name="productShape">プロダクト</param>
        /// <param name="installProductList">リソースインストール</param>
        /// <returns>true成功。false失敗</returns>
        /// <param name="localDataList">オフラインの場合に残メンテ</param>
        public async Task<bool> InstallProductTaskAsync(ProductShape productShape, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            //インストール先の作成
            CreateInstallDirs(installProductList);

            //インストール先の非定型ファイルの削除（バックアップ処理含む）
            await CleanUpInstallDir(productShape, installProductList);

            //インストール先の削除でエラーがダイアログとかでたら終了
            if (Log.ErrorExists())
            {
                // An error logged during cleanup stops this product before anything is downloaded
                // or copied.
                return false;
            }

            //残メンテ引き継ぎするのでインストール対象のInstallation.exeを実行する
            if (!await DownloadAndCheckInstallationTaskAsync(installProductList))
            {
                // The Installation.exe check runs before carry-over and download, so a failed
                // check leaves the old data and archives untouched.
                return false;
            }

            //旧製品のファイルを引き継いだりする
            if (installMode == InstallMode.New)
            {
                // Old product data is carried over only on a New install. A carry-over stage that
                // logged any error stops the product here.
                if (!await CopyOldProductFileTaskAsync(productShape, installProductList, overwritePaths, optionType))
                {
                    return false;
                }
            }
        
            //インストールファイルのダウンロード
            if (!await DownloadInstallFileTaskAsync(installProductList))
            {
                // All archives of this product are downloaded before any of them is extracted.
                return false;
            }

            //デザイナーのアクティベートタイプを記憶
            string designerActivationType = null;
            if (productShape == ProductShape.Designer)
            {
                // The result is ignored. On failure the value stays empty, and the later restore
                // then refuses it.
                this.BackupDesignerActivationType(out designerActivationType, installMode);
            }

            //A'sのアップデートインストールの際に、バックアップに必要なファイルの取得
            if (productShape == ProductShape.As)
            {
                // The backup runs only for ProductShape.As, though the helpers also match
                // Nenpinavi. Any error logged up to this point stops the install.
                await BackupAsUserData(installProductList);
                //エラーが出てたらインストールしないで終了
                if (Log.ErrorExists())
                {
                    return false;
                }
            }

            List<List<InstallProduct>> VerInstallProductList;
            // The result is a list of groups of split items, one group per version, oldest first
            // by the sort's comparator.
            SortIdGroupVerOrderToVerGroupIdOrderInstallProductList(out VerInstallProductList, installProductList);

            // Each version group is extracted and registered in turn, so older versions are laid
            // down before newer ones over the same folders.
            for (int i = 0; i < VerInstallProductList.Count; i++)
            {
                List<InstallProduct> installProducts = VerInstallProductList[i];
                if (!await ExtractInstallFileTaskAsync(installProducts))
                {
                    return false;
                }
                // The post-install steps run only once, after the last group has been extracted
                // and before that group is registered.
                if(i == VerInstallProductList.Count - 1)
                {
                    //デザイナーのアクティベートタイプを戻す
                    if (productShape == ProductShape.Designer)
                    {
                        // The restore result does not affect the install outcome.
                        this.ResotrDesignerActivationType(designerActivationType, installMode);
                    }

                    //A'sのコピーサブモジュール
                    if (!await CallFinalDisposal(installProductList))
                    {
                        // The module is given the full product list, not just the last group, so
                        // it finds the As product whatever version group it was in.
                        return false;
                    }
                }
               

                // Each group registers its own subset, so the product info saved last is that of
                // the newest version group.
                await RegInstallProductInfo(productShape, installProducts, installMode, localDataList, optionType);
            }

            // The product counts as installed only when Log reports no error at all during its
            // run.
            return !Log.ErrorExists();
        }

        /// <summary>
        /// 全体でインストールするステップ数をカウント
        /// 進捗に利用するので実際と多めか少なめになっても問題ないが、実際より完了までが少ないと100%がカンストする
        /// </summary>
        /// <param name="installProductList">インストールする製品一覧</param>
        /// <param name="overwritePaths"></param>
        /// <param name="installMode"></param>
        /// <returns>インストールする全体のステップ数</returns>
        private async Task<int> CountInstallAllStepTaskAsync(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode)
        {
            //プログラムで×2
            //ダウンロードと解凍の分
            int countMax = installProductList.Sum(pro => pro.dataList?.Sum(data => data.dataPath.Count()) ?? 0) * 2;

            //インストールモードによって動作が変わる場所
            if (installMode == InstallMode.New)
            {
                //新規インストールのとき
                //Adesigner
                if (installProductList.Find(p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi) != null)
                {
                    //AD1の設定ファイルコピー
                    if (!string.IsNullOrEmpty(overwritePaths.ad.setting))
                    {                        
                        // Download and extraction count two steps per dataPath entry, so products
                        // with 3 and 2 entries give (3+2)*2 = 10. On New installs, the setting
                        // copy adds one step per AD1SettingDir name, bukken and bukkenSkip add 1
                        // each, and Designer carry-over adds 4.
                        countMax += Enum.GetNames(typeof(AD1SettingDir)).Count();
                    }
                    //案件ファイル残し
                    if (!string.IsNullOrEmpty(overwritePaths.ad.bukken))
                    {
                        countMax += 1;
                    }
                    if (!string.IsNullOrEmpty(overwritePaths.ad.bukkenSkip))
                    {
                        countMax += 1;
                    }
                }
                //プレマジ環境の引き継ぎ
                string[] arrayDirName;
                string installTargetDir;
                // The same helper that CopyInstalledPremagiData uses decides here, so the counted
                // folders match the folders later copied.
                if (GetTakeOverPremagiInfo(out arrayDirName, out installTargetDir, installProductList, overwritePaths))
                {
                    countMax += arrayDirName.Length;
                }
            }

            //バックアップ処理
            if ((await GetBackupAsUserDataListTaskAsync(installProductList)) != null)
            {
                // The backup step is counted in any install mode whenever the list helper returns
                // files. It matches the single Install.Step++ in BackupAsUserData.
                countMax += 1;
            }
            // A total that is too small lets the percentage pass 100, and one that is too large
            // leaves it short until DispFinishPage forces 100%.
            return countMax;
        }

        /// <summary>
        /// 製品インストールタスクの開始処理
        /// </summary>
        private void InitInstallAll()
        {
            // The cached errors are cleared so that the later Log.ErrorExists checks only see
            // errors from this run.
            Log.ClearCashError();
            //スリープにならないようにする
            WinCtrl.DeterWindowsSleepON();

            //インストールのステップ数の初期化
            Install.Step = 0;
            // These handlers stay attached until TermInstallAll removes them. Calling
            // InitInstallAll twice without TermInstallAll would attach them twice and update the
            // texts twice per event.
            Install.OnDownloadProgressChanged += DonwloadProgressChanged;
            Install.OnAnalyseProgressChanged += AnalyseProgressChanged;
            Install.OnExtractProgressChanged += ExtractProgressChanged;
            File.OnCopyProgressChanged += CopyProgressChanged;

            //ログファイルの大きさを変える
            Log.InstallStart();

            // InstallTimeCheck runs until TermInstallAll stops it, and its total is logged there
            // and in DispFinishPage.
            Install.InstallTimeCheck.Start();
        }

        /// <summary>
        /// 製品インストールタスクの終了処理
        /// </summary>
        private void TermInstallAll()
        {
            //デザイナーと契約書の終了処理
            EndInstall();

            //スリープOFF
            WinCtrl.DeterWindowsSleepOFF();

            //進捗イベントを外す
            Install.OnDownloadProgressChanged -= DonwloadProgressChanged;
            // The progress handlers are removed in the same set they were added in InitInstallAll,
            // so later events from Install or File no longer touch this page.
            Install.OnAnalyseProgressChanged -= AnalyseProgressChanged;
            Install.OnExtractProgressChanged -= ExtractProgressChanged;
            File.OnCopyProgressChanged -= CopyProgressChanged;

            // Input comes back only after EndInstall and the handler removal, so the user cannot
            // act while progress events still arrive.
            EnableInputCtrl(true);

            Install.InstallTimeCheck.Stop();

            // The total elapsed time is passed as text to Log.InstallEnd.
            Log.InstallEnd(Install.InstallTimeToString());
        }

        /// <summary>
        /// インストール製品のタスクを実行
        /// </summary>
        /// <param name="installProductShapeList">全体でインストールする製品一覧</param>
        /// <param name="installProductList">全体のインストールデータ</param>
        /// <param name="overwritePaths">引継ぎするデータ</param>
        /// <param name="installMode">新規か更新か</param>
        /// <param name="localDataList">オフラインの場合に残るメンテ情報</param>
        /// <returns>true成功。false失敗</returns>
        public async Task<bool> InstallAllDataTaskAsync(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            // A null list returns before the controls are disabled or any state is reset.
            if (installProductList == null)
            {
                return false;
            }
            EnableInputCtrl(false);
            // This text shows until the first progress event replaces it, which can take a while
            // because the step count and release notes are fetched first.
            ProgressText.Text = "インストール準備中...";
            PercentageText.Text = "0%";

            // InitInstallAll must run before the step count is computed and any product starts,
            // because it resets Install.Step to 0.
            InitInstallAll();

            //最大ステップ数の取得
            InstallDataCountMax = await CountInstallAllStepTaskAsync(installProductList, overwritePaths, installMode);

            if (!Offline.OfflineMode)
            {
                // Release notes are only downloaded online; the links are built before installing,
                // so a derived page can show them during the install.
                List<ReleaseNoteData> releaseNoteDataList =  await Config.DownloadReleaseNotesTaskAsync();
                //ページリンクの作成
                MakeNewReleaseNoteLink(installProductShapeList, releaseNoteDataList);
            }

            //各プロダクトのインストール開始
            foreach (ProductShape productShape in installProductShapeList)
            {
                //該当する製品のみを抽出
                List<InstallProduct> productList = installProductList.FindAll(p => p.ProductIdShape == productShape);

                //一つの製品のインストールを開始
                if (!await InstallProductTaskAsync(productShape, productList, overwritePaths, installMode, localDataList, optionType))
                {
                    //失敗したら終了
                    DispErrorPage(productShape, installMode);
                    // The first failing product shows the error page and ends the run.
                    // DispErrorPage takes over the closing steps, and later products are not
                    // installed.
                    return false;
                }
            }

            //インストールの終了処理
            TermInstallAll();

            if (installMode == InstallMode.New)
            {
                //CPU情報のインストール(新規インストールのときのみ)
                if (!Offline.OfflineMode || InsMan.Cmn.Config.Enterprise == EnterpriseShape.ZALVALIX)
                {
                    // The CPU info step runs only on New installs, and only when online or when
                    // Config.Enterprise is EnterpriseShape.ZALVALIX.
                    CPUInfo.Install();
                }                
            }

            //完了ページの表示
            DispFinishPage(installProductShapeList, installProductList);

            return true;
        }

        /// <summary>
        /// サイレントインストールのコピー
        /// </summary>
        /// <param name="installTargetDir">インストール先のディレクトリ</param>
        /// <param name="productShape">プロダクト</param>
        /// <returns>true成功。false失敗</returns>
        public async Task<bool> CopySilentInstallModlue(string installTargetDir, ProductShape productShape)
        {

            // The source folder is <app base>\DATA\File\<enum name>, so ProductShape.Designer
            // reads from DATA\File\Designer.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string productName = Enum.GetName(typeof(ProductShape), productShape);
            await File.CopyDirectoryTaskAsync(Path.Combine(baseDir, "DATA", "File", productName), installTargetDir, null, null, false);
            // The result is always true, whatever the directory copy did.
            return true;
        }

        /// <summary>
        /// キューに保存するデータ
        /// </summary>
        /// <param name="offlineMode">オフラインか</param>
        /// <param name="productShape">インストールした製品</param>
        /// <returns>インストーラーの情報</returns>
        private InstallerData MakeInstallerData(bool offlineMode, ProductShape productShape, OptionInstall optionType)
        {
            // The option is kept only for MyHomePalette and Reform; every other product is saved
            // with OptionInstall.Non.
            OptionInstall option = OptionInstall.Non;

            if (productShape == ProductShape.MyHomePalette || productShape == ProductShape.Reform)
            {
                option = optionType;
            }
            else
            {
                option = OptionInstall.Non;
            }
            return new InstallerData { NetType = offlineMode == true ? NetConnectionType.Offline : NetConnectionType.Online, Option = option };
        }

        /// <summary>
        /// 全体の進捗割合の取得
        /// </summary>
        /// <param name="percentage">1プログラムの進捗割合</param>
        /// <param name="nowStep">今のステップ数</param>
        /// <param name="maxStep">最大のステップ数</param>
        /// <returns>全体の進捗割合</returns>
        private void ConvTotalPercentage(ref int percentage, int nowStep, int maxStep)
        {
            //一プログラムの割合
            double oneStepPer = 100.0 / maxStep;
            //現在のプログラムの現在の割合
            double nowStepPer = percentage == 0 ? 0 : (double)percentage / maxStep;
            //現時点の総進捗割合
            double sumPer = oneStepPer * (nowStep - 1);
            //現時点の総進捗割合
            percentage = (int)(sumPer + nowStepPer);
            // For example, maxStep 10, nowStep 3 and an item at 50% give 10 * 2 + 50 / 10 = 25.
            // Before the first Install.Step++, nowStep is 0, so the sum is negative and is clamped
            // to 0 here.
            if (percentage < 0)
            {
                percentage = 0;
            }
        }

        /// <summary>
        /// コピー状況を表示
        /// </summary>
        /// <param name="now">現在のコピーしたサイズ</param>
        /// <param name="max">今回コピーするサイズ</param>
        private void CopyProgressChanged(int now, int max)
        {
            //max以上にならないように
            if (max <= now)
            {
                // The copied amount is capped at max, so the per-item percentage never goes above
                // 100.
                now = max;
            }

            //一プログラムの進捗割合
            int percentage = max <= 0 ? 0 : (int)((double)now / (double)max * 100);
            // The per-item percentage is kept before ConvTotalPercentage overwrites percentage
            // with the overall value through ref.
            int programPer = percentage;

            //全プログラムの進捗割合
            ConvTotalPercentage(ref percentage, Install.Step, InstallDataCountMax);
            PercentageText.Text = string.Format("{0}%", percentage);

            StringBuilder builder = new StringBuilder();

            // Every copy progress event shows the same "backing up old environment" label,
            // whatever the copy is for.
            builder.Append("旧環境をバックアップ中...");
            builder.AppendFormat(" {0}% ({1}/{2})", programPer, Install.Step, InstallDataCountMax);

            ProgressText.Text = builder.ToString();
        }

        //製品別＋プログラム or 素材
        //ただの素材 Automagica 14 素材-マイテンプレート（3階
        //マイテンプレート
        //製品名 + 素材名 + 素材-マイテンプレート（3階）
        //プログラム名 + 素材名  + Automagica 17
        //製品ブランド名 + プログラム名 + 素材名  +
        private string MakeInstallingMessage(InstallProduct info)
        {
            StringBuilder builder = new StringBuilder();

            // The product is worked out from the data shape. Designer and MyHomePalette data show
            // only the item text, while other products get their product name first.
            ProductShape productShape = Config.GetProductShape(info.DataIdShape); 
            switch (productShape)
            {
                case ProductShape.Designer:
                case ProductShape.MyHomePalette:
                    break;
                default:
                    builder.Append(Config.ProductName(info.DataIdShape));
                    builder.Append(" ");
                    break;
            }
            // The message always ends with a trailing space after info.text.
            builder.Append(info.text);
            builder.Append(" ");
            return builder.ToString();
        }

        /// <summary>
        /// ユーザーデータの展開の進捗状況を表示
        /// </summary>
        /// <param name="sender">プロダクト</param>
        /// <param name="e">実際のコピー状況</param>
        /// <param name="nowCount">今の何個目が処理されているか</param>
        /// <param name="maxCount">全体の処理数</param>
        protected void ExtractProgressChanged(object sender, Ionic.Zip.ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info)
        {
            //一プログラムの進捗割合
            int percentage = maxCount <= 0 ? 0 : (int)((double)nowCount / (double)maxCount * 100);
            // The per-item percentage counts processed entries against maxCount, not bytes; a
            // maxCount of 0 or less shows 0.
            int programPer = percentage;

            //全プログラムの進捗割合
            ConvTotalPercentage(ref percentage, Install.Step, InstallDataCountMax);
            PercentageText.Text = string.Format("{0}%", percentage);

            StringBuilder builder = new StringBuilder();

            // The version is read from the first data entry, which for split items is their only
            // one.
            builder.AppendLine("バージョン：" + info.dataList[0]?.installVer);

            builder.AppendLine(MakeInstallingMessage(info));
            builder.Append("インストール中...");

            // The line shows the per-item percentage followed by the current step and the step
            // total, for example " 40% (3/10)".
            builder.AppendFormat(" {0}% ({1}/{2})", programPer, Install.Step, InstallDataCountMax);

            ProgressText.Text = builder.ToString();
        }

        /// <summary>
        /// ダウンロードの進捗状況を表示
        /// </summary>
        /// <param name="sender">プロダクト</param>
        /// <param name="downloadVer">ダウンロードするファイルのバージョン</param>
        /// <param name="e">今どれくらいダウンロードしているか</param>
        protected void DonwloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e, InstallProduct info, String downloadVer)
        {
            //一プログラムの進捗割合
            int percentage = e.ProgressPercentage;
            // The download percentage comes straight from the DownloadProgressChangedEventArgs and
            // is then scaled into the overall value.
            int programPer = percentage;

            //全プログラムの進捗割合
            ConvTotalPercentage(ref percentage, Install.Step, InstallDataCountMax);
            PercentageText.Text = string.Format("{0}%", percentage);

            StringBuilder builder = new StringBuilder();

            builder.AppendLine("バージョン：" + downloadVer);

            builder.AppendLine(MakeInstallingMessage(info));
            builder.Append("ダウンロード中...");

            builder.AppendFormat(" {0}% ({1}/{2})", programPer, Install.Step, InstallDataCountMax);

            ProgressText.Text = builder.ToString();
        }

        /// <summary>
        /// インストール情報解析の進捗状況を表示
        /// </summary>
        /// <param name="info">アナライズしているプロダクト</param>
        /// <param name="installVerText">インストールするバージョン</param>
        protected void AnalyseProgressChanged(InstallProduct info, String installVerText)
        {
            //全プログラムの進捗割合
            int percentage = 0;
            // The per-item share is zero during analysis, so the overall value shows only the
            // steps already completed.
            ConvTotalPercentage(ref percentage, Install.Step, InstallDataCountMax);
            PercentageText.Text = string.Format("{0}%", percentage);

            StringBuilder builder = new StringBuilder();

            builder.AppendLine("バージョン：" + installVerText);

            builder.AppendLine(MakeInstallingMessage(info));
            builder.Append("ダウンロードファイル確認中...");

            ProgressText.Text = builder.ToString();
        }


        /// <summary>
        /// 「次へ」ボタン押下イベントの初期化
        /// </summary>
        public void InitEvent()
        {
            // Every handler attached to OnNextPageNavigated is removed; the other events keep
            // theirs.
            OnNextPageNavigated = null;
        }

        /// <summary>
        /// 修復インストールされるプロダクト一覧の作成
        /// </summary>
        /// <param name="productShape">修復インストールする製品</param>
        /// <param name="liInfoList">ライセンス情報が格納されたリスト</param>
        /// <param name="mode">クイック、フルの修復インストール</param>
        /// <returns>true修復する。false修復しない</returns>
        public static async Task<List<InstallProduct>?> MakeRepairProductDataList(ProductShape productShape, List<LiInfo> liInfoList, RepairMode mode)
        {
            //ライセンスIDのロード
            int licenseId;
            // Without a stored license id for this product, nothing can be repaired, so this
            // returns null.
            if (!Config.LoadInstalledLicenseId(out licenseId, productShape, string.Empty))
            {
                return null;
            }

            //ライセンスIDに一致するライセンスを取得
            LiInfo? liInfo = liInfoList.Find(info => info.LicenseId == licenseId);
            // The stored id must match one of the given licenses; that license decides what
            // Install puts in the repair list.
            if (liInfo == null)
            {
                return null;
            }

            //インストール先のロード
            string installDir;
            // The repair reuses the registered install dir; when it cannot be read, this returns
            // null.
            if (!Config.ReadInstallTargetDir(out installDir, productShape))
            {
                return null;
            }

            //インストールしているプロダクトをロード
            List<InstallProduct> installedList;
            // The result of the load is not checked; installedList is passed on as it comes back.
            Config.LoadInstalledProductInfo(out installedList, installDir, productShape, true);

            //インストーラーコンフィグをネットからダウンロード
            InstallProductConfig iConfig = new();
            // The installer config is downloaded using the product enum value as its id.
            InstallProduct installConfig = await iConfig.DownloadInstallConfigTaskAsync((int)productShape);

            //修復したい製品のみでリストを作成
            List<InstallProduct> productList = new List<InstallProduct>();
            // Install fills productList from the downloaded config, the license and the installed
            // list.
            Install.GetRepairProductDataList(ref productList, installConfig, liInfo, installedList);

            //クイック修復（最新のバージョンに入れ替えるだけ）の場合にはプログラムのみを修復対象とする
            if (mode == RepairMode.Program)
            {
                // In RepairMode.Program only program data is repaired; every other data entry is
                // removed from the list.
                productList.RemoveAll(p => !Config.IsProgramData(p.DataIdShape));
            }

            //インストールパスを修復で上書して大丈夫か
            foreach (InstallProduct data in productList)
            {
                // Every entry is pointed at the registered install dir, so the repair overwrites
                // the existing install in place.
                data.installTargetDir = installDir;
            }

            Log.InstallStep(string.Format("{0}へを{1}をライセンスID「{2}」の設定で修復インストールを選択", installDir, Config.GetProductName(productShape), liInfo.LicenseId));
            return productList;
        }

        public void hyperlinkReleaseNote_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Log.InstallStep("更新内容を開く");
            try
            {
                // The link's absolute URI is handed to Process.Start to open it outside the
                // installer.
                System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception err)
            {
                // A failure to open the link is only logged, and the install page carries on.
                Log.InstallStep(err.Message);
            }
            // Marking the event handled keeps the page's navigation host from also trying to
            // navigate to the URI.
            e.Handled = true;
        }
    }
}
