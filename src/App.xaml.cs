/*
 * Picks one installer flow from the command line and ends the application when that flow returns.
 * Arguments are read as "/Key value" pairs into a dictionary keyed by CommandKey. An uninstall
 * product id wins over everything else. Otherwise the proxy is checked first, server maintenance
 * stops the run, an update product id opens the update page, and with none of these a new, repair
 * or differential install runs with the embedded account.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using InsMan.InsPage;

namespace InsMan
{
    /// <summary>
    /// インストーラーの開始
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //「/Key value」の引数
            var args = new Dictionary<CommandKey, string>();
            // The bound i + 1 < Length means a trailing "/Key" with no value after it is never
            // read. A recognised key consumes the next argument through ++i. An unrecognised
            // "/Foo" is skipped alone, so the argument after it is tested as a key in turn.
            // Enum.TryParse also accepts numeric text, so "/3" can map to a member by value.
            for (int i = 0; i + 1 < e.Args.Length; i++)
            {
                if (e.Args[i].StartsWith("/") && Enum.TryParse(e.Args[i].Substring(1), out CommandKey key))
                {
                    args[key] = e.Args[++i];
                }
            }
            // With no UpdateProcessId, or one that is not a number, updateProcessId stays 0 and
            // that 0 is passed on to both the update page and the installer.
            args.TryGetValue(CommandKey.UpdateProcessId, out string processId);
            int.TryParse(processId, out int updateProcessId);

            if (args.ContainsKey(CommandKey.UninstallProductId))
            {
                //アンインストール
                Flow.Uninstaller.Uninstall();
            }
            else
            {
                //プロキシ認証（つながらなくても続ける：ライセンス確認で分かる）
                Cmn.Proxy.Check();

                if (Flow.Installer.ServerMaintenanceCheck())
                {
                    //サーバーメンテナンス中は終了
                }
                else if (args.TryGetValue(CommandKey.UpdateProductId, out string productId))
                {
                    //製品の更新
                    Cmn.Install.ShowPage(new Update() { UpdateProductShape = (ProductShape)int.Parse(productId), UpdateModlueProcessId = updateProcessId }, 480, 600);
                }
                else
                {
                    //新規・修復・差分インストール
                    args.TryGetValue(CommandKey.UpdatePath, out string updatePath);
                    Flow.Installer.Install(Cmn.Install.GetEmbeddedAccount(), updatePath, updateProcessId);
                }
            }

            // The application shuts down right after the selected flow returns, so each branch has
            // to finish all of its work inside its own call.
            Shutdown();
        }
    }
}
