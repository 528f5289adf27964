/*
 * First installer page: it sets the connection type to Online and shows the title with the product
 * name, and the Next button ends the page through OnOk.
 */
using InsMan.Cmn;
using System.Windows;
using System.Windows.Controls;

namespace InsMan.InsPage
{
    /// <summary>
    /// StartNotes.xaml の相互作用ロジック
    /// </summary>
    public partial class StartNotes : InstallPage, IPageControl
    {
        /// <summary>
        /// Static, so it is computed once, by appending the order file name to the folder from
        /// Path.Ini2LocalProgram.
        /// </summary>
        public static string TenpuPath = Path.Ini2LocalProgram() + @"\AsInstaller.order";
        public static string DLLPath;
        public NetConnectionType NetConnectionType { get; set; }

        public StartNotes()
        {
            InitializeComponent();
            NetConnectionType = NetConnectionType.Online;

            //14.2.2での変更の名残り
            if (!Cmn.Config.Is64OS)
            {
                // The width is forced to 480 only on a non-64-bit OS.
                Width = 480;
            }
            tbTitle.Text = Config.物件管理クラウド + "をインストールします";
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            OnOk();
        }

    }
}
