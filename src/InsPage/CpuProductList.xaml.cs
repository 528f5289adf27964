/*
 * Lets the user choose or confirm the install folder for the AsCloud product, then starts the
 * install. The constructor binds LabelData objects to the labels, pre-fills the path and hides the
 * progress display and option checkboxes. Loaded then sets the texts for Mode and, outside debug
 * mode, locks the path unless Mode is New. The start button runs InputCheck, builds one
 * InstallProduct from the path and InstallDataLsit, and awaits ResourceInstallStart; an exception
 * is logged and the error page shown. Mode and InstalledVer are read in Loaded, so they must be
 * set before the page loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Microsoft.WindowsAPICodePack.Dialogs;

using InsMan.Cmn;
using InsMan.Ctrl;

using Ionic.Zip;

using MahApps.Metro.Controls;

namespace InsMan.InsPage
{
    /// <summary>
    /// CPU製品リスト
    /// </summary>
    public partial class CpuProductList : InstallPage
    {
        /// <summary>
        /// 更新モードを取得、設定
        /// </summary>
        public InstallMode Mode { get; set; }
        /// <summary>
        /// Passed unchanged as dataList of the single InstallProduct built on start; it is not
        /// checked here, so it must be set before the start button is clicked.
        /// </summary>
        public List<Data> InstallDataLsit { get; set; }

        #region Create Progress Bar

        /// <summary>
        /// Each label gets its own LabelData as DataContext; all three progress parts start
        /// collapsed and become visible only through EnableInputCtrl(false).
        /// </summary>
        private void InitProgressBar()
        {
            this.ProgressText = new LabelData();
            progressInfo.DataContext = this.ProgressText;

            progressInfo.Visibility = Visibility.Collapsed;

            this.PercentageText = new LabelData();
            PercentageInfo.DataContext = this.PercentageText;

            PercentageInfo.Visibility = Visibility.Collapsed;

            progressBar.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Used only in the Update subtitle "Ver{0}→{1}"; with the empty default the old version
        /// number is left blank.
        /// </summary>
        public string InstalledVer { get; set; } = string.Empty;

        /// <summary>
        /// Data contexts for the title, subtitle and start button, bound in the constructor; their
        /// Text is filled in Loaded according to Mode.
        /// </summary>
        private LabelData TitleLabel { get; set; } = new LabelData();
        private LabelData SubTitleLabel { get; set; } = new LabelData();
        private LabelData InstallButtonLabel { get; set; } = new LabelData();

        public CpuProductList()
        {
            this.InitializeComponent();

            InitProgressBar();

            this.ErrorMessage = new LabelData();
            this.errorMessage.DataContext = this.ErrorMessage;

            installerVerText.Text = Install.MakeTitleText();

            cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);

            // Filled before Loaded runs; in Update or Repair this pre-filled folder is normally
            // the one used, because Loaded locks the box.
            this.textBoxSavePath_AsCloud.Text = 
                this.GetDefaultInstallPath(ProductShape.AsCloud);

            // Mode-dependent setup waits for Loaded because Mode is set as a property after
            // construction.
            Loaded += CpuProductList_Loaded;

            this.labelPath.DataContext = this.TitleLabel;
            this.labelSubMsg.DataContext = this.SubTitleLabel;
            this.buttonStart.DataContext = this.InstallButtonLabel;

            // These checkboxes stay collapsed; EnableInputCtrl still toggles them, but they are
            // never shown.
            MakeDesktopShortcutCheck.Visibility = Visibility.Collapsed;
            RegistStartupCheck.Visibility = Visibility.Collapsed;
            RegistStartMenuCheck.Visibility = Visibility.Collapsed;
            InstallVRayLisenceServerCheck.Visibility = Visibility.Collapsed;
            InstallVcCheck.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A saved target dir is used only if it is non-empty and exists on disk. If it was
        /// deleted, for example, the method falls back to Config.GetDefaultInstallPath.
        /// </summary>
        private string GetDefaultInstallPath(ProductShape shape)
        {
            string path;
            Config.ReadInstallTargetDir(out path, shape);
            if (!string.IsNullOrEmpty(path) &&
                Directory.Exists(path))
            {
                return path;
            }

            return Config.GetDefaultInstallPath(shape, string.Empty, false);
        }


        private void CpuProductList_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the setup run once, even if Loaded fires again when the page is
            // re-added to the visual tree.
            this.Loaded -= CpuProductList_Loaded;

            // A Mode outside these three cases leaves the title, subtitle and button text unset.
            switch (this.Mode)
            {
                case InstallMode.New:
                    this.TitleLabel.Text = "インストール先の設定";

                    this.SubTitleLabel.Text =
                        "このフォルダにインストールするには「インストール」をクリックしてください。" + "\r\n" +
                        "別のフォルダにインストールするには、インストール先を入力するか「参照」をクリックしてください。" + "\r\n" +
                        "インストールを中止する場合は、右上の閉じるボタンをクリックしてください。";

                    this.InstallButtonLabel.Text = "インストール";
                    break;
                case InstallMode.Update:
                    this.TitleLabel.Text = "アップデートの開始";

                    this.SubTitleLabel.Text = string.Format(
                        "Ver{0}→{1}へのアップデートを行います。",
                        this.InstalledVer, Config.GetInstallerVer());

                    this.InstallButtonLabel.Text = "アップデート";
                    break;
                case InstallMode.Repair:
                    this.TitleLabel.Text = "修復インストールの開始";

                    this.SubTitleLabel.Text =
                        "次のフォルダにインストールされているプログラムの修復を行います。" + "\r\n" +
                        "別のフォルダにインストールするには、プログラムの追加と削除からアンインストールを行い、" + "\r\n" +
                        "再度インストールを行ってください。" + "\r\n" +
                        "修復インストールを中止する場合は、右上の閉じるボタンをクリックしてください。";

                    this.InstallButtonLabel.Text = "修 復";
                    break;
            }

            // In debug mode the path stays editable in every mode; otherwise only New allows
            // another folder.
            if (!Config.DebugMode)
            {
                bool enable = (this.Mode == InstallMode.New);
                this.textBoxSavePath_AsCloud.IsEnabled = enable;
                this.buttonSelPath_AsCloud.IsEnabled = enable;
            }
        }


        /// <summary>
        /// パスの参照ボタンをクリック
        /// </summary>
        private void buttonSelPath_AsCloud_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog open = new CommonOpenFileDialog("保存先の選択")
            {
                IsFolderPicker = true
            };

            // The dialog opens at the typed path, or at the Desktop when the box is empty.
            string currentDir = (string.IsNullOrEmpty(this.textBoxSavePath_AsCloud.Text))
                ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                : this.textBoxSavePath_AsCloud.Text;

            open.InitialDirectory = currentDir;


            CommonFileDialogResult result = open.ShowDialog();
            // Cancelling keeps the current text.
            if (result == CommonFileDialogResult.Ok)
            {
                this.textBoxSavePath_AsCloud.Text = open.FileName;
            }
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        private bool CheckInstallPath(string installTargetPath)
        {
            // An empty path fails at once with its own message, before the debug flag is checked.
            if (string.IsNullOrEmpty(installTargetPath))
            {
                this.ErrorMessage.Text = "インストール先を指定してください";
                return false;
            }

            // CheckDebugMode runs just before DebugMode is read; in debug mode the WinCtrl check
            // is skipped, so any non-empty path passes.
            Config.CheckDebugMode();
            string msg;
            if (!Config.DebugMode && !WinCtrl.CanInstallPath(out msg, installTargetPath))
            {
                string str = string.Format(
                    "{0} 他のパスを指定してください。", msg);

                this.ErrorMessage.Text = str;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false if the path check fails or the user declines to overwrite an existing
        /// folder; the error text is cleared only after the path passes.
        /// </summary>
        private bool InputCheck()
        {
            if (!this.CheckInstallPath(this.textBoxSavePath_AsCloud.Text))
            {
                return false;
            }

            this.ErrorMessage.Text = string.Empty;

            // The confirmation is asked only in New mode, so Update and Repair install into the
            // existing folder without a prompt.
            if (Cmn.File.ExistTargetDir(this.textBoxSavePath_AsCloud.Text) &&
                this.Mode == InstallMode.New)
            {
                var result = System.Windows.MessageBox.Show(
                    string.Format("インストール先「{0}」が既に存在しています。インストールを実行してもよろしいですか？", this.textBoxSavePath_AsCloud.Text),
                    Install.MakeTitleText(), MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (result != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            return true;
        }

        #region Event Handler

        // インストール成功時の処理
        public delegate Task EndInstallHandler(string installDir);

        // イベント本体
        public event EndInstallHandler OnEndInstall;

        /// <summary>
        /// Every subscribed handler gets the path box text and they run concurrently; WhenAll
        /// completes only after all of them finish and rethrows any exception they raise.
        /// </summary>
        public override async Task SuccessEndProc()
        {
            // 登録されているイベントハンドラが全て実行するまで待機する
            await Task.WhenAll(
                OnEndInstall.GetInvocationList().OfType<EndInstallHandler>().Select(async x =>
                {
                    await x(textBoxSavePath_AsCloud.Text);
                }));
        }

        #endregion

        /// <summary>
        /// With enable false, while installing, text and buttons are disabled. The checkboxes only
        /// stop taking clicks through IsHitTestVisible, so they keep their look. The progress parts
        /// show with an indeterminate bar and every control gets the same CtrlEffect. True reverses
        /// all of this.
        /// </summary>
        public override void EnableInputCtrl(bool enable)
        {
            this.textBoxSavePath_AsCloud.IsEnabled = enable;
            this.labelSubMsg.IsEnabled = enable;
            this.labelAsHosyu.IsEnabled = enable;
            this.buttonSelPath_AsCloud.IsEnabled = enable;

            this.buttonStart.IsEnabled = enable;

            this.MakeDesktopShortcutCheck.IsHitTestVisible = enable;
            this.RegistStartupCheck.IsHitTestVisible = enable;
            this.RegistStartMenuCheck.IsHitTestVisible = enable;

            this.InstallVRayLisenceServerCheck.IsHitTestVisible = enable;
            this.InstallVcCheck.IsHitTestVisible = enable;

            this.progressBar.IsIndeterminate = !enable;

            var ctrlEffect = CtrlEffect(enable);

            labelPath.Effect = ctrlEffect;

            errorMessage.Effect = ctrlEffect;

            cpuLogo.Effect = ctrlEffect;
            cpuBorder.Effect = ctrlEffect;

            installerVerText.Effect = ctrlEffect;

            textBoxSavePath_AsCloud.Effect = ctrlEffect;
            labelSubMsg.Effect = ctrlEffect;
            labelAsHosyu.Effect = ctrlEffect;
            buttonSelPath_AsCloud.Effect = ctrlEffect;

            buttonStart.Effect = ctrlEffect;

            MakeDesktopShortcutCheck.Effect = ctrlEffect;
            RegistStartupCheck.Effect = ctrlEffect;
            RegistStartMenuCheck.Effect = ctrlEffect;
            InstallVRayLisenceServerCheck.Effect = ctrlEffect;
            InstallVcCheck.Effect = ctrlEffect;

            progressInfo.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;

            PercentageInfo.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;

            progressBar.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;

            // The base call comes last, after this page's own controls are updated.
            base.EnableInputCtrl(enable);
        }


        #region Proc

        /// <summary>
        /// As an async void handler, an exception that escaped here would go to the dispatcher, so
        /// the install is wrapped in try/catch.
        /// </summary>
        private async void buttonStart_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (!this.InputCheck())
            {
                return;
            }

            // Exactly one product, the program, is installed into the folder from the path box.
            var installProducts = new List<InstallProduct>
            {
                new InstallProduct{ installTargetDir = this.textBoxSavePath_AsCloud.Text, ProductIdShape = ProductShape.AsCloud, DataIdShape = DataShape.AsCloud_Program, dataList = InstallDataLsit, text = "プログラム"}
            };

            try
            {
                // ダウンロード開始
                await ResourceInstallStart(ProductShape.AsCloud, installProducts);
            }
            catch (Exception ex)
            {
                // The message is logged with true, then the error page opens for AsCloud with
                // InstallMode.Non.
                Log.InstallStep(ex.Message, true);

                this.DispErrorPage(ProductShape.AsCloud, InstallMode.Non);
            }
        }

        #endregion
    }
}
