/*
 * Signs in to the license server with a company ID and password, and keeps those login details in
 * local text files. GetAllInfo and GetAllInfoTaskAsync post the credentials, decode the reply as
 * Shift_JIS and turn its XML into LiInfo objects through ToWebLiInfo. GetSelectLicenseInfo then
 * narrows that list for one product. DwonloadProductVer and DownloadAsCloudVer run the same
 * selection and, where a choice page would be shown, fill each license's Ver from downloaded
 * product data. Login details are stored as key=value lines, with separate files for the As,
 * AsCloud, trial and older Login.dat cases. Both network calls set
 * ServicePointManager.SecurityProtocol, which is process-wide.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

namespace InsMan.Cmn
{
    //##########################################################################
    //##########################################################################
    #region WebLi
    //##########################################################################
    /// <summary>
    /// ＷＥＢライセンス認証
    /// </summary>
    public static class WebLi
    {
        //##########################################################################
        // 名前定義
        //##########################################################################
        private const string KeyId = "会社ID";
        /// <summary>
        /// These keys and KeyId name the key=value lines in the saved login file; KeyId also names
        /// the company ID field posted to the license server.
        /// </summary>
        private const string KeyPass = "ﾊﾟｽﾜｰﾄﾞ";
        private const string KeyName = "使用者名";
        private const string keySave = "保存";
        //##########################################################################
        // SSL証明書回避用
        //##########################################################################
        /// <summary>
        /// デバック用の証明書
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            if (error == SslPolicyErrors.None)
            {
                return true;
            }

            Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'",
                cert.Subject,
                error.ToString());

            return false;
        }

        /// <summary>
        /// SSL証明書を常にスルーするコールバック
        /// </summary>
        private static bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// デバック用の証明書を有効にする
        /// </summary>
        private static void SetDebugSSL()
        {
        }
        //##########################################################################
        // ライセンス情報取得
        //##########################################################################
        public static List<LiInfo> GetAllInfo(string companyId, string pass)
        {
            // TLS設定
            // https://githubja.com/AzureAD/azure-activedirectory-library-for-dotnet/wiki/.NET-Tls#additional-notes-for-net-framework-462
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this limits every later
                // connection made through it in the process to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }

            SetDebugSSL();

            var uri = new Uri(Config.ServerApi(WebAPI.License));
            // The reply bytes are decoded below with Config.enc_shift_jis, not with the Encoding
            // set on this client.
            var wc = new WebClientProxy
            {
                Encoding = System.Text.Encoding.UTF8
            };

            try
            {
                var data = new NameValueCollection
                {
                    { KeyId, companyId },
                    { "パスワード", pass }
                };
                var bytes = wc.UploadValues(uri, data);
                // ToWebLiInfo's return value is ignored. A reply whose root element has no
                // children therefore gives an empty list, while an XML parse error is thrown and
                // ends in the catch below.
                var log = Config.enc_shift_jis.GetString(bytes);
                ToWebLiInfo(out var liList, log);
                return liList;
            }
            catch (Exception e)
            {
                // A network or parse failure is logged and the method falls through to return
                // null. The finally block has already disposed the client by then.
                Log.InstallStep("ライセンス認証失敗：" + e.Message, true);
            }
            finally
            {
                wc.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Gives the installVer of the release with the latest date that is not after checkTime.
        /// Entries whose release text does not parse as a date are skipped. A null product, or no
        /// qualifying entry, gives an empty string.
        /// </summary>
        private static string GetLatestDataVer(InstallProduct product, DateTime checkTime)
        {
            if (product == null)
            {
                return string.Empty;
            }

            string ver = string.Empty;

            // 指定した保守期限以前の最新のバージョンを残す
            DateTime checkDateTime = DateTime.MinValue;
            foreach (var data in product.dataList)
            {
                if (DateTime.TryParse(data.release, out DateTime dt))
                {
                    // A release dated exactly checkTime is kept. Only releases strictly after it
                    // are skipped.
                    if (checkTime < dt)
                    {
                        continue;
                    }

                    // The strict comparison keeps the first entry when two share the latest date.
                    // For example, with releases on days 10, 20 and 30 and checkTime on day 25,
                    // day 30 is skipped and day 20's version is returned.
                    if (checkDateTime < dt)
                    {
                        checkDateTime = dt;
                        ver = data.installVer;
                    }
                }
            }

            return ver;
        }

        /// <summary>
        /// Downloads the install configuration for the product number and returns the child entry
        /// for the product's main program. It gives null when the download, the child list or the
        /// matching child is missing.
        /// </summary>
        private static async Task<InstallProduct> DownloadProductUpdateInfo(ProductShape shape)
        {
            InstallProductConfig installProductConfig = new InstallProductConfig();
            var product = await installProductConfig.DownloadInstallConfigTaskAsync((int)shape);
            if (product == null)
            {
                return null;
            }

            if (product.children == null)
            {
                return null;
            }

            DataShape mainProductData = Config.GetMainProgramDataShape(shape);

            var mainProduct = product.children.Find(p => p.DataIdShape == mainProductData);
            if (mainProduct == null)
            {
                return null;
            }

            return mainProduct;
        }

        /// <summary>
        /// Picks which of the product's licenses to use and whether a selection page should be
        /// shown. It returns false, with an empty list, when the input is null or has no license
        /// for the product.
        /// </summary>
        public static bool GetSelectLicenseInfo(out List<LiInfo> license, out bool dispSelLicensePage, ProductShape productShape, List<LiInfo> allLicenseList)
        {
            license = new List<LiInfo>();
            dispSelLicensePage = false;

            if (allLicenseList == null)
            {
                return false;
            }

            // Matching goes through Config.GetWebLiProductShape, because the server's product IDs
            // are a different enum from ProductShape.
            var liInfoList = allLicenseList.FindAll(info => info.ProductId == Config.GetWebLiProductShape(productShape));
            if (liInfoList == null)
            {
                return false;
            }

            if (liInfoList.Count() <= 0)
            {
                return false;
            }

            // Sorts in place by ascending LicenseId. FindAll made a new list, so the caller's
            // allLicenseList keeps its order. Every "first" pick below is therefore the lowest
            // license ID.
            liInfoList.Sort((a, b) => a.LicenseId - b.LicenseId);

            // In debug mode a single license is taken directly; two or more always bring up the
            // selection page, whatever their maintenance state.
            if (Config.DebugMode)
            {
                if (liInfoList.Count() == 1)
                {
                    var licensePack = liInfoList.FirstOrDefault();
                    if (licensePack == null)
                    {
                        return false;
                    }

                    dispSelLicensePage = false;
                    license.Add(licensePack);
                }
                else
                {
                    dispSelLicensePage = true;
                    license.AddRange(liInfoList);
                }

                return true;
            }

            // Trial mode never shows the page and takes the lowest-ID license.
            if (Trial.TrialMode)
            {
                var licensePack = liInfoList.FirstOrDefault();
                if (licensePack == null)
                {
                    return false;
                }

                dispSelLicensePage = false;
                license.Add(licensePack);
                return true;
            }

            // If even one license lacks maintenance, all of them are offered on the selection
            // page. Only when every license is a maintenance user is one chosen automatically.
            if (liInfoList.Exists(l => !l.IsMaintenanceUser))
            {
                dispSelLicensePage = true;
                license.AddRange(liInfoList);
            }
            else
            {
                var licensePack = liInfoList.FirstOrDefault();
                if (licensePack == null)
                {
                    return false;
                }

                // For the As product, the first non-EcoNavi license replaces an EcoNavi one at the
                // front. If none exists, the EcoNavi license stays.
                if (productShape == ProductShape.As && licensePack.IsEcoNavi())
                {
                    var asLicensePack = liInfoList.Find(l => !l.IsEcoNavi());
                    if (asLicensePack != null)
                    {
                        licensePack = asLicensePack;
                    }
                }

                dispSelLicensePage = false;
                license.Add(licensePack);
            }
            return true;
        }

        /// <summary>
        /// Groups the given licenses by product shape, in enum order, skipping Non and CpuInfo.
        /// Licenses whose ProductId matches no remaining shape are dropped from the result. The
        /// same LiInfo objects are returned, so setting Ver here also changes them in checkLicence.
        /// </summary>
        public static async Task<List<LiInfo>> DwonloadProductVer(List<LiInfo> checkLicence)
        {
            List<LiInfo> newList = new List<LiInfo>();
            foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
            {
                if (shape == ProductShape.Non || shape == ProductShape.CpuInfo)
                {
                    continue;
                }

                var findLicenseList = checkLicence.FindAll(info => info.ProductId == Config.GetWebLiProductShape(shape));
                if (findLicenseList == null || findLicenseList.Count() <= 0)
                {
                    continue;
                }

                // ライセンス選択処理実行
                GetSelectLicenseInfo(out List<LiInfo> license, out bool dispSelectLicenseDlg, shape, findLicenseList);

                if (dispSelectLicenseDlg)
                {
                    // Each await downloads one product's configuration in turn. A failed download
                    // gives null, and every license for that shape then gets an empty Ver.
                    InstallProduct product = await DownloadProductUpdateInfo(shape);

                    foreach (var l in findLicenseList)
                    {
                        // Ver becomes the newest release this license's maintenance limit still
                        // covers, worked out by GetLatestDataVer.
                        l.Ver = GetLatestDataVer(product, l.MaintenanceLimit);
                        newList.Add(l);
                    }
                }
                else
                {
                    // When no selection page would be shown, the licenses go through with Ver
                    // unchanged.
                    newList.AddRange(findLicenseList);
                }
            }
            return newList;
        }

        /// <summary>
        /// Follows the same steps as DwonloadProductVer, but for the AsCloud shape only; every
        /// other enum value is skipped.
        /// </summary>
        public static async Task<List<LiInfo>> DownloadAsCloudVer(List<LiInfo> checkLicence)
        {
            List<LiInfo> newList = new List<LiInfo>();
            foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
            {
                if (shape != ProductShape.AsCloud)
                {
                    continue;
                }

                var findLicenseList = checkLicence.FindAll(info => info.ProductId == Config.GetWebLiProductShape(shape));
                if (findLicenseList == null || findLicenseList.Count() <= 0)
                {
                    continue;
                }

                // ライセンス選択処理実行
                GetSelectLicenseInfo(out List<LiInfo> license, out bool dispSelectLicenseDlg, shape, findLicenseList);

                if (dispSelectLicenseDlg)
                {
                    InstallProduct product = await DownloadProductUpdateInfo(shape);

                    foreach (var l in findLicenseList)
                    {
                        l.Ver = GetLatestDataVer(product, l.MaintenanceLimit);
                        newList.Add(l);
                    }
                }
                else
                {
                    newList.AddRange(findLicenseList);
                }
            }
            return newList;
        }

        /// <summary>
        /// Async form of GetAllInfo with the same request, decoding and parsing. It also returns
        /// null after logging any failure.
        /// </summary>
        public static async Task<List<LiInfo>> GetAllInfoTaskAsync(string companyId, string pass)
        {
            // TLS設定
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }

            SetDebugSSL();

            var uri = new Uri(Config.ServerApi(WebAPI.License));
            var wc = new WebClientProxy
            {
                Encoding = System.Text.Encoding.UTF8
            };

            try
            {
                var data = new NameValueCollection
                {
                    { KeyId, companyId },
                    { "パスワード", pass }
                };
                // NetWork.Timeout wraps the upload with NetWork.DefaultTimeout. Any exception
                // raised while awaiting is caught below, like a parse error.
                var task = NetWork.Timeout(wc.UploadValuesTaskAsync(uri, data), NetWork.DefaultTimeout);
                var bytes = await task;
                var log = Config.enc_shift_jis.GetString(bytes);
                ToWebLiInfo(out var liList, log);
                return liList;
            }
            catch (Exception e)
            {
                Log.InstallStep("ライセンス認証失敗：" + e.Message, true);
            }
            finally
            {
                wc.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Expects a root element holding LicenseSet elements. Each non-empty child of a LicenseSet
        /// becomes one LiInfo, filled from that child's named sub-elements. It returns false only
        /// when the root has no children; LoadXml errors are thrown to the caller.
        /// </summary>
        private static bool ToWebLiInfo(out List<LiInfo> liList, string strXml)
        {
            liList = new List<LiInfo>();

            var xml = new XmlDocument();
            // With XmlResolver null, LoadXml resolves no external DTDs or entities named in the
            // server reply.
            xml.XmlResolver = null;
            xml.LoadXml(strXml);

            var xe = xml.DocumentElement;
            if (!xe.HasChildNodes)
            {
                return false;
            }

            foreach (XmlNode empList in xe.ChildNodes)
            {
                // Root children that are empty, or not named LicenseSet, are skipped without
                // affecting the result.
                if (empList.HasChildNodes == false
                    || empList.Name != "LicenseSet")
                {
                    continue;
                }

                foreach (XmlNode user in empList.ChildNodes)
                {
                    if (user.HasChildNodes == false)
                    {
                        continue;
                    }

                    // A license element with none of the known fields still adds a LiInfo holding
                    // only default values.
                    LiInfo info = new LiInfo();

                    foreach (XmlNode node in user.ChildNodes)
                    {
                        var inner = node.Name;
                        switch (inner)
                        {
                            case "製品名":
                                info.ProductName = node.InnerText;
                                break;

                            case "保守期限":
                                if (!DateTime.TryParse(node.InnerText, out DateTime maintenanceLimit))
                                {
                                    break;
                                }
                                info.MaintenanceLimit = maintenanceLimit;
                                break;

                            case "製品ID":
                                // int.TryParse leaves 0 when the text does not parse, so a bad or
                                // missing ID becomes 0 here, cast to WebLiProductShape.
                                int.TryParse(node.InnerText, out int productId);
                                info.ProductId = (WebLiProductShape)productId;
                                break;

                            case "ライセンス名":
                                info.LicenseName = node.InnerText;
                                break;

                            case "ライセンスID":
                                int.TryParse(node.InnerText, out int licId);
                                info.LicenseId = licId;
                                break;

                            case "製品構成BITSet":
                                if (!node.HasChildNodes)
                                {
                                    break;
                                }
                                // Each child holds a bit value and a 1-based "number" attribute
                                // that picks the slot in ProductCompositeBit.
                                foreach (XmlNode id in node.ChildNodes)
                                {
                                    long.TryParse(id.InnerText, out long value);
                                    int.TryParse(id.Attributes["number"].InnerText, out int no);
                                    // Values are OR-ed, not assigned. For example, slot 2 holding
                                    // 5 in the BITSet element and 8 in BITSetAdd ends at index 1
                                    // with 13, in either order.
                                    info.ProductCompositeBit[no - 1] |= value;
                                }
                                break;

                            case "製品構成BITSetAdd":
                                if (!node.HasChildNodes)
                                {
                                    break;
                                }
                                foreach (XmlNode id in node.ChildNodes)
                                {
                                    long.TryParse(id.InnerText, out long value);
                                    int.TryParse(id.Attributes["number"].InnerText, out int no);
                                    info.ProductCompositeBit[no - 1] |= value;
                                }
                                break;

                            case "所有本数":
                                int.TryParse(node.InnerText, out int licCount);
                                info.LicenseCount = licCount;
                                break;

                            case "利用開始日":
                                if (!DateTime.TryParse(node.InnerText, out DateTime dt))
                                {
                                    break;
                                }
                                info.ServerTime = dt;
                                break;

                            case "保守一時停止":
                                if (!bool.TryParse(node.InnerText, out bool sm))
                                {
                                    break;
                                }
                                info.StopMaintenance = sm;
                                break;

                            case "保守停止理由":
                                info.MaintenanceStopMsg = node.InnerText;
                                break;
                        }
                    }

                    liList.Add(info);
                }
            }

            return true;
        }
        //##########################################################################
        // ログイン情報の保存・読込
        //##########################################################################
        private static string WebLicenseAppDir()
        {
            // The folder sits under the machine-wide common application data folder, so all users
            // share the saved login files.
            string base_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor", "WebLicense");
            // This runs on every path lookup, so the folder exists before any file is read or
            // written.
            File.CreateDir(base_dir);

            return base_dir;
        }
        private static string WebLiAD1UserFilePath()
        {
            // Login.dat is read only as a fallback, when a load is asked to accept it.
            return Path.Combine(WebLicenseAppDir(), "Login.dat");
        }
        private static string WebLiUserFilePath()
        {
            // In trial mode the As and AsCloud lookups both give Login_as_trial.dat, so the two
            // products share one saved login.
            var path = Trial.TrialMode ? "Login_as_trial.dat" : "Login_as.dat";
            return Path.Combine(WebLicenseAppDir(), path);
        }
        private static string WebLiAsCloudUserFilePath()
        {
            var path = Trial.TrialMode ? "Login_as_trial.dat" : "Login_ascl.dat";
            return Path.Combine(WebLicenseAppDir(), path);
        }
        /// <summary>
        /// Reads the As login file, or Login.dat when that is missing and loadAD1Info is true. Rows
        /// come back only when the file exists, can be read and is not empty. A read error is
        /// logged and returns false.
        /// </summary>
        private static bool LoadLoginUserText(out List<string> rows, bool loadAD1Info)
        {
            rows = new List<string>();

            string s = WebLiUserFilePath();
            if (!System.IO.File.Exists(s))
            {
                if (loadAD1Info)
                {
                    s = WebLiAD1UserFilePath();
                }
                else
                {
                    return false;
                }
            }

            if (!System.IO.File.Exists(s))
            {
                return false;
            }

            string buff = string.Empty;
            try
            {
                buff = System.IO.File.ReadAllText(s, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(s + "読込失敗：" + e.Message, true);
                return false;
            }

            if (string.IsNullOrEmpty(buff))
            {
                return false;
            }

            // Lines are split on Environment.NewLine with empty entries kept, so a trailing
            // newline gives an empty last row. A file with other line endings stays a single row.
            string[] t = buff.Split(new string[] { Environment.NewLine }, System.StringSplitOptions.None);

            rows = new List<string>(t);

            if (0 < rows.Count())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Reads the AsCloud login file. When that file is missing it falls back to
        /// LoadLoginUserText, and so to the As file and possibly Login.dat.
        /// </summary>
        private static bool LoadLoginAsCloudUserText(out List<string> rows, bool loadAD1Info)
        {
            rows = new List<string>();

            string s = WebLiAsCloudUserFilePath();
            if (!System.IO.File.Exists(s))
            {
                return LoadLoginUserText(out rows, loadAD1Info);
            }

            string buff = string.Empty;
            try
            {
                buff = System.IO.File.ReadAllText(s, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(s + "読込失敗：" + e.Message, true);
                return false;
            }

            if (string.IsNullOrEmpty(buff))
            {
                return false;
            }

            string[] t = buff.Split(new string[] { Environment.NewLine }, System.StringSplitOptions.None);

            rows = new List<string>(t);

            if (0 < rows.Count())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits on every '=' and returns only the first two parts, so "a=b=c" gives key "a" and
        /// value "b". A line with no '=' gives an empty key, which matches none of the login keys.
        /// </summary>
        private static (string key, string val) GetKeyAndVal(string line)
        {
            string[] kv = line.Split('=');

            if (kv.Count() < 2)
            {
                return (string.Empty, string.Empty);
            }

            return (kv[0], kv[1]);
        }

        /// <summary>
        /// Missing keys stay empty. If a key appears more than once, its last line wins.
        /// </summary>
        private static (string id, string pass, string name, string isSave) GetUserInfo(List<string> rows)
        {
            string id = string.Empty;
            string pass = string.Empty;
            string name = string.Empty;
            string isSave = string.Empty;

            foreach (var row in rows)
            {
                var (key, val) = GetKeyAndVal(row);

                switch (key)
                {
                    case KeyId:
                        id = val;
                        break;
                    case KeyPass:
                        pass = val;
                        break;
                    case KeyName:
                        name = val;
                        break;
                    case keySave:
                        isSave = val;
                        break;
                }
            }

            return (id, pass, name, isSave);
        }

        public static bool LoadLoginUserInfo(out string id, out string pass, out string name)
        {
            id = string.Empty;
            pass = string.Empty;
            name = string.Empty;
            // Accepts Login.dat as a fallback. It returns true once a file is read, even when some
            // fields are empty.
            if (!LoadLoginUserText(out var rows, true))
            {
                return false;
            }
            (id, pass, name, _) = GetUserInfo(rows);

            return true;
        }

        public static bool LoadLoginAsCloudUserInfo(out string id, out string pass, out string name)
        {
            id = string.Empty;
            pass = string.Empty;
            name = string.Empty;
            if (!LoadLoginAsCloudUserText(out var rows, true))
            {
                return false;
            }
            (id, pass, name, _) = GetUserInfo(rows);

            return true;
        }

        /// <summary>
        /// Gives true only when the As file (or its trial name) itself holds a non-empty ID and
        /// password. Login.dat is not consulted here.
        /// </summary>
        public static bool LoginUserInfoExists()
        {
            if (!LoadLoginUserText(out var rows, false))
            {
                return false;
            }

            (string id, string pass, _, _) = GetUserInfo(rows);

            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (string.IsNullOrEmpty(pass))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the first line whose key matches, or appends a new one, leaving other lines as
        /// they are. For example, rows ["x=1", KeyId+"=old"] with KeyId and "new" become ["x=1",
        /// KeyId+"=new"].
        /// </summary>
        private static void AppendOrUpdate(ref List<string> rows, string key, string val)
        {
            var s = string.Format("{0}={1}", key, val);

            var index = rows.FindIndex(row => GetKeyAndVal(row).key == key);

            if (index < 0)
            {
                rows.Add(s);
            }
            else
            {
                rows[index] = s;
            }
        }

        public static bool SaveLoginUserInfo(string id, string pass, string name)
        {
            // Login.dat is not used as a fallback here, and a failed load leaves rows empty. In
            // that case the file written below holds just the four keys.
            LoadLoginUserText(out var rows, false);

            // 現状と同一の場合、書き込みなし
            var (id_t, pass_t, name_t, isSave) = GetUserInfo(rows);
            // When nothing has changed the write is skipped. A false result means either no change
            // or a failed write.
            if ((id == id_t)
                && (pass == pass_t)
                && (name == name_t)
                && (isSave == "true"))
            {
                return false;
            }

            AppendOrUpdate(ref rows, KeyId, id);
            AppendOrUpdate(ref rows, KeyPass, pass);
            AppendOrUpdate(ref rows, KeyName, name);
            AppendOrUpdate(ref rows, keySave, "true");

            // Lines that are not login keys, read from the existing file, are written back
            // unchanged.
            string s = string.Join(Environment.NewLine, rows.ToArray());

            string fileName = WebLiUserFilePath();
            try
            {
                System.IO.File.WriteAllText(fileName, s, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(fileName + "書込失敗：" + e.Message, true);
                return false;
            }

            return true;
        }

        public static bool SaveLoginAsCloudUserInfo(string id, string pass, string name)
        {
            // The load can fall back to the As file. The first AsCloud save then carries the As
            // file's other lines into the new file.
            LoadLoginAsCloudUserText(out var rows, false);

            // 現状と同一の場合、書き込みなし
            var (id_t, pass_t, name_t, isSave) = GetUserInfo(rows);
            // The comparison can run against data from the As file. Identical details then skip
            // the write and leave no AsCloud file, so later loads keep using the As file.
            if ((id == id_t)
                && (pass == pass_t)
                && (name == name_t)
                && (isSave == "true"))
            {
                return false;
            }

            AppendOrUpdate(ref rows, KeyId, id);
            AppendOrUpdate(ref rows, KeyPass, pass);
            AppendOrUpdate(ref rows, KeyName, name);
            AppendOrUpdate(ref rows, keySave, "true");

            string s = string.Join(Environment.NewLine, rows.ToArray());

            string fileName = WebLiAsCloudUserFilePath();
            try
            {
                System.IO.File.WriteAllText(fileName, s, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(fileName + "書込失敗：" + e.Message, true);
                return false;
            }

            return true;
        }
    }
    #endregion
    //##########################################################################
    //##########################################################################

}
