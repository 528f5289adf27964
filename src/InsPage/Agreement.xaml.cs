/*
 * Shows the license agreement text, read once from an embedded resource when the page is built.
 * Agree tells the host to go on through OnOk, and disagree asks it to shut down through
 * OnShutdown.
 */
using System.IO;
using System.Reflection;
using System.Windows;

namespace InsMan.InsPage
{
    /// <summary>
    /// 使用許諾
    /// </summary>
    public partial class Agreement : InstallPage
    {
        public Agreement()
        {
            InitializeComponent();

            //埋め込みの使用許諾文
            using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("InsMan.Data.Agreement.txt")))
            {
                textBoxAgreement.Text = reader.ReadToEnd();
            }
        }

        private void buttonAgree_Click(object sender, RoutedEventArgs e)
        {
            OnOk();
        }

        private void buttonDisagree_Click(object sender, RoutedEventArgs e)
        {
            OnShutdown();
        }
    }
}
