/*
 * Runs a differential update for one product shape when this install page loads. If
 * AutoUpdateInfoList is null, it calls EnableInputCtrl(false), receives the update list through
 * Pipe, and waits for the process UpdateModlueProcessId to exit. Otherwise it works on a copy of
 * the supplied list. Both paths add installable PR contents for the first entry's target directory
 * and then start InstallAllDataTaskAsync in update mode. IsInstallNow reads the progress ring's
 * active state, which EnableInputCtrl sets.
 */
using InsMan.Cmn;
using InsMan.Ctrl;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace InsMan.InsPage
{
    /// <summary>
    /// Update.xaml の相互作用ロジック
    /// </summary>
    public partial class Update : InstallPage
    {
        public ProductShape UpdateProductShape { get; set; }
        public int UpdateModlueProcessId { get; set; }
        public List<InstallProduct> AutoUpdateInfoList { get; set; }
        private InstallProduct DownloadTreeInfo { get; set; }
        public Update()
        {
            InitializeComponent();
            InitProgressBar();
            this.Loaded += LoadedProc;
            // The update-specific logo is set on image in LoadedProc, because UpdateProductShape
            // can only be assigned after this constructor has run.
            cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
        }

        /// <summary>
        /// The progress widgets start hidden, and EnableInputCtrl(false) shows them.
        /// </summary>
        private void InitProgressBar()
        {
            ProgressText = new LabelData();
            progressInfo.DataContext = ProgressText;
            progressInfo.Visibility = Visibility.Collapsed;

            PercentageText = new LabelData();
            PercentageInfo.DataContext = PercentageText;
            PercentageInfo.Visibility = Visibility.Collapsed;

            progressBar.Visibility = Visibility.Collapsed;
        }

        protected override void AddNewReleaseNoteLink(System.Windows.Documents.Hyperlink link)
        {
            // The space keeps each new link apart from the text before it.
            releaseNoteTextBox.Inlines.Add(" ");
            releaseNoteTextBox.Inlines.Add(link);
        }
        /// <summary>
        /// Waits at most 5000 ms. If the process is already gone, GetProcessById throws an
        /// ArgumentException, which is a SystemException, so it is ignored.
        /// </summary>
        private void WaitExitCheckUpdateModule(int updateProcessId)
        {
            try
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(updateProcessId);
                process.WaitForExit(5000);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
            catch (System.SystemException )
            {
            }
        }
        private async void LoadedProc(object sender, RoutedEventArgs e)
        {
            image.Source = Install.GetLogoImage(UpdateProductShape);
            List<InstallProduct> updateInfoList;
            if (AutoUpdateInfoList == null )
            {
                EnableInputCtrl(false);

                //差分更新情報の受信
                var ret = Pipe.ReceiveUpdateInfo(out updateInfoList);
                // If nothing is received, input is restored and OnOk ends the page without
                // updating.
                if (ret == false)
                {
                    EnableInputCtrl(true);
                    OnOk();
                    return;
                }
                //チェック明示モードチェック起動用モジュールの終了待ち処理
                await System.Threading.Tasks.Task.Run(() => WaitExitCheckUpdateModule(UpdateModlueProcessId));

                //追加コンテンツがあるかどうか確認
                var prList = await PRContents.GetInstallablePRContentsTaskAsync(UpdateProductShape,
                                    null,
                                    Config.LoadOptionType(UpdateProductShape),
                                    updateInfoList?.First()?.installTargetDir);
                // The list is passed by ref, so updateInfoList may afterwards refer to the merged
                // list.
                PRContents.AddPRInstallContentsList(ref updateInfoList, prList, true);

                Log.InstallStep($"{Config.GetProductName(UpdateProductShape)}起動時の差分更新開始");
                await InstallAllDataTaskAsync(new List<ProductShape>() { UpdateProductShape },
                    updateInfoList, null,
                    InstallMode.Update, null, OptionInstall.Non);
            }
            else
            {
                // Copies the list so the caller's instance is not changed by the PR merge. The
                // property is then pointed at the merged copy.
                updateInfoList = new List<InstallProduct>(AutoUpdateInfoList);

                //追加コンテンツがあるかどうか確認
                var prList = await PRContents.GetInstallablePRContentsTaskAsync(UpdateProductShape,
                    null,
                    Config.LoadOptionType(UpdateProductShape),
                    AutoUpdateInfoList?.First()?.installTargetDir);
                PRContents.AddPRInstallContentsList(ref updateInfoList, prList, true);
                AutoUpdateInfoList = updateInfoList;

                await InstallAllDataTaskAsync(new List<ProductShape>() { UpdateProductShape },
                    AutoUpdateInfoList, null,
                    InstallMode.Update, null, OptionInstall.Non);
            }
        }

        public override void EnableInputCtrl(bool enable)
        {
            // IsInstallNow reads this flag, so passing false also marks an install as in progress.
            progRing.IsActive = !enable;
            progressBar.IsIndeterminate = !enable;
            CtrlEffect(enable);
            progressInfo.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
            PercentageInfo.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
            progressBar.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
            base.EnableInputCtrl(enable);
        }
        public override bool IsInstallNow()
        {
            return progRing.IsActive;
        }
    }
}
