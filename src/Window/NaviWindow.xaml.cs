/*
 * A window whose frame shows the install pages. Navigate hands any page object straight to that
 * frame.
 */
using MahApps.Metro.Controls;

namespace InsMan.Window
{
    /// <summary>
    /// インストールページを表示する画面
    /// </summary>
    public partial class NaviWindow : MetroWindow
    {
        public NaviWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ページの表示
        /// </summary>
        public void Navigate(object page)
        {
            frame.Navigate(page);
        }
    }
}
