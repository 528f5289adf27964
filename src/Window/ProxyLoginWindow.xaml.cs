/*
 * Asks for proxy credentials: the caller sets Message, shows the window as a dialog, then reads
 * UserName and UserPass, which read and write their controls directly.
 */
using System.Windows;

namespace InsMan.Window
{
    /// <summary>
    /// プロキシ認証の入力画面
    /// </summary>
    public partial class ProxyLoginWindow : System.Windows.Window
    {
        public ProxyLoginWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// サーバーからのメッセージ
        /// </summary>
        public string Message
        {
            get { return textMessage.Text; }
            set { textMessage.Text = value; }
        }

        public string UserName
        {
            get { return textUserName.Text; }
            set { textUserName.Text = value; }
        }

        public string UserPass
        {
            get { return passwordUserPass.Password; }
            set { passwordUserPass.Password = value; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Under ShowDialog, setting DialogResult closes the window and makes ShowDialog return
            // true; closing it any other way returns false.
            DialogResult = true;
        }
    }
}
