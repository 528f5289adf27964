/*
 * Lists offered products as checkboxes, all checked at first, and on close collects the products
 * still checked into needInstallContentsList. The checkboxes and tmpPRList share index order, so
 * the i-th box selects the i-th product.
 */
using InsMan.Cmn;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace InsMan.InsPage
{
    /// <summary>
    /// PRContentsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PRContentsWindow : System.Windows.Window
    {
        /// <summary>
        /// Filled only in OnClosed, so callers should read it after the window has closed.
        /// </summary>
        public List<InstallProduct> needInstallContentsList { get; set; } = new List<InstallProduct>();

        private List<InstallProduct> tmpPRList { get; set; } = new List<InstallProduct>();

        public PRContentsWindow(List<InstallProduct> PRList)
        {
            InitializeComponent();

            //PR情報表示
            InitPRContentsList(PRList);

            // Assigned after the checkboxes are built from the same list, which keeps indexes
            // aligned.
            tmpPRList = PRList;
        }

        private void InitPRContentsList(List<InstallProduct> PRList)
        {
            foreach (InstallProduct pr in PRList)
            {
                //新コンテンツリストへの表示文字列が入ったデータを追加
                CheckBox chBox = new CheckBox
                {
                    IsChecked = true,
                    Content = pr.prItemText
                };
                PRContentsList.Items.Add(chBox);
            }
        }

        private void GetPRInstallContentsList(out List<InstallProduct> installContentsList)
        {
            installContentsList = new List<InstallProduct>();

            int max = tmpPRList.Count;
            // If the counts differ, the result is an empty list and no product is selected.
            if (tmpPRList.Count != PRContentsList.Items.Count)
            {
                return;
            }

            for (int i = 0; i < max; i++)
            {
                //チェックボックスの状態を見て
                if ((PRContentsList.Items[i] as CheckBox).IsChecked.Value == true)
                {
                    // The product at the same index as the checked box is added.
                    installContentsList.Add(tmpPRList[i]);
                }
            }

            return;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing triggers OnClosed, where the selection is collected.
            Close();
        }

        #region クローズ

        /// <summary>
        /// Runs on every close, including the title-bar close button, so the current checkbox
        /// states are saved either way.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            List<InstallProduct> installContentsList = null;
            GetPRInstallContentsList(out installContentsList);
            needInstallContentsList = installContentsList;
        }
        #endregion
    }
}
