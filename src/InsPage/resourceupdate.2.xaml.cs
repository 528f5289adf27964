using InsMan.Cmn;
using InsMan.Flow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using static InsMan.InsPage.CaptionChangePageCtrl;
using static InsMan.Cmn.LogForm;

namespace InsMan.InsPage
{
    /// <summary>
    /// ResorceUpdate.xaml の相互作用ロジック
    /// </summary>
    public partial class ResourceUpdate : Window, IPageControl
    {
        public string InstallTargetDir { get; set; }
        public List<Data> InstallDataLsit { get; set; }
        public int UpdateProcessId { get; set; }

        public ResourceUpdate()
        {
            NetConnectionType = NetConnectionType.Offline;
            InitializeComponent();
        }

        #region インストール終了後処理

        public delegate void EndInstallHandler(string installdir);
        public event EndInstallHandler OnEndInstall;

        private void EndInstall()
        {
            if (OnEndInstall != null)
            {
                //インストール終了後
                OnEndInstall(InstallTargetDir);
            }
        }
        #endregion

        #region インストールページからのイベント

        private void ResourceUpdate_ContentRendered(object sender, EventArgs e)
        {
            //タスクバー表示
            Show();

            //アップデートプログラムの開始
            string updateDir = InstallTargetDir;
            int updateId = UpdateProcessId;
            if (!Updater.TestWorker(updateDir, updateId))
            {
                Hide();
                Close();
                return;
            }
            //アップデートタスクを実行
            Updater.Run(InstallDataLsit, this);
        }

        #endregion

        #region クローズ

        private void NextPage_Closing(object sender, CancelEventArgs e)
        {
            Hide();

            if (Install.InstallCanceled)
            {
                //インストール中止
                return;
            }

            //インストール済み製品のメインプログラム情報登録
            EndInstall();
        }
        #endregion
    }
}
