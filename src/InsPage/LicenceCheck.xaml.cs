/*
 * Collects the company ID, password and user name and checks them against the license server. It
 * moves on only when a license of the AsCloud product shape is found. On first load the fields are
 * filled from the saved login, and an embedded account replaces the ID and password. On success
 * the login is saved and passed to Log.InitUserInfo before OnOk is called.
 */
using InsMan.Cmn;
using System.Windows;

namespace InsMan.InsPage
{
    /// <summary>
    /// ライセンスの確認
    /// </summary>
    public partial class LicenceCheck : InstallPage
    {
        /// <summary>
        /// 埋め込みのアカウント（無ければnull）
        /// </summary>
        public EmbeddedData EmbeddedAccountInfo { get; set; }

        public LicenceCheck()
        {
            InitializeComponent();

            this.ErrorMessage = new LabelData();
            this.errorMessage.DataContext = this.ErrorMessage;

            Loaded += LicenceCheck_Loaded;
        }

        private void LicenceCheck_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means the fields are filled only on the first load, so a later Loaded
            // does not overwrite what the user typed.
            this.Loaded -= LicenceCheck_Loaded;

            //保存済みのログイン情報、埋め込みアカウントがあればそちらを優先
            WebLi.LoadLoginAsCloudUserInfo(out string id, out string pass, out string name);
            if (EmbeddedAccountInfo != null)
            {
                // The user name still comes from the saved login; the embedded account replaces
                // only the ID and password.
                id = EmbeddedAccountInfo.Id;
                pass = EmbeddedAccountInfo.Pass;
            }
            textBoxId.Text = id;
            passwordBoxPass.Password = pass;
            textBoxName.Text = name;
        }

        private async void buttonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            string id = textBoxId.Text;
            string pass = passwordBoxPass.Password;
            string name = textBoxName.Text;

            //未入力の項目
            string empty = string.IsNullOrEmpty(id) ? "会社ID"
                : string.IsNullOrEmpty(pass) ? "パスワード"
                : string.IsNullOrEmpty(name) ? "使用者名"
                : null;
            if (empty != null)
            {
                this.ErrorMessage.Text = empty + "を入力してください";
                return;
            }

            this.ErrorMessage.Text = "ライセンスを確認中...";
            // The button stays disabled while the request is awaited, so a second click cannot
            // start another request.
            buttonNext.IsEnabled = false;
            var allLicenseList = await WebLi.GetAllInfoTaskAsync(id, pass);
            buttonNext.IsEnabled = true;

            //物件管理クラウドのライセンスが必要
            if (!WebLi.GetSelectLicenseInfo(out _, out _, ProductShape.AsCloud, allLicenseList))
            {
                this.ErrorMessage.Text = Config.物件管理クラウド + "のライセンスが見つかりません。会社ID・パスワードを確認してください";
                return;
            }

            WebLi.SaveLoginAsCloudUserInfo(id, pass, name);
            Log.InitUserInfo(id, pass, name, LogType.Install);
            OnOk();
        }
    }
}
