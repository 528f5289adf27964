using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using InsMan.Cmn;
using InsMan.Flow;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;
using Path = System.IO.Path;

namespace InsMan.Tests
{
    /// <summary>
    /// 各ジョブをページの下の呼び出し順で通す（サーバーはスタンドイン、レジストリはMonoのもの）。
    /// レジストリを使うので、このクラスのテストは順に走る。
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        private const string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ExampleSoftware.AsCloud";
        private const string appPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\as-cloud.exe";

        private readonly string work = Path.Combine(Path.GetTempPath(), "InsManTests_" + Guid.NewGuid().ToString("N"));
        private readonly string dataDir;
        private readonly string installDir;
        private readonly VendorServer server;

        public JobTests()
        {
            dataDir = Path.Combine(work, "server");
            // Program Filesの下のように空白を含むインストール先
            installDir = Path.Combine(work, "Program Files", "如アップ");
            Directory.CreateDirectory(dataDir);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new VendorServer(dataDir, port);
            Config.ServerUrl = server.Url;
        }

        public void Dispose()
        {
            Uninstaller.Uninstall();
            Config.UnregInstallerDir();
            System.IO.File.Delete(Path.Combine(Config.InstalledAppDataPath(ProductShape.Non), Config.InstallerModuleName()));
            server.Dispose();
            Directory.Delete(work, true);
        }

        private static object CallPrivate(string name, object[] args)
        {
            return typeof(Installer).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// J1/J3：Installer.Installの組むデータをCpuProductListの製品で展開し、RegInstallProductInfoの登録とEndInstallProcを行う
        /// </summary>
        private async Task<List<InstallProduct>> InstallAsCloud(string ver)
        {
            var dataList = new List<Data>
            {
                new Data
                {
                    dataPath = new List<DataPath> { new DataPath { localPath = Environment.Is64BitOperatingSystem ? "InsMan.Data.AsCloudData_x64.zip" : "InsMan.Data.AsCloudData_x86.zip" } },
                    installVer = ver
                }
            };
            var products = new List<InstallProduct>
            {
                new InstallProduct { installTargetDir = installDir, ProductIdShape = ProductShape.AsCloud, DataIdShape = DataShape.AsCloud_Program, dataList = dataList, text = "プログラム" }
            };
            Cmn.File.CreateDir(installDir);
            Assert.True(await Install.ExtractTaskAsync(products[0], installDir));

            // RegInstallProductInfo（AsCloud、InstallMode.Non）
            Config.RegInstallTargetDir(installDir, ProductShape.AsCloud);
            Install.RegInstallInfoToWindows(installDir, products[0], InstallMode.Non);
            Config.SaveInstallerData(installDir, ProductShape.AsCloud, new InstallerData { NetType = NetConnectionType.Online, Option = OptionInstall.Non });
            Config.SaveInstalledProductInfo(products, ProductShape.AsCloud);

            Log.InitUserInfo("C001", "pass", "使用者", LogType.Install);
            await (Task)CallPrivate("EndInstallProc", new object[] { installDir });
            return products;
        }

        [Fact]
        public async Task InstallExtractsAndRegistersTheProgram()
        {
            await InstallAsCloud(Config.GetInstallerVer());

            Assert.True(System.IO.File.Exists(Path.Combine(installDir, "as-cloud.exe")));
            Assert.True(Config.ReadInstallTargetDir(out var dir, ProductShape.AsCloud));
            Assert.Equal(installDir, dir);
            using (var key = Registry.LocalMachine.OpenSubKey(uninstallKey))
            {
                Assert.EndsWith("/UninstallProductId 9", (string)key.GetValue("UninstallString"));
            }
            using (var key = Registry.LocalMachine.OpenSubKey(appPathsKey))
            {
                Assert.Equal(Path.Combine(installDir, "as-cloud.exe"), (string)key.GetValue(""));
            }
            Config.LoadInstalledProductInfo(out var list, installDir, ProductShape.AsCloud, true);
            Assert.Equal(Config.GetInstallerVer(), list.Single(p => p.DataIdShape == DataShape.AsCloud_Program).dataList.Single().installVer);

            // 初期会社登録がサーバーに届く
            var companies = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(dataDir, "companies.json")));
            Assert.Equal("pass", (string)companies["C001"]["password"]);

            // InitUserInfoの後のログが、送信待ちを終えた時にはサーバーに届いている
            Log.WaitPostEnd();
            Assert.Contains("初期会社名登録終了", System.IO.File.ReadAllText(Path.Combine(dataDir, "log.txt")));

            // データが二つあっても、先に展開したもの（最初の進捗で作るファイル）は消えない
            var first = Path.Combine(installDir, "first.dat");
            int count = 0;
            Install.ExtractProgressChangedHandler onExtract = (s, e, n, m, i) => { if (count++ == 0) System.IO.File.WriteAllText(first, ""); };
            Install.OnExtractProgressChanged += onExtract;
            try
            {
                var two = new[] { "InsMan.Data.AsCloudData_x64.zip", "InsMan.Data.AsCloudData_x86.zip" }
                    .Select(zip => new Data { installVer = "1.0.0", dataPath = new List<DataPath> { new DataPath { localPath = zip } } }).ToList();
                Assert.True(await Install.ExtractTaskAsync(new InstallProduct { ProductIdShape = ProductShape.AsCloud, DataIdShape = DataShape.AsCloud_Program, dataList = two }, installDir));
                Assert.True(System.IO.File.Exists(first));
            }
            finally
            {
                Install.OnExtractProgressChanged -= onExtract;
            }
        }

        [Fact]
        public async Task SecondRunRepairsSameVersionAndUpdatesOlder()
        {
            await InstallAsCloud(Config.GetInstallerVer());
            var args = new object[] { null };
            Assert.True((bool)CallPrivate("IsInstalledAsCloud", args));
            Assert.True(Config.IsSameVer((string)args[0], Config.GetInstallerVer()));

            // 古いバージョンを記録し直すと更新（同じデータIDは新しいものが残るので情報を消してから）
            Config.DeleteInstalledProductInfo(installDir, new InstallProduct { ProductIdShape = ProductShape.AsCloud });
            await InstallAsCloud("0.9.0");
            Assert.True((bool)CallPrivate("IsInstalledAsCloud", args));
            Assert.True(Config.IsNewVer(Config.GetInstallerVer(), (string)args[0]));
        }

        [Fact]
        public async Task UninstallRemovesEverythingTheInstallRegistered()
        {
            await InstallAsCloud(Config.GetInstallerVer());
            var desktop = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "物件管理クラウド.url");
            Assert.Single(desktop);

            Assert.True(Uninstaller.Uninstall());

            Assert.False(Config.ReadInstallTargetDir(out var dir, ProductShape.AsCloud));
            Assert.Equal(string.Empty, dir);
            Assert.Null(Registry.LocalMachine.OpenSubKey(uninstallKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(appPathsKey));
            Assert.False(System.IO.File.Exists(desktop[0]));
            Assert.Empty(Directory.GetFiles(Path.Combine(installDir, "InstallerData")));

            // 何もインストールされていなくても最後まで通る
            Uninstaller.AllUninstall();
        }

        [Fact]
        public void MaintenanceInfoIsReadAsStopOrNoStop()
        {
            var path = Path.Combine(dataDir, "maintenance.json");
            System.IO.File.WriteAllText(path, "{\"installStop\":true,\"stopMsg\":\"メンテナンス中です\"}");
            var info = Install.DonwloadMaintenanceInfo();
            Assert.True(info.installStop);
            Assert.Equal("メンテナンス中です", info.stopMsg);

            System.IO.File.WriteAllText(path, "{\"installStop\":false,\"stopMsg\":\"\"}");
            Assert.False(Install.DonwloadMaintenanceInfo().installStop);
        }

        [Fact]
        public async Task LicenceServerGivesNoLicence()
        {
            var list = await WebLi.GetAllInfoTaskAsync("C001", "pass");
            Assert.Null(list);
            Assert.False(WebLi.GetSelectLicenseInfo(out var license, out var disp, ProductShape.AsCloud, list));
        }

        [Fact]
        public async Task UpdateDownloadsChecksRunsInstallationAndExtracts()
        {
            // サーバーのデータ：差分のzip、Installation.exeとその設定
            var files = Path.Combine(dataDir, "files");
            Directory.CreateDirectory(Path.Combine(files, "AsCloud", "Update"));
            Directory.CreateDirectory(Path.Combine(files, "Installation"));
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("as-cloud.exe", "1.0.1");
                zip.Save(Path.Combine(files, "AsCloud", "Update", "AsCloudData_1.0.1.zip"));
            }
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installation.exe"), Path.Combine(files, "Installation", "Installation.exe"));
            System.IO.File.WriteAllText(Path.Combine(dataDir, "installation.json"),
                "[{\"productId\":\"9\",\"ver\":\"1.0.1\",\"localPath\":\"AsCloud/1.0.1/Installation.exe\",\"remotePath\":\"{ServerUrl}/files/Installation/Installation.exe\"}]");

            var product = new InstallProduct
            {
                installTargetDir = installDir,
                ProductIdShape = ProductShape.AsCloud,
                DataIdShape = DataShape.AsCloud_Program,
                dataList = new List<Data>
                {
                    new Data
                    {
                        installVer = "1.0.1",
                        dataPath = new List<DataPath> { new DataPath { localPath = "AsCloudData_1.0.1.zip", remotePath = server.Url + "/files/AsCloud/Update/AsCloudData_1.0.1.zip" } }
                    }
                }
            };
            var started = DateTime.Now.AddSeconds(-1);
            Cmn.File.CreateDir(installDir);
            try
            {
                Assert.True(await Install.DownloadAndCheckSecurityInstallation(product));
                Assert.True(await Install.DownloadResumeTaskAsync(product));
                Assert.True(await Install.ExtractResumeTaskAsync(product, installDir, Config.GetOverWriteIgnoreList(ProductShape.AsCloud, installDir)));
                Assert.Equal("1.0.1", System.IO.File.ReadAllText(Path.Combine(installDir, "as-cloud.exe")));

                // Installation.exeが展開の前後に呼ばれた
                var logDir = Path.GetDirectoryName(InstallLog.InstallationMsgPath("x"));
                var msgs = Directory.GetFiles(logDir, "Installation_*.log")
                    .Where(f => started <= System.IO.File.GetLastWriteTime(f))
                    .Select(f => System.IO.File.ReadAllText(f))
                    .Where(t => t.Contains(installDir)).ToList();
                Assert.Contains(msgs, m => m.Contains("Event=Before") && m.Contains("Type=Update"));
                Assert.Contains(msgs, m => m.Contains("Event=After"));

                // 退避したInstallation.exeでのアンインストールは終わるまで待つ
                var logs = Directory.GetFiles(logDir, "Installation_*.log");
                Assert.True(Install.DoUninstall(product));
                Assert.Contains(Directory.GetFiles(logDir, "Installation_*.log").Except(logs), f => System.IO.File.ReadAllText(f).Contains("Event=Uninstall"));
            }
            finally
            {
                if (Directory.Exists(Config.InstalledAppDataPath(ProductShape.AsCloud)))
                {
                    Directory.Delete(Config.InstalledAppDataPath(ProductShape.AsCloud), true);
                }
            }
        }
    }
}
