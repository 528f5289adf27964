/*
 * Runs the installer flow. Install builds a one-entry install data list that points at an embedded
 * archive picked by OS bitness. It then takes the differential-update path when an update
 * directory is given, or the full interactive path otherwise. The full path shows start notes,
 * licence check, agreement and product-list pages in order, returning false as soon as any page's
 * ShowPage returns false, and re-reads debug mode between pages. Both paths hook EndInstallProc to
 * the last page's OnEndInstall event, which registers shortcuts, company info and the executable
 * path for the installed program.
 */
using InsMan.InsPage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Shell;

using WebClientProxy = InsMan.Cmn.WebClientProxy;

namespace InsMan.Flow
{
    public static class Installer
    {
        /// <summary>
        /// EndInstallProc reads this name both for the shortcut target path and for the App Paths
        /// registration, so changing it changes both.
        /// </summary>
        public static string programFileName { get; set; } = "as-cloud.exe";

        /// <summary>
        /// サーバーメインデナンス中かの確認
        /// </summary>
        public static bool ServerMaintenanceCheck()
        {
            // In debug mode the server is not queried at all and the install always proceeds.
            if (Cmn.Config.DebugMode)
            {
                return false;
            }

            // A null result, meaning no maintenance info was obtained, fails the pattern match and
            // falls through to false, so the install goes on.
            if (Cmn.Install.DonwloadMaintenanceInfo() is MaintenanceInfo maintenanceInfo)
            {
                if (maintenanceInfo.installStop)
                {
                    Cmn.MessageBox.Show(maintenanceInfo.stopMsg);
                    // Debug mode is re-read after the message is shown, so when debug mode is
                    // found the install continues even though installStop is set; only a non-debug
                    // run returns true to stop.
                    Cmn.Config.CheckDebugMode();
                    if (!Cmn.Config.DebugMode)
                    {
                        Cmn.Log.InstallStep($"サーバーメンテナンス中の情報を取得したため中断");
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>クラウド使用版がインストール済みかのチェック</summary>
        private static bool IsInstalledAsCloud(out string installver)
        {
            // Stays null on every false return except the last, where an empty version string also
            // yields false.
            installver = null;

            //CPU-As使用版情報の読み込み
            Cmn.Config.ReadInstallTargetDir(out var installdir, ProductShape.AsCloud);
            Cmn.Config.LoadInstalledProductInfo(out var loadData, installdir, ProductShape.AsCloud, true);

            //メインプログラムデータに絞り込み
            var dataShape = Cmn.Config.GetMainProgramDataShape(ProductShape.AsCloud);

            // Only the entry for the main program's data shape is used, and its version comes from
            // the first item of that entry's dataList.
            var loadProduct = loadData.Find(load => load.DataIdShape == dataShape);
            if (loadProduct == null)
            {
                return false;
            }

            var loadDataInfo = loadProduct.dataList.FirstOrDefault();
            if (loadDataInfo == null)
            {
                return false;
            }

            installver = loadDataInfo.installVer;

            return !string.IsNullOrEmpty(installver);
        }

        /// <summary>初期会社登録情報をGocloudのマスタへ登録</summary>
        public static bool RegistAPICompanyInfo(string id, string password, string companyName)
        {
            Cmn.Log.InstallStep($"初期会社名登録開始");

            // The endpoint URI is built before the try block, so a failure here propagates to the
            // caller instead of returning false.
            var uri = new System.Uri(Cmn.Config.ServerApi(WebAPI.AsCloudRegistCompanyInfo));

            using (var web = new WebClientProxy())
            {
                web.Encoding = Encoding.UTF8;
                web.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

                try
                {
                    string content = Cmn.Json.MakeRegistCompanyInfoPostData(id, password, companyName);
                    // The JSON body is sent with PUT; any exception from building the body or
                    // uploading it is logged and turned into a false result.
                    web.UploadString(uri, "PUT", content);

                    return true;
                }
                catch (Exception e)
                {
                    Cmn.Log.InstallStep($"{uri}のアクセス失敗：" + e.Message, error: false);
                    return false;
                }
                finally
                {
                    // Runs on both the success and failure paths, so every start log line is
                    // paired with an end log line.
                    Cmn.Log.InstallStep($"初期会社名登録終了", error: false);
                }
            }
        }

        #region アップデート共通処理

        /// <summary>インストール済み製品情報の登録処理</summary>
        static async System.Threading.Tasks.Task EndInstallProc(string installdir)
        {
            // All registration work runs on a thread-pool thread, so it stays off the calling UI
            // thread.
            await System.Threading.Tasks.Task.Run(() =>
            {
                // The shortcut and App Paths entries point at the program file inside the
                // directory the page reported.
                var pathname = Path.Combine(installdir, Installer.programFileName);
                var Pname = Cmn.Config.GetProductName(ProductShape.AsCloud);

                // The As directory is checked before Nenpinavi, so when both are installed the
                // start-menu entry goes under the As product name. In either of these cases no
                // desktop shortcut is made; only when neither is found does the program get its
                // own desktop shortcut and a top-level start-menu entry. Afterwards
                // RegistAPICompanyInfo is called with the logged Id and Pass and with the cpu
                // value from Cmn.CPUInfo.Load as companyName.
                if (Cmn.Config.ReadInstallTargetDir(out var cpuasdir, ProductShape.As))
                {
                    //既にインストール済みの製品があったならショートカットを上書きしない
                    Cmn.WinCtrl.RegStartMenu(Cmn.Config.GetProductName(ProductShape.As), Pname, pathname);
                }
                else if (Cmn.Config.ReadInstallTargetDir(out var siannavidir, ProductShape.Nenpinavi))
                {
                    //既にインストール済みの製品があったならショートカットを上書きしない
                    Cmn.WinCtrl.RegStartMenu(Cmn.Config.GetProductName(ProductShape.Nenpinavi), Pname, pathname);
                }
                else
                {
                    //アプリケション本体登録
                    Cmn.WinCtrl.RegDesktopShortcut(pathname, Pname, "");

                    //スタートメニュー登録
                    Cmn.WinCtrl.RegStartMenu("", Pname, pathname);
                }

                //ログファイル読込み
                var loginfo = Cmn.Log.GetLogDataInfo();

                //CPU情報読込
                Cmn.CPUInfo.Load(out var brand, out var model, out var processor, out var cpu, out var maxClock);

                //Gocloud側に初期会社名を登録
                RegistAPICompanyInfo(loginfo.Id, loginfo.Pass, cpu);

                //レジストリにEXEパスを登録、Windowsの検索から起動できるようにする
                Cmn.Config.RegAppPaths(Installer.programFileName, pathname);
            });
        }

        /// <summary>差分インストール開始</summary>
        public static bool AutoAupdate(string updateDir, int updateProcessId, List<Data> installDataList)
        {
            // Skips the interactive notes, licence and agreement pages and goes straight to the
            // ResourceUpdate page with the given target directory and process id.
            Cmn.Log.InstallStep($"差分インストールの開始");

            //自動アップデートページを呼ぶ
            var page = new ResourceUpdate()
            {
                InstallTargetDir = updateDir,
                InstallDataLsit = installDataList,
                UpdateProcessId = updateProcessId
            };
            // Product registration happens only when the page raises OnEndInstall with the
            // directory it installed into.
            page.OnEndInstall += async (string installdir) =>
            {
                //製品情報を登録する
                await EndInstallProc(installdir);
            };
            // The window is 480 wide and 600 high, passed as named arguments in swapped order
            // compared with the positional calls in InstallerStart.
            if (!Cmn.Install.ShowPage(page, windowHeight: 600, windowWidth: 480))
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Mode starts as New and changes only when an installed AsCloud version is found.
        /// </summary>
        public static bool InstallerStart(EmbeddedData embeddedData, List<Data> installDataList)
        {
            Cmn.Log.InstallStep($"新規インストールの開始");

            //デバッグモードか
            Cmn.Config.CheckDebugMode();

            //インストール種別
            InstallMode mode = InstallMode.New;

            //インストーラーの開始ノーツ
            if (!Cmn.Install.ShowPage(new StartNotes(), 480, 600))
            {
                return false;
            }

            //デバッグモードか
            Cmn.Config.CheckDebugMode();

            //ライセンスチェック
            if (!Cmn.Install.ShowPage(new LicenceCheck() { EmbeddedAccountInfo = embeddedData }, 480, 600))
            {
                // The licence page receives the embedded account data, and support mode is checked
                // only after this page succeeds.
                return false;
            }

            //デバッグモードか
            Cmn.Config.CheckDebugMode();

            //特別インストールか
            Cmn.Config.CheckSupportMode();

            //使用許諾
            if (!Cmn.Install.ShowPage(new Agreement(), 480, 600))
            {
                return false;
            }

            //デバッグモードか
            Cmn.Config.CheckDebugMode();

            //インストール済み製品情報が存在するなら対象となるversionをmode.installverへ格納
            if (Installer.IsInstalledAsCloud(out string installver) == true)
            {
                //インストーラーのversion
                var installerVer = Cmn.Config.GetInstallerVer();

                //同Verインストール済みならmodeをへ修復Repairへ更新
                if (Cmn.Config.IsSameVer(installver, installerVer))
                {
                    //修復mode
                    mode = InstallMode.Repair;

                    // Example: installed version equal to the installer version selects Repair.
                    Cmn.Log.InstallStep($"同Verがインストール済みなため修復モード開始");
                }
                //旧Verインストール済みならmode.installverを引数としてmode-をアップデートへ移行
                else if (Cmn.Config.IsNewVer(installerVer, installver))
                {
                    //更新mode
                    mode = InstallMode.Update;
                    // Example: the installer version is newer than the installed one, so Update is
                    // selected and the old version is passed to the product-list page as
                    // InstalledVer.
                    Cmn.Log.InstallStep($"旧Verがインストール済みなためアップデートモード開始");
                }
                else
                {
                    //新しいバージョンがインストール済みなら終了
                    //デバッグモードは許容
                    if (!Cmn.Config.DebugMode)
                    {
                        // Reached when the installed version is neither equal to nor older than
                        // the installer's; in debug mode execution falls through with mode still
                        // New.
                        Cmn.Log.InstallStep($"より新しいバージョンの製品がインストール済みなため終了");
                        MessageBox.Show("より新しいバージョンの製品がインストールされています。");
                        return false;
                    }
                }
            }

            //インストール先の場所
            var page = new CpuProductList()
            {
                Mode = mode,
                InstallDataLsit = installDataList,
                InstalledVer = installver
            };
            // The product-list page performs the install; registration runs only when it reports
            // completion.
            page.OnEndInstall += async (string installdir) =>
            {
                //製品情報を登録する
                await EndInstallProc(installdir);
            };
            if (!Cmn.Install.ShowPage(page, 480, 600))
            {
                return false;
            }

            return true;
        }

        /// <summary>通常インストール開始</summary>
        public static bool Install(EmbeddedData embeddedData, string updateDir, int updateProcessId)
        {
            //戻り値
            bool result = false;

            //インストールDataリスト
            List<Data> installDataList = new List<Data>();

            //installDataList：インストールプログラムのみ
            installDataList.Add(new Data
            {
                //As部インストール
                dataPath = new List<DataPath>{
                    new DataPath(){ localPath = Environment.Is64BitOperatingSystem ? "InsMan.Data.AsCloudData_x64.zip" : "InsMan.Data.AsCloudData_x86.zip" }
                },

                //現バージョン(AsCloudData)
                installVer = Cmn.Config.GetInstallerVer()
            });

            // A non-empty updateDir selects the differential update; null or empty runs the full
            // new or repair flow, and embeddedData is then used only there.
            if (!(string.IsNullOrEmpty(updateDir)))
            {
                //差分アップデートの場合

                //差分のみのインストール開始
                result = AutoAupdate(updateDir, updateProcessId, installDataList);
            }
            else
            {
                //新規インストール・再インストール開始
                result = InstallerStart(embeddedData, installDataList);
            }

            //ログポストを待つ
            Cmn.Log.WaitPostEnd();

            // The result is returned only after Cmn.Log.WaitPostEnd has returned, whichever path
            // ran.
            return result;
        }
    }
}
