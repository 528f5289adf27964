/*
 * Drives the installer's whole flow. It shows wizard pages in a modal window and builds flat lists
 * of products and data versions from downloaded product trees, filtered by license and by what is
 * already installed. It downloads data archives and checks them against the server ETag, then
 * extracts each archive into the target directory between a Before and an After run of a
 * per-version installation module. After each archive it copies that module to an uninstall
 * location and removes the temp folder. The static Step counter, the four stopwatches, the config
 * cache and the list of handled modules live for the whole process and are never reset here. It
 * also checks disk space per drive, detects installed products and copies settings from an older
 * installation's folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using InsMan.InsPage;
using InsMan.Window;
using Ionic.Zip;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace InsMan.Cmn
{
	public static class Install
	{
		/// <summary>
		/// Shared file name for the per-version module under each version folder and for its
		/// uninstall copy under the Uninstall folder.
		/// </summary>
		private const string installationModuleName = "Installation.exe";
		private const string updateDataCheckModulename = "cpuupdateinstallData.txt";
		/// <summary>
		/// Subfolder of the install directory that DeleteTempData removes after each archive has
		/// been processed.
		/// </summary>
		private const string tmpDirName = "installtemp";

		/// <summary>
		/// Raised from the web client's progress event, with the product and the version string of
		/// the archive being fetched.
		/// </summary>
		public delegate void ProgressChangedHandler(object sender, DownloadProgressChangedEventArgs e, InstallProduct info, String downloadVer);

		public delegate void AnalyseChangedHandler(InstallProduct info, String installVerText);

		public delegate void ExtractProgressChangedHandler(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info);

		/// <summary>
		/// The events start with empty delegates, so they can be raised directly even when no page
		/// has subscribed.
		/// </summary>
		public static event ProgressChangedHandler OnDownloadProgressChanged = delegate (object a, DownloadProgressChangedEventArgs b, InstallProduct d, String e) { };
		public static event AnalyseChangedHandler OnAnalyseProgressChanged = delegate (InstallProduct a, String b) { };
		public static event ExtractProgressChangedHandler OnExtractProgressChanged = delegate (object a, ExtractProgressEventArgs b, int d, int e, InstallProduct i) { };

		/// <summary>
		/// The name of the value, taken with Enum.GetName, is passed to the installation module as
		/// the /Event argument. Uninstall takes the implicit value 3.
		/// </summary>
		private enum InstallEvent
		{
			Non = 0,
			Before = 1,
			After = 2,
			Uninstall,
		}

		/// <summary>
		/// The name is passed as the /Type argument. Update is chosen when the archive URL has an
		/// "Update" folder segment, and New otherwise.
		/// </summary>
		private enum InstallType
		{
			Non = 0,
			New = 1,
			Update = 2,
		}

		/// <summary>
		/// Progress counter raised by the download, extract, copy and settings-copy steps across
		/// calls. It is only ever incremented here and is read from outside for progress display.
		/// </summary>
		public static int Step { get; set; } = 0;

		/// <summary>
		/// Each stopwatch is started and stopped around every item and never reset, so Elapsed is
		/// the running total for the process, not the time of the last item.
		/// </summary>
		public static Stopwatch ExtractTimeCheck { get; set; } = new Stopwatch();
		public static Stopwatch DownloadTimeCheck { get; set; } = new Stopwatch();
		public static Stopwatch CopyTimeCheck { get; set; } = new Stopwatch();
		public static Stopwatch InstallTimeCheck { get; set; } = new Stopwatch();

		/// <summary>
		/// Caches installation configs by the JSON POST body, so each product id and version pair
		/// is requested at most once per process. Only successful answers are stored.
		/// </summary>
		private static Dictionary<String, InstallationConfig> InstallationConfigDic { get; set; } = new Dictionary<String, InstallationConfig>();
		/// <summary>
		/// Full paths of installation modules already downloaded and run in this process, compared
		/// without regard to case, so a module is launched once per path.
		/// </summary>
		private static List<String> DownloadedInstallationList { get; set; } = new List<String>();

		public static String ExtractTimeToString()
		{
			// The custom format "hh" shows only the hours part of the TimeSpan, so an elapsed time
			// of 25h30m prints as "01:30:00".
			return ExtractTimeCheck.Elapsed.ToString(@"hh\:mm\:ss");
		}

		public static String DownloadTimeToString()
		{
			return DownloadTimeCheck.Elapsed.ToString(@"hh\:mm\:ss");
		}

		public static String CopyTimeToString()
		{
			return CopyTimeCheck.Elapsed.ToString(@"hh\:mm\:ss");
		}

		public static String InstallTimeToString()
		{
			return InstallTimeCheck.Elapsed.ToString(@"hh\:mm\:ss");
		}

		public static String MakeTitleText()
		{
			// A standalone product setting is checked before the trial flag. The trial suffix
			// appears only when no standalone product is configured.
			if (Config.AloneInstallProduct == ProductShape.AsVR)
			{
				return String.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.AsVR), Config.GetInstallerVer());
			}
			else if (Config.AloneInstallProduct == ProductShape.VRayServer)
			{
				return String.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.VRayServer), Config.GetInstallerVer());
			}
			else if (Config.AloneInstallProduct == ProductShape.AsCloud)
			{
				return String.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.AsCloud), Config.GetInstallerVer());
			}
			else if (Trial.TrialMode)
			{
				return String.Format("インストーラー Ver {0} 体験版", Config.GetInstallerVer());
			}
			else
			{
				return String.Format("インストーラー Ver {0}", Config.GetInstallerVer());
			}
		}

		/// <summary>
		/// 各種表示ページの呼び出し
		/// </summary>
		/// <param name="page"></param>
		/// <param name="windowHeight"></param>
		/// <param name="windowWidth"></param>
		/// <returns></returns>
		public static bool ShowPage(InstallPage page, int windowHeight = 480, int windowWidth = 600)
		{
			// The page's close and shutdown events set DialogResult, and setting DialogResult ends
			// ShowDialog. Close gives true, shutdown gives false, and closing the window any other
			// way gives null, which is returned as false.
			NaviWindow window = new NaviWindow();
			page.ShowsNavigationUI = false;
			page.OnClosePageNavigated += () =>
			{
				window.DialogResult = true;
			};
			page.OnShutdownNavigated += () =>
			{
				window.DialogResult = false;
			};
			page.OnPageChanged += (no) =>
			{
				// The title is rebuilt on every page change, so it follows the current Config and
				// Trial state rather than the state when the window opened.
				window.Title = MakeTitleText();
			};
			page.OnHiddenPageNavigated += () =>
			{
				// Hiding does not end the modal loop. ShowDialog keeps waiting until a later close
				// or shutdown event sets DialogResult.
				window.Visibility = System.Windows.Visibility.Hidden;
			};

			window.Title = MakeTitleText();
			window.ShowTitleBar = false;
			window.TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
			window.BorderThickness = new System.Windows.Thickness(1.0f);
			window.BorderBrush = System.Windows.Media.Brushes.LightSlateGray;
			window.ShowMinButton = false;
			window.ShowMaxRestoreButton = false;
			window.Height = windowHeight;
			window.Width = windowWidth;
			window.WindowTransitionsEnabled = false;
			window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

			window.Navigate(page);
			bool? ret = window.ShowDialog();
			return ret ?? false;
		}

		/// <summary>
		/// For each requested shape it resolves a target path and downloads that shape's product
		/// tree. It then flattens the tree into the result with the license whose ProductId matches
		/// the shape's web id. A shape with no matching license is skipped after its config has
		/// been downloaded. Reform and MyHomePalette go into the As directory when they are
		/// installed as an option, As is installed and its directory can be read. Otherwise they
		/// use the default path.
		/// </summary>
		public static async Task<List<InstallProduct>> DownlaodAllInstallProductList(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList, string installRootDir, OptionInstall optionType)
		{
			List<InstallProduct> installProductList = new List<InstallProduct>();
			foreach (var installShape in installProductShapeList)
			{
				String targetPath = Config.GetDefaultInstallPath(installShape, installRootDir, true);
				if (installShape == ProductShape.Reform|| installShape == ProductShape.MyHomePalette)
				{
					String installTargetDir;
					if (optionType == OptionInstall.AsOption && IsInstalled(ProductShape.As))
					{
						if (Config.ReadInstallTargetDir(out installTargetDir, ProductShape.As))
						{
							targetPath = installTargetDir;
						}
					}
				}

				InstallProductConfig installProductConfig = new InstallProductConfig();
				InstallProduct downloadInstallProduct = await installProductConfig.DownloadInstallConfigTaskAsync((int)installShape);
				// Find returns the first license whose ProductId matches, or null, which skips
				// this shape.
				LiInfo installLicense = installLicenseList.Find((li) => { return li.ProductId == Config.GetWebLiProductShape(installShape); });
				if (installLicense != null)
				{
					Log.InstallStep(String.Format("{0}へ{1}をライセンスID「{2}」の設定で簡単インストールを選択", targetPath, Config.GetProductName(installShape), installLicense.LicenseId), false);
					// The result list is passed by ref and filled by recursion, so products from
					// every shape end up in one flat list in visiting order.
					GetInstallProductDataList(ref installProductList, downloadInstallProduct, installLicense, targetPath, optionType);
				}
			}
			return installProductList;
		}
		private static bool IsExistInstallDir(String checkInstallDirPath)
		{
			// Null or empty paths count as not existing, so Directory.Exists is never called with
			// them.
			if (String.IsNullOrEmpty(checkInstallDirPath))
			{
				return false;
			}
			return Directory.Exists(checkInstallDirPath);
		}
		private static bool IsFullInstallData(Data data)
		{
			if (data.dataPath == null)
			{
				return false;
			}
			// Data counts as a full package when any of its paths carries a positive fullFileSize.
			// Null dataPath counts as not full.
			return data.dataPath.Exists((d) => { return 0 < d.fullFileSize; });
		}

		public static void AdjustFullInstallFile(ref List<Data> dataList)
		{
			// Sorting first makes FindLast pick the last full package in the order
			// Config.SortDataList leaves. An empty list or a list with no full package is only
			// sorted.
			Config.SortDataList(ref dataList);
			var fullInstallData = dataList.FindLast((d) => { return IsFullInstallData(d); });
			if (fullInstallData == null)
			{
				return;
			}
			// The chosen entry's paths are switched in place to their full variants. The DataPath
			// objects are the list's own, so other holders of the same objects see the change.
			foreach (var fullDataPath in fullInstallData.dataPath)
			{
				fullDataPath.fileSize = fullDataPath.fullFileSize;
				fullDataPath.localPath = fullDataPath.fullLocalPath;
				fullDataPath.remotePath = fullDataPath.fullRemotePath;
			}
			// Drops every entry for which Config.IsNewVer(full version, entry version) holds, so
			// the full package stands in for those entries.
			dataList.RemoveAll((d) => { return Config.IsNewVer(fullInstallData.installVer, d.installVer); });
		}
		/// <summary>
		/// Prunes the tree in place. Children that Config.IsSkipInstallData marks for AsOption are
		/// dropped, and the remaining children are pruned recursively. A null product or null
		/// children list is left as it is.
		/// </summary>
		public static void RemoveSkipInstallData(ref InstallProduct product)
		{
			if (product == null)
			{
				return;
			}
			if (product.children != null)
			{
				var childrenList = new List<InstallProduct>();
				for (int i = 0; i < product.children.Count(); ++i)
				{
					var child = product.children[i];
					if (!Config.IsSkipInstallData(child.DataIdShape, OptionInstall.AsOption))
					{
						RemoveSkipInstallData(ref child);
						// A child is kept when it is a leaf (null children) or still has children
						// after pruning. A group whose children were all skipped ends up with an
						// empty list and is dropped.
						if (child.children == null || child.children.Count() != 0)
						{
							childrenList.Add(child);
						}
					}
				}
				product.children = childrenList;
			}
		}

		/// <summary>
		/// The repair variant keeps only data that is licensed and already installed, then folds it
		/// to the last full package. Unlike the install variant it does not set installTargetDir.
		/// Nodes are changed in place and added only when data remains, and children are always
		/// visited. installLicense is dereferenced, so it must not be null.
		/// </summary>
		public static void GetRepairProductDataList(ref List<InstallProduct> productList, InstallProduct checkProduct, LiInfo installLicense, List<InstallProduct> installedProductList)
		{
			if (checkProduct.dataList != null)
			{
				List<Data> dataList = checkProduct.dataList;
				Config.RemoveNonLicenseData(ref dataList, installLicense, checkProduct.DataIdShape);
				Config.RemoveNonInstalledData(ref dataList, installedProductList, checkProduct.DataIdShape);
				AdjustFullInstallFile(ref dataList);
				checkProduct.dataList = dataList;
				checkProduct.licenseId = installLicense.LicenseId;
				checkProduct.ProductIdShape = Config.GetProductShape(installLicense.ProductId);
				if (0 < checkProduct.dataList.Count())
				{
					productList.Add(checkProduct);
				}
			}
			if (checkProduct.children != null)
			{
				foreach (var checkChild in checkProduct.children)
				{
					GetRepairProductDataList(ref productList, checkChild, installLicense, installedProductList);
				}
			}
		}

		/// <summary>
		/// Adds each node of the tree that Config.DefaultInstalledData selects, after trimming its
		/// data to the license and folding it to the last full package. Each added node is tagged
		/// with the license, product shape and target directory. Children are visited even when
		/// their parent is not selected, so a deselected group can still add selected children.
		/// </summary>
		public static void GetInstallProductDataList(ref List<InstallProduct> productList, InstallProduct checkProduct, LiInfo installLicense, String installTargetDir, OptionInstall optionType)
		{
			if (checkProduct == null)
			{
				return;
			}
			if (Config.DefaultInstalledData(checkProduct, installLicense, optionType))
			{
				if (checkProduct.dataList != null)
				{
					List<Data> dataList = checkProduct.dataList;
					Config.RemoveNonLicenseData(ref dataList, installLicense, checkProduct.DataIdShape);
					AdjustFullInstallFile(ref dataList);
					checkProduct.dataList = dataList;
					checkProduct.licenseId = installLicense.LicenseId;
					checkProduct.ProductIdShape = Config.GetProductShape(installLicense.ProductId);
					checkProduct.installTargetDir = installTargetDir;
					if (0 < checkProduct.dataList.Count())
					{
						productList.Add(checkProduct);
					}
				}
			}
			if (checkProduct.children != null)
			{
				foreach (var checkChild in checkProduct.children)
				{
					GetInstallProductDataList(ref productList, checkChild, installLicense, installTargetDir, optionType);
				}
			}
		}
		private static bool IsUpdateDataFile(DataPath dataPath)
		{
			// The URL is split on '/' and any segment equal to "Update", ignoring case, marks
			// update data. For example ".../Update/a.zip" is update data, while
			// ".../Updates/a.zip" is not.
			String[] dirPath = dataPath.remotePath.Split(new char[] { '/' });
			return Array.Exists(dirPath, (dirName) => { return String.Compare(dirName, "Update", true) == 0; });
		}
		private static String GetInstallationModluePath(InstallProduct info, Data data, List<LocalInstallData> localInstallDataList)
		{
			// Looks up the local install data for the product shape, then the installation entry
			// with the same version. If either lookup fails, the empty string is returned, which
			// the caller treats as a failure.
			var localInstallData = localInstallDataList.Find((d) => { return d.shape == info.ProductIdShape; });
			if (localInstallData == null)
			{
				return string.Empty;
			}
			var installationConfig = localInstallData.installationList.Find((i) => { return Config.IsSameVer(i.ver, data.installVer); });
			if (installationConfig == null)
			{
				return string.Empty;
			}
			return installationConfig.localPath;
		}
		public static async Task<bool> ExtractTaskAsync(InstallProduct info, String installDir)
		{
			// Clears the target directory before extracting. If it cannot be cleared, nothing is
			// extracted.
			if (!InsMan.Cmn.File.DeleteAllFiles(installDir))
			{
				return false;
			}
			foreach (var data in info.dataList)
			{
				foreach (var dataPath in data.dataPath)
				{
					// Paths with no localPath have no embedded resource name and are skipped
					// without counting a Step.
					if (dataPath.localPath == null)
					{
						continue;
					}
					ExtractTimeCheck.Start();
					++Step;
					Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
					// localPath is used as the name of a manifest resource in the running
					// assembly, so the archive is read from inside the executable rather than from
					// disk.
					using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dataPath.localPath))
					{
						if (!await ExtractInstallDataToRootTaskAsync(stream, installDir, info))
						{
							return false;
						}
					}
					ExtractTimeCheck.Stop();
					Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.ExtractTimeToString());
				}
			}
			return true;
		}

		/// <summary>
		/// Offline variant. Archives are read from files below the executable's folder, and modules
		/// come from localInstallDataList instead of the server. Each path runs Before, extract,
		/// After, module backup and temp cleanup in order, and the first failure aborts everything
		/// left. Step is raised once for every path and once more for each path that has a
		/// localPath.
		/// </summary>
		public static async Task<bool> CopyTaskAsync(InstallProduct info, String installDir, List<LocalInstallData> localInstallDataList)
		{
			if (localInstallDataList == null)
			{
				return false;
			}
			String rootDir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (var data in info.dataList)
			{
				foreach (var dataPath in data.dataPath)
				{
					++Step;
					if (dataPath.localPath == null)
					{
						continue;
					}
					String dataFilePath = Path.Combine(rootDir, dataPath.localPath);
					// A listed archive that is missing from disk is a hard failure, not a skip.
					if (!System.IO.File.Exists(dataFilePath))
					{
						Log.InstallStep(dataFilePath + "が見つかりません", true);
						return false;
					}
					ExtractTimeCheck.Start();
					++Step;
					Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
					bool isUpdateDataFile = IsUpdateDataFile(dataPath);
					String installationModluePath = GetInstallationModluePath(info, data, localInstallDataList);
					if (String.IsNullOrEmpty(installationModluePath))
					{
						Log.InstallStep(installationModluePath + "が見つかりません", true);
						return false;
					}
					// The connection type reaches the module as the integer /NetType argument. It
					// is Intranet only for the ZALVALIX enterprise setting.
					NetConnectionType connectionType = (Config.Enterprise == EnterpriseShape.ZALVALIX) ? NetConnectionType.Intranet : NetConnectionType.Online;
					if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.Before, connectionType))
					{
						return false;
					}
					if (!await ExtractInstallDataToRootTaskAsync(installDir, dataFilePath, info))
					{
						return false;
					}
					if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.After, connectionType))
					{
						return false;
					}
					// After a successful After run the module is copied for uninstall use before
					// the temp folder is cleared.
					MoveInstallationModule(installationModluePath, info.DataIdShape);
					DeleteTempData(installDir);
					ExtractTimeCheck.Stop();
					Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.ExtractTimeToString());
				}
			}
			return true;
		}

		/// <summary>
		/// Makes sure an installation module is available for every data entry that has paths,
		/// downloading and running it where needed. A null dataList counts as success. The first
		/// entry whose module cannot be obtained returns false, and exceptions are logged and
		/// return false.
		/// </summary>
		public static async Task<bool> DownloadAndCheckSecurityInstallation(InstallProduct installProduct)
		{
			try
			{
				if (installProduct.dataList == null)
				{
					return true;
				}
				foreach (var data in installProduct.dataList)
				{
					if (data.dataPath == null || data.dataPath.Count() <= 0)
					{
						continue;
					}
					String installationModulePath = await DownloadInstallationTaskAsync(installProduct, data);
					if (String.IsNullOrEmpty(installationModulePath))
					{
						return false;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep(String.Format("Installationのダウンロード失敗:{0}", e.Message), true);
				return false;
			}
		}
		public static String MakeDownloadLocalPath(DataPath dataPath, bool createDirFlg, String installTargetDir)
		{
			// Downloads go under <installTargetDir>\InstallerData. By default only the last
			// segment of the URL is kept as the file name.
			String rootDir = MakeInstallDataFileDir(installTargetDir);
			String fileName = System.IO.Path.GetFileName(dataPath.remotePath);
			//AWSの「CloudFront」の「/」以下をアプリ上のパホルダ階層にする設定
			String cloudFrontStr = "cloudfront.net/";
			if (dataPath.remotePath == null)
			{
				return String.Empty;
			}
			int index = dataPath.remotePath.IndexOf(cloudFrontStr);
			if (0 <= index)
			{
				fileName = dataPath.remotePath.Substring(index + cloudFrontStr.Length);
			}
			String localDataFilePath = System.IO.Path.Combine(rootDir, fileName);
			// With false no folder is created, which lets size checks call this without side
			// effects.
			if (createDirFlg)
			{
				InsMan.Cmn.File.CreateDir(System.IO.Path.GetDirectoryName(localDataFilePath));
			}
			return localDataFilePath;
		}

		public enum CheckDataFileMode
		{
			DownloadSize = 0,
			ExtractSize = 1,
		}

		/// <summary>
		/// Sums the sizes of a product's paths in bytes via Config.MbyteToByte. A path whose
		/// archive is already present, either beside the executable or in the download folder,
		/// counts only for ExtractSize. A missing one counts for both modes. For example, two 100
		/// MB paths with one already downloaded give 100 MB for DownloadSize and 200 MB for
		/// ExtractSize. A null product or dataList gives 0.
		/// </summary>
		public static double CheckDataFileSize(InstallProduct product, CheckDataFileMode mode)
		{
			if (product == null)
			{
				return 0.0;
			}

			if (product.dataList == null)
			{
				return 0.0;
			}

			double byteSize = 0;
			String rootDir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (var data in product.dataList)
			{
				foreach (var dataPath in data.dataPath)
				{
					// A null localPath maps to the empty string, for which File.Exists is false,
					// so only the download folder is checked.
					String dataFilePath = dataPath.localPath == null ? string.Empty : System.IO.Path.Combine(rootDir, dataPath.localPath);
					String downloadFilePath = MakeDownloadLocalPath(dataPath, false, product.installTargetDir);
					if (System.IO.File.Exists(dataFilePath) || System.IO.File.Exists(downloadFilePath))
					{
						if (mode == CheckDataFileMode.ExtractSize)
						{
							byteSize += Config.MbyteToByte(dataPath.fileSize);
						}
					}
					else
					{
						if (mode == CheckDataFileMode.ExtractSize || mode == CheckDataFileMode.DownloadSize)
						{
							byteSize += Config.MbyteToByte(dataPath.fileSize);
						}
					}
				}
			}
			return byteSize;
		}

		/// <summary>
		/// Fetches every archive that is neither beside the executable nor already downloaded with
		/// a hash equal to the server ETag, so a rerun resumes where the last one stopped. Each
		/// fetched file is verified against the ETag, and an access error or hash mismatch stops
		/// the whole run with false. Step is raised for every path, skipped ones included, so the
		/// count stays in line with the number of paths.
		/// </summary>
		public static async Task<bool> DownloadResumeTaskAsync(InstallProduct info)
		{
			String rootDir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (var data in info.dataList)
			{
				foreach (var dataPath in data.dataPath)
				{
					++Step;
					if (dataPath.localPath != null && System.IO.File.Exists(System.IO.Path.Combine(rootDir, dataPath.localPath)))
					{
						continue;
					}
					String downloadVer = data.installVer;
					// The analyse event is raised before the hash check of an existing file and
					// again after a download, while the fresh file is being verified.
					OnAnalyseProgressChanged(info, downloadVer);
					String downloadDataFilePath = MakeDownloadLocalPath(dataPath, true, info.installTargetDir);
					if (!await IsDownloaded(dataPath.remotePath, downloadDataFilePath))
					{
						using WebClientProxy webClient = new WebClientProxy();
						webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler((s, e) =>
						{
							OnDownloadProgressChanged(s, e, info, downloadVer);
						});
						DownloadTimeCheck.Start();
						Log.DownloadStart(info.ProductIdShape, info.DataIdShape, downloadVer);
						try
						{
							await webClient.DownloadFileTaskAsync(dataPath.remotePath, downloadDataFilePath);
						}
						catch (System.Exception e)
						{
							Log.InstallStep(dataPath.remotePath + "のアクセス失敗：" + e.Message, true);
							return false;
						}
						DownloadTimeCheck.Stop();
						OnAnalyseProgressChanged(info, downloadVer);
						if (!await SuccessDownload(dataPath.remotePath, downloadDataFilePath))
						{
							Log.InstallStep(dataPath.remotePath + "のダウンロード失敗：ダウンロードしたファイルが正しいファイルであるかどうかのチェックに失敗しました。", true);
							return false;
						}
						Log.DownloadEnd(info.ProductIdShape, info.DataIdShape, downloadVer, Install.DownloadTimeToString());
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Resume variant of the extraction. Only paths with a localPath are considered. The
		/// archive beside the executable is preferred, and the downloaded copy under InstallerData
		/// is used when it is absent. The module is obtained from the server and run as Before,
		/// then the archive is extracted with the overwrite-ignore map, then the module is run as
		/// After. The first failure stops the run.
		/// </summary>
		public static async Task<bool> ExtractResumeTaskAsync(InstallProduct info, String installDir, Dictionary<String, String> overWriteIgnoreFileMap)
		{
			String rootDir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (var data in info.dataList)
			{
				foreach (var dataPath in data.dataPath)
				{
					if (dataPath.localPath == null)
					{
						continue;
					}
					String localDataFilePath = String.Empty;
					String dataFilePath = System.IO.Path.Combine(rootDir, dataPath.localPath);
					if (!System.IO.File.Exists(dataFilePath))
					{
						// Passing true creates the InstallerData subfolder even if the file turns
						// out to be absent.
						localDataFilePath = MakeDownloadLocalPath(dataPath, true, info.installTargetDir);
						if (System.IO.File.Exists(localDataFilePath))
						{
							dataFilePath = localDataFilePath;
						}
					}
					if (!System.IO.File.Exists(dataFilePath))
					{
						// An archive that is in neither place is skipped without error and without
						// counting a Step.
						continue;
					}
					ExtractTimeCheck.Start();
					++Step;
					Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
					bool isUpdateDataFile = IsUpdateDataFile(dataPath);
					// An empty path returned here makes the following DoInstallationTaskAsync log
					// a download failure and return false.
					String installationModluePath = await DownloadInstallationTaskAsync(info, data);
					if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.Before, NetConnectionType.Online))
					{
						return false;
					}
					if (!await ExtractInstallDataToRootTaskAsync(installDir, dataFilePath, overWriteIgnoreFileMap, info))
					{
						return false;
					}
					if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.After, NetConnectionType.Online))
					{
						return false;
					}
					MoveInstallationModule(installationModluePath, info.DataIdShape);
					DeleteTempData(installDir);
					ExtractTimeCheck.Stop();
					Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.ExtractTimeToString());
				}
			}
			return true;
		}

		/// <summary>
		/// Builds the module's command line, for example: /Event Before /Type New /Id &lt;data
		/// shape number&gt; /Name "&lt;product&gt;" /Ver 2.0 /Path "&lt;target dir&gt;" /LogKey
		/// &lt;key&gt; /NetType &lt;number&gt;. With no data, /Ver is left empty.
		/// </summary>
		private static String MakeProductArguments(String logKey,InstallProduct product, Data data = null, InstallEvent installEvent = InstallEvent.Non, InstallType installType = InstallType.Non, NetConnectionType netType =  NetConnectionType.Online)
		{
			String eventStr = Enum.GetName(typeof(InstallEvent), installEvent);
			String typeStr = Enum.GetName(typeof(InstallType), installType);
			DataShape dataShape = Config.GetMainDataShape(product);
			// In trial mode the main data shape may be replaced before its number is passed as
			// /Id.
			Trial.ConvTrialDataShape(ref dataShape);
			ProductShape productShape = product.ProductIdShape;
			String productVer = data == null ? string.Empty : data.installVer;
			String productName = Config.GetProductName(productShape);
			return String.Format("/Event {0} /Type {1} /Id {2} /Name \"{3}\" /Ver {4} /Path \"{5}\" /LogKey {6} /NetType {7}", eventStr, typeStr, (int)dataShape, productName, productVer, product.installTargetDir, logKey,(int)netType);
		}

		/// <summary>
		/// Sorts data depth-first. Each child is sorted first, then the node's own dataList is
		/// sorted with Config.SortData. A node with null dataList keeps only its children sorted.
		/// </summary>
		public static void SortInstallVer(ref InstallProduct product)
		{
			if (product.children!= null)
			{
				for (int i = 0; i < product.children.Count(); ++i)
				{
					InstallProduct child = product.children[i];
					SortInstallVer(ref child);
					product.children[i] = child;
				}
			}
			if (product.dataList == null)
			{
				return;
			}
			product.dataList.Sort(Config.SortData());
		}

		/// <summary>
		/// Builds a new tree that mirrors the downloaded one for the license, leaving the
		/// downloaded nodes' data lists untouched. Data is trimmed to what the license covers and
		/// to what is not yet installed, and is folded to the last full package only in
		/// fullInstallMode. defaultChecked is computed only when installedProductList is null, and
		/// is false when an installed list is given.
		/// </summary>
		public static void GetProductList(out InstallProduct installPrduct, InstallProduct downloadProduct, LiInfo installLicenseInfo, List<InstallProduct> installedProductList, OptionInstall optionType, bool fullInstallMode)
		{
			installPrduct = new InstallProduct
			{
				licenseId = installLicenseInfo.LicenseId,
				text = downloadProduct.text,
				dataId = downloadProduct.dataId,
				comment = downloadProduct.comment,
				expanded = downloadProduct.expanded,
				need = downloadProduct.need,
				defaultChecked = (installedProductList == null) ? Config.DefaultInstalledData(downloadProduct, installLicenseInfo, optionType) : false,
				ProductIdShape = Config.GetProductShape(installLicenseInfo.ProductId)
			};
			if (downloadProduct.dataList != null)
			{
				// The new List copies the references only, so the Data objects are still shared
				// with the downloaded tree.
				var dataList = new List<Data>(downloadProduct.dataList);
				Config.RemoveNonLicenseData(ref dataList, installLicenseInfo, downloadProduct.DataIdShape);
				Config.RemoveInstalledData(ref dataList, downloadProduct.DataIdShape, installedProductList);
				if (fullInstallMode)
				{
					AdjustFullInstallFile(ref dataList);
				}
				installPrduct.dataList = dataList;
			}
			if (downloadProduct.children != null)
			{
				installPrduct.children = new List<InstallProduct>();
				for (int i = 0; i < downloadProduct.children.Count(); ++i)
				{
					var child = downloadProduct.children[i];
					InstallProduct childProduct;
					GetProductList(out childProduct, child, installLicenseInfo, installedProductList, optionType, fullInstallMode);
					installPrduct.children.Add(childProduct);
				}
			}
		}

		/// <summary>
		/// Completes the returned task from the Exited event, which is why EnableRaisingEvents is
		/// turned on. A cancellation token is registered only when one other than the default is
		/// passed.
		/// </summary>
		public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default(CancellationToken))
		{
			var tcs = new TaskCompletionSource<object>();
			process.EnableRaisingEvents = true;
			process.Exited += (sender, args) => tcs.TrySetResult(null);
			if (cancellationToken != default(CancellationToken))
				cancellationToken.Register(tcs.SetCanceled);
			return tcs.Task;
		}

		/// <summary>
		/// Runs an optional helper executable with no arguments. An empty path or a missing file
		/// counts as success. A nonzero exit code or an exception while starting it returns false
		/// after logging.
		/// </summary>
		public static async Task<bool> CallModule(String filePath)
		{
			if (String.IsNullOrEmpty(filePath))
			{
				return true;
			}
			if (!System.IO.File.Exists(filePath))
			{
				return true;
			}
			try
			{
				using Process p = new Process();
				p.StartInfo.FileName = filePath;
				p.Start();
				await p.WaitForExitAsync();
				if (p.ExitCode != 0)
				{
					Log.InstallStep(String.Format("環境の調整処理に失敗しました。({0}の実行中に失敗)", filePath), true);
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep(filePath + "のアクセス失敗：" + e.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Runs the product's uninstall copy of the module with the Uninstall event and blocks
		/// until it exits. It returns false only when that copy is missing or starting it throws,
		/// and the module's log is then recorded under the generated key.
		/// </summary>
		public static bool DoUninstall(InstallProduct info)
		{
			String uninstallModulePath = UninstallModulePath(info.ProductIdShape);
			if (!System.IO.File.Exists(uninstallModulePath))
			{
				return false;
			}
			String logKey = InstallLog.MakeUniqKey();
			try
			{
				using Process p = new Process
				{

					StartInfo =
					{
						Arguments = MakeProductArguments(logKey, info, null, Install.InstallEvent.Uninstall),
						FileName = uninstallModulePath
					}
				};
				p.Start();
				p.WaitForExit();
			}
			catch (Exception e)
			{
				Log.InstallStep(uninstallModulePath + "実行失敗：" + e.Message, true);
				return false;
			}
			Log.InstallationStep(logKey, false);
			return true;
		}

		private static String MakeInstallationFilePath(InstallProduct info, Data data)
		{
			// The module path is <app data for the product>\<installVer>\Installation.exe, and
			// both folders are created, so each version keeps its own module.
			String tempInstallPath = Config.InstalledAppDataPath(info.ProductIdShape);
			File.CreateDir(tempInstallPath);

			String localVerPath = System.IO.Path.Combine(tempInstallPath, data.installVer);
			File.CreateDir(localVerPath);
			var localPath = System.IO.Path.Combine(localVerPath, installationModuleName);
			return localPath;
		}
		private static String MakeInstallDataFileDir(String installTargetDir)
		{
			return System.IO.Path.Combine(installTargetDir, "InstallerData");
		}
		/// <summary>
		/// Asks the server's Installation API, by POST with a JSON body of product id and version,
		/// where the module for that version lives. Cached answers are returned without a request.
		/// Any exception, including one raised through NetWork.Timeout, is logged and gives null,
		/// and null is not cached, so a later call retries.
		/// </summary>
		public static async Task<InstallationConfig> DownloadInstallationConfig(InstallProduct info, Data data)
		{
			Uri installationUri = new Uri(Config.ServerApi(WebAPI.Installation));
			WebClientProxy wc = new WebClientProxy
			{
				Encoding = Encoding.UTF8
			};
			wc.Headers[HttpRequestHeader.ContentType] = "application/json";
			try
			{
				String postData = Json.MakeInstallationPostData(info.productId, data.installVer);
				if (InstallationConfigDic.ContainsKey(postData))
				{
					return InstallationConfigDic[postData];
				}
				var ret = Json.ToInstallationConfig(await NetWork.Timeout<String>(wc.UploadStringTaskAsync(installationUri, "POST", postData), NetWork.DefaultTimeout));
				InstallationConfigDic.Add(postData, ret);
				return ret;
			}
			catch (Exception e)
			{
				Log.InstallStep(installationUri?.ToString() + "のアクセス失敗：" + e.Message, true);
				return null;
			}
			finally
			{
				wc.Dispose();
			}
		}
		public static async Task<bool> IsDownloaded(String s3url, String filePath)
		{
			// A missing local file means not downloaded. Otherwise the file's hash is compared
			// with the ETag fetched for the URL, and an empty ETag also counts as not downloaded.
			if (!System.IO.File.Exists(filePath))
			{
				return false;
			}
			Log.InstallStep(String.Format("{0}と{1}のハッシュ値の比較を開始", s3url, filePath), false);
			String md5 = await NetWork.GetETagTaskAsync(s3url);
			if (String.IsNullOrEmpty(md5))
			{
				return false;
			}
			if (!await File.IsSameFileHash(filePath, md5))
			{
				return false;
			}
			Log.InstallStep(s3url + "はダウンロード済みなため、ダウンロードをスキップ", false);
			return true;
		}
		/// <summary>
		/// Same check as IsDownloaded without the log lines. It is used right after a download to
		/// confirm the file.
		/// </summary>
		public static async Task<bool> SuccessDownload(String s3url, String filePath)
		{
			if (!System.IO.File.Exists(filePath))
			{
				return false;
			}
			String md5 = await NetWork.GetETagTaskAsync(s3url);
			if (String.IsNullOrEmpty(md5))
			{
				return false;
			}
			return await File.IsSameFileHash(filePath, md5);
		}
		/// <summary>
		/// Skips the download when a matching file is already there. Otherwise it downloads within
		/// NetWork.DefaultTimeout and verifies the hash against the ETag. Both a mismatch and an
		/// exception return false after logging.
		/// </summary>
		private static async Task<Boolean> DownloadInstallationModule(string downloadPath, InstallationConfig config)
		{
			WebClientProxy wc = new WebClientProxy();
			try
			{
				if (await IsDownloaded(config.remotePath, downloadPath))
				{
					return true;
				}
				await NetWork.Timeout(wc.DownloadFileTaskAsync(config.remotePath, downloadPath), NetWork.DefaultTimeout);
				if (await SuccessDownload(config.remotePath, downloadPath))
				{
					return true;
				}
				Log.InstallStep(config.remotePath + "のダウンロード失敗：ダウンロードしたファイルが正しいファイルであるかどうかのチェックに失敗しました。", true);
				return false;
			}
			catch (System.Exception e)
			{
				Log.InstallStep(config.remotePath + "のアクセス失敗：" + e.Message, true);
				return false;
			}
			finally
			{
				wc.Dispose();
			}
		}
		/// <summary>
		/// Resolves a module for a version in this order: get the config, then use a module shipped
		/// beside the executable, then reuse one already handled in this process, and only then
		/// download it. A newly downloaded module is recorded and run once with no arguments,
		/// waiting for it to exit. The empty string means failure.
		/// </summary>
		private static async Task<string> DownloadInstallationTaskAsync(InstallProduct info, Data data)
		{
			InstallationConfig installationConfig = await DownloadInstallationConfig(info, data);
			if (installationConfig == null)
			{
				return string.Empty;
			}
			String rootDir = AppDomain.CurrentDomain.BaseDirectory;
			String localDataFilePath = System.IO.Path.Combine(rootDir, installationConfig.localPath);
			if (System.IO.File.Exists(localDataFilePath))
			{
				return localDataFilePath;
			}
			String downloadFullPath = MakeInstallationFilePath(info, data);
			// Reuse is decided by full path, ignoring case, so a module is downloaded and launched
			// at most once per process.
			if (DownloadedInstallationList.Exists((path) => { return String.Compare(path, downloadFullPath, true) == 0; }))
			{
				return downloadFullPath;
			}
			if (!await DownloadInstallationModule(downloadFullPath, installationConfig))
			{
				return string.Empty;
			}
			DownloadedInstallationList.Add(downloadFullPath);
			using Process p = new Process
			{
				StartInfo =
					{
						FileName = downloadFullPath
					}
			};
			p.Start();
			await p.WaitForExitAsync();
			return downloadFullPath;
		}

		/// <summary>
		/// Runs the module with the arguments from MakeProductArguments and a fresh log key, and
		/// waits for it to exit. moduleResult is true when the exit code is nonzero, which means
		/// failure. That flag is handed to Log.InstallationStep with the key, and the method
		/// returns false. An empty or missing module path fails before anything is started.
		/// </summary>
		private static async Task<bool> DoInstallationTaskAsync(String installationModluePath, bool isUpdateDataFile, InstallProduct info, Data data, InstallEvent installEvent, NetConnectionType netType)
		{
			if (String.IsNullOrEmpty(installationModluePath))
			{
				Log.InstallStep("Installationのダウンロード失敗", true);
				return false;
			}
			if (!System.IO.File.Exists(installationModluePath))
			{
				Log.InstallStep(installationModluePath + "の実行失敗：ファイルが見つかりません", true);
				return false;
			}
			try
			{
				String logKey = InstallLog.MakeUniqKey();
				using Process p = new Process();
				p.StartInfo.Arguments = MakeProductArguments(logKey, info, data, installEvent, isUpdateDataFile ? InstallType.Update : InstallType.New,netType);
				p.StartInfo.FileName = installationModluePath;
				p.Start();
				await p.WaitForExitAsync();
				var moduleResult = p.ExitCode != 0;
				Log.InstallationStep(logKey, moduleResult);
				if (moduleResult)
				{
					Log.InstallStep(installationModluePath + "の実行中に失敗", true);
					return false;
				}
			}
			catch (System.Exception e)
			{
				Log.InstallStep(installationModluePath + "のアクセス失敗：" + e.Message, true);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Each extraction first calls Zip.InitEventProc and then attaches a handler that forwards
		/// Zip's progress with this product added. This overload extracts an archive file on disk.
		/// </summary>
		private static async Task<Boolean> ExtractInstallDataToRootTaskAsync(String extractPath, String dataFilePath, InstallProduct info)
		{
			Zip.InitEventProc();
			Zip.OnExtractProgressChanged += delegate (object s, ExtractProgressEventArgs e, int n, int m)
			{
				OnExtractProgressChanged(s, e, n, m, info);
			};
			return await Zip.DecompressRootTaskAsync(dataFilePath, extractPath, "ZIP_PASSWORD_PLACEHOLDER");
		}
		/// <summary>
		/// Same as the file overload, but passes the overwrite-ignore map to
		/// Zip.DecompressRootOverWriteIgnoreTaskAsync for resumed installs.
		/// </summary>
		private static async Task<Boolean> ExtractInstallDataToRootTaskAsync(String extractPath, String dataFilePath, Dictionary<String, String> overWriteIgnoreFileMap, InstallProduct info)
		{
			Zip.InitEventProc();
			Zip.OnExtractProgressChanged += delegate (object s, ExtractProgressEventArgs e, int n, int m)
			{
				OnExtractProgressChanged(s, e, n, m, info);
			};
			return await Zip.DecompressRootOverWriteIgnoreTaskAsync(dataFilePath, extractPath, overWriteIgnoreFileMap, "ZIP_PASSWORD_PLACEHOLDER");
		}
		/// <summary>
		/// Overload for archives read from a stream, as used for the embedded resources in
		/// ExtractTaskAsync.
		/// </summary>
		private static async Task<Boolean> ExtractInstallDataToRootTaskAsync(Stream stream, String extractPath, InstallProduct info)
		{
			Zip.InitEventProc();
			Zip.OnExtractProgressChanged += delegate (object s, ExtractProgressEventArgs e, int n, int m)
			{
				OnExtractProgressChanged(s, e, n, m, info);
			};
			return await Zip.DecompressRootTaskAsync(stream, extractPath, "ZIP_PASSWORD_PLACEHOLDER");
		}

		public static String UninstallModulePath(DataShape dataShape)
		{
			// Maps the data shape to its product, so all data of one product shares one uninstall
			// module.
			return UninstallModulePath(Config.GetProductShape(dataShape));
		}

		/// <summary>
		/// Returns &lt;app data for the product&gt;\Uninstall\Installation.exe and creates the
		/// Uninstall folder, even when the caller only checks whether the file exists.
		/// </summary>
		public static String UninstallModulePath(ProductShape productShape)
		{
			String installedDir = Config.InstalledAppDataPath(productShape);
			String programDir = Path.Combine(installedDir, "Uninstall");
			File.CreateDir(programDir);
			var uninstallModulePath = Path.Combine(programDir, installationModuleName);
			return uninstallModulePath;
		}

		/// <summary>
		/// Does nothing when the module file is absent. For data shapes that Config.IsProgramData
		/// selects, the module is copied over any earlier uninstall copy, and the source stays in
		/// place. A copy failure is only logged, so the install goes on.
		/// </summary>
		public static void MoveInstallationModule(String installationModluePath, DataShape dataShape)
		{
			if (!System.IO.File.Exists(installationModluePath))
			{
				return;
			}
			if (Config.IsProgramData(dataShape))
			{
				// まずここでProgramData．下のディレクトリ生成
				var backupModulePath = UninstallModulePath(dataShape);
				try
				{
					System.IO.File.Copy(installationModluePath, backupModulePath, true);
				}
				catch (Exception e)
				{
					Log.InstallStep(installationModluePath + "から" + backupModulePath + "へバックアップ失敗：" + e.Message, true);
				}
			}
		}

		/// <summary>
		/// Removes the installtemp subfolder of the install directory through File.DeleteDirectory.
		/// </summary>
		public static void DeleteTempData(String installPath)
		{
			var tempPath = System.IO.Path.Combine(installPath, tmpDirName);
			File.DeleteDirectory(tempPath);
		}

		/// <summary>
		/// Switches every path that has a fullRemotePath to its full variant, and each such path
		/// discards everything gathered before it. What remains is the entry holding the last full
		/// path, from that path on, plus all later entries. For example, entries A[a1], B[b1 full,
		/// b2] and C[c1] become B[b1, b2] and C[c1]. Entries with null dataPath are never gathered.
		/// dataList is replaced only when a full path was found, and that is what the method
		/// returns.
		/// </summary>
		public static bool AdjustInstallData(ref InstallProduct product)
		{
			if (product.dataList == null)
			{
				return false;
			}
			bool isAdjusted = false;
			var adjustedDataList = new List<Data>();
			for (int i = 0; i < product.dataList.Count(); ++i)
			{
				var data = product.dataList[i];
				if (data.dataPath != null)
				{
					var adjustedDataPathList = new List<DataPath>();
					for (int j = 0; j < data.dataPath.Count(); ++j)
					{
						var dataPath = data.dataPath[j];
						if (!String.IsNullOrEmpty(dataPath.fullRemotePath))
						{
							isAdjusted = true;
							dataPath.remotePath = dataPath.fullRemotePath;
							dataPath.localPath = dataPath.fullLocalPath;
							dataPath.fileSize = dataPath.fullFileSize;
							adjustedDataList.Clear();
							adjustedDataPathList.Clear();
						}
						adjustedDataPathList.Add(dataPath);
					}
					data.dataPath = adjustedDataPathList;
					adjustedDataList.Add(data);
				}
			}
			if (isAdjusted)
			{
				product.dataList = adjustedDataList;
			}
			return isAdjusted;
		}

		public static void AdjustInstallData(ref List<InstallProduct> productList)
		{
			// Items are written back only when adjusted. The others keep their original data
			// lists.
			for (int i = 0; i < productList.Count(); i++)
			{
				InstallProduct installProduct = productList[i];
				if (AdjustInstallData(ref installProduct))
				{
					productList[i] = installProduct;
				}
			}
		}

		/// <summary>
		/// Copies the running executable into the shared app data folder and registers that folder.
		/// It returns the destination path in every case. Update mode and an identical module
		/// already in place skip the copy, and an IOException is only logged. After a copy,
		/// WinCtrl.DeleteZoneID is called on the new file. Exceptions other than IOException
		/// propagate to the caller.
		/// </summary>
		public static String CopyCpuInstaller(InstallMode installMode)
		{
			Log.InstallStep(String.Format("インストーラー本体の登録開始"), false);
			String installerLocation = Assembly.GetExecutingAssembly().Location;
			String installerDir = Config.InstalledAppDataPath(ProductShape.Non);
			File.CreateDir(installerDir);
			Config.RegInstallerDir(installerDir);
			String installerPath = Path.Combine(installerDir, Config.InstallerModuleName());
			if (installMode == InstallMode.Update)
			{
				return installerPath;
			}
			if (File.IsSameModlue(installerLocation, installerPath))
			{
				return installerPath;
			}
			try
			{
				System.IO.File.Copy(installerLocation, installerPath, true);
				WinCtrl.DeleteZoneID(installerPath);
				Log.InstallStep(String.Format("{0}を{1}へコピー完了", installerLocation, installerPath), false);
				return installerPath;
			}
			catch (System.IO.IOException e)
			{
				Log.InstallStep(installerPath + "へのコピー失敗：" + e.Message, true);
				return installerPath;
			}
		}

		public static bool RegInstallInfoToWindows(String installDir, InstallProduct product,InstallMode installMode)
		{
			String installerPath = CopyCpuInstaller(installMode);
			ProductShape mainProduct = Config.GetProductShape(product.DataIdShape);
			var lastData = product.dataList.LastOrDefault();
			// Builds the uninstall command from the copied installer, for example "<installerPath>
			// /UninstallProductId 5" for a main product whose number is 5.
			String uninstallPath = String.Format("{0} /{1} {2}", installerPath, Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId), (int)mainProduct);
			WinCtrl.RegUninstallInfo(installerPath, uninstallPath, mainProduct);
			return true;
		}

		/// <summary>
		/// A product counts as installed only when its target directory can be read from the
		/// config, that directory exists, and its app code file, named by
		/// Config.InstallAppCodeFilePath, exists inside it.
		/// </summary>
		public static bool IsInstalled(ProductShape shape)
		{
			String installDir;
			if (!Config.ReadInstallTargetDir(out installDir, shape))
			{
				return false;
			}
			if (!Directory.Exists(installDir))
			{
				return false;
			}
			String appCodeFile = Config.InstallAppCodeFilePath(shape);
			if (String.IsNullOrEmpty(appCodeFile))
			{
				return false;
			}
			String appCodeFilePath = System.IO.Path.Combine(installDir, appCodeFile);
			if (String.IsNullOrEmpty(appCodeFilePath))
			{
				return false;
			}
			if (!System.IO.File.Exists(appCodeFilePath))
			{
				return false;
			}
			return true;
		}

		public static bool InstalledCPUProductExists()
		{
			List<ProductShape> installedList;
			return InstalledCPUProductExists(out installedList);
		}
		/// <summary>
		/// Checks every ProductShape value except Non, CpuInfo and AsCloud, and collects those that
		/// IsInstalled reports. It returns true when at least one was found.
		/// </summary>
		public static bool InstalledCPUProductExists(out List<ProductShape> installedList)
		{
			installedList = new List<ProductShape>();
			foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
			{
				switch (shape)
				{
					case ProductShape.Non:
					case ProductShape.CpuInfo:
					case ProductShape.AsCloud:
						continue;
				}
				if (!IsInstalled(shape))
				{
					continue;
				}
				installedList.Add(shape);
			}
			return 0 < installedList.Count();
		}

		public static bool InstalledPresenMagic()
		{
			// Reads the registered install path and looks for program\PMAGIC_P.exe next to it. It
			// returns true only when that file exists and its file major version is 11 or lower,
			// so major 12 gives false.
			var regInstallPath = Config.ReadPMAGICInstallPath();
			if (String.IsNullOrEmpty(regInstallPath))
			{
				return false;
			}
			var pmagicExePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(regInstallPath), "program", "PMAGIC_P.exe");
			if (!System.IO.File.Exists(pmagicExePath))
			{
				return false;
			}
			FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(pmagicExePath);
			if (11 < myFileVersionInfo.FileMajorPart)
			{
				return false;
			}
			return true;
		}

		public static String[] GetAD1SettingPaths(OverwriteADPaths installedAD1Path)
		{
			// Returns one path per AD1SettingDir name under the setting folder, or null when no
			// setting folder is known.
			if (String.IsNullOrEmpty(installedAD1Path.setting))
			{
				return null;
			}
			return Enum.GetNames(typeof(AD1SettingDir)).Select((dir) => { return Path.Combine(installedAD1Path.setting, dir); }).ToArray();
		}

		public static double CheckOverwriteAD1Size(OverwriteADPaths installedAD1Path)
		{
			// Adds the sizes of the setting folders, the bukken folder and the bukkenSkip folder,
			// each only when its path is set. A null argument gives 0.
			double fileSize = 0;
			if (installedAD1Path != null)
			{

				String[] settingPaths = GetAD1SettingPaths(installedAD1Path);
				if (settingPaths != null)
				{
					fileSize += settingPaths.Select((path) => { return (double)WinCtrl.GetDirectorySize(path); }).Sum();
				}
				if (!String.IsNullOrEmpty(installedAD1Path.bukken))
				{
					fileSize += WinCtrl.GetDirectorySize(installedAD1Path.bukken);
				}
				if (!String.IsNullOrEmpty(installedAD1Path.bukkenSkip))
				{
					fileSize += WinCtrl.GetDirectorySize(installedAD1Path.bukkenSkip);
				}
			}
			return fileSize;
		}
		public static async Task<double> CheckOverwriteAD1SizeAsync(OverwriteADPaths installedAD1Path)
		{
			// Runs the synchronous size scan on a thread-pool thread, so the calling thread is not
			// held while directories are walked.
			return await Task.Run(() => { return CheckOverwriteAD1Size(installedAD1Path); });
		}
		/// <summary>
		/// Adds up file lengths recursively over the whole subtree.
		/// </summary>
		private static long GetDirectorySize(DirectoryInfo dirInfo)
		{
			long fileSize = 0L;
			FileInfo[] files = dirInfo.GetFiles();
			foreach (FileInfo f in files)
			{
				fileSize += f.Length;
			}
			DirectoryInfo[] dirs = dirInfo.GetDirectories();
			foreach (DirectoryInfo dir in dirs)
			{
				fileSize += GetDirectorySize(dir);
			}
			return fileSize;
		}
		/// <summary>
		/// Adds up the bytes needed per root drive. Each product's target directory is used unless
		/// a common target is given, and products whose drive cannot be found are skipped. Download
		/// size is always counted, and extract size is added except in Repair mode. For example, a
		/// product with 300 MB of missing archives adds 600 MB to its drive, or 300 MB in Repair
		/// mode.
		/// </summary>
		public static Dictionary<String, double> GetNeedFileSize(List<InstallProduct> list, InstallMode mode, String isntallTargetDir = null)
		{
			Dictionary<String, double> installDriveSerchMap = new Dictionary<String, double>();
			foreach (InstallProduct product in list)
			{
				String installRootDriveName = WinCtrl.GetRootDriveName(String.IsNullOrEmpty(isntallTargetDir) ? product.installTargetDir : isntallTargetDir);
				if (String.IsNullOrEmpty(installRootDriveName))
				{
					continue;
				}

				double downloadSize = Install.CheckDataFileSize(product, Install.CheckDataFileMode.DownloadSize);
				if (0 < downloadSize)
				{
					if (installDriveSerchMap.ContainsKey(installRootDriveName))
					{
						installDriveSerchMap[installRootDriveName] += downloadSize;
					}
					else
					{
						installDriveSerchMap.Add(installRootDriveName, downloadSize);
					}
				}
				if (mode != InstallMode.Repair)
				{
					double extractSize = Install.CheckDataFileSize(product, Install.CheckDataFileMode.ExtractSize);
					if (0 < extractSize)
					{
						if (installDriveSerchMap.ContainsKey(installRootDriveName))
						{
							installDriveSerchMap[installRootDriveName] += extractSize;
						}
						else
						{
							installDriveSerchMap.Add(installRootDriveName, extractSize);
						}
					}
				}

			}
			return installDriveSerchMap;
		}

		private static bool IsSystemDrive(String driveName)
		{
			// The system drive is taken to be the drive of the shared app data folder.
			String appDataDir = Config.InstalledAppDataPath(ProductShape.Non);
			String systemDriveName = WinCtrl.GetRootDriveName(appDataDir);
			return String.Compare(driveName, systemDriveName, true) == 0;
		}

		/// <summary>
		/// Adds the PR contents installable for the first product's target directory to a copy of
		/// the list, so their space is counted too. No advice text is appended. A null list gives
		/// an empty result.
		/// </summary>
		public static async Task<StringBuilder> CheckUpdateInstallFreeSpaceTaskAsync(List<InstallProduct> list, ProductShape shape, InstallMode mode)
		{
			if (list == null)
			{
				return new StringBuilder();
			}
			List<InstallProduct> prContentsList = await PRContents.GetInstallablePRContentsTaskAsync(shape, null, Config.LoadOptionType(shape), list?.First()?.installTargetDir);
			List<InstallProduct> mergedList = new List<InstallProduct>(list);
			PRContents.AddPRInstallContentsList(ref mergedList, prContentsList, false);
			return CheckInstallFreeSpace(mergedList, mode, null, false);
		}

		public static StringBuilder CheckInstallFreeSpace(List<InstallProduct> list, InstallMode mode, OverwriteSettingPaths overwritePaths = null, bool appendErrorMsg = true)
		{
			// In debug mode the check is skipped and returns an empty result, which callers read
			// as enough space.
			if (Config.DebugMode)
			{
				return new StringBuilder();
			}
			Dictionary<string, double> installDriveSerchMap = Install.GetNeedFileSize(list, mode);
			if (overwritePaths != null && overwritePaths.ad != null)
			{
				// The space for overwriting old settings is charged to the drive of the As or
				// Nenpinavi program product. Nothing is charged if neither product is in the list.
				var installProduct = list.Find((d) => { return d.DataIdShape == DataShape.As_Program || d.DataIdShape == DataShape.Nenpinavi_Program; });
				if (installProduct != null)
				{
					var driveName = WinCtrl.GetRootDriveName(installProduct.installTargetDir);
					if (installDriveSerchMap.ContainsKey(driveName))
					{
						installDriveSerchMap[driveName] += overwritePaths.ad.installNeedFileSize;
					}
					else
					{
						installDriveSerchMap.Add(driveName, overwritePaths.ad.installNeedFileSize);
					}
				}
			}
			StringBuilder sb = new StringBuilder();
			foreach (var driveSize in installDriveSerchMap)
			{
				double freeSpace;
				// Each drive that WinCtrl.CheckFreeSpace rejects adds one message with the
				// freeSpace value it reports. An empty builder means every drive has room.
				if (!WinCtrl.CheckFreeSpace(out freeSpace, driveSize.Value, driveSize.Key))
				{
					String freeSpaceStr = WinCtrl.FileSizeToString(freeSpace);
					sb.AppendFormat("{0}ドライブの空き容量が{1}不足しています。", driveSize.Key, freeSpaceStr);
				}
			}
			// The advice on deselecting data in a custom install is added only when there is a
			// shortage and appendErrorMsg is set.
			if (0 < sb.Length & appendErrorMsg)
			{
				sb.AppendLine();
				sb.AppendLine();
				sb.AppendLine("カスタムインストールで、使わないデータをインストール対象外（チェックを外す）に設定すれば、インストール出来る場合があります。");
			}
			return sb;
		}

		public static System.Windows.Media.Imaging.BitmapImage GetLogoImage(ProductShape shape)
		{
			String fileName = Config.ProductImageFileName(shape);
			// Logos are embedded resources named "InsMan.Images." followed by the file name from
			// Config. A missing resource returns null.
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("InsMan.Images.{0}", fileName));
			if (stream == null)
			{
				return null;
			}
			BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
			bmp.BeginInit();
			bmp.StreamSource = stream;
			bmp.EndInit();
			// Freezing makes the image read-only, so WPF lets it be used from threads other than
			// the one that created it.
			if (bmp.CanFreeze && !bmp.IsFrozen)
			{
				bmp.Freeze();
			}
			return bmp;
		}

		/// <summary>
		/// Extension filter passed when copying the EXES folder, so only those file types are
		/// copied.
		/// </summary>
		private static String[] AD1SettingExes = { ".DLL", ".EXE" };
		public static async Task<bool> CopyAD1Exes(String targetPath, String ad1RootPath)
		{
			String exesDir = Enum.GetName(typeof(AD1SettingDir), AD1SettingDir.EXES);
			String ad1ExePath = Path.Combine(ad1RootPath, exesDir);
			String targetExePath = Path.Combine(targetPath, exesDir);
			// Step is raised once for the whole folder copy, not once per file.
			++Step;
			await File.CopyDirectoryTaskAsyncProgress(ad1ExePath, targetExePath, AD1SettingExes, null);
			return true;
		}

		/// <summary>
		/// Folder names that are left out when PARTS and PARTSBMP are copied.
		/// </summary>
		private static String[] CopyPartsIgnoreDirs = { "ｵﾘｼﾞﾅﾙ", "既製品", "LIXIL", "YKKAP", "カリモク家具", "松下電工", "松下電工2", "四国化成", "まどりくんＷＥＢ", "ニチハ", "タイプ別" };
		public static async Task<bool> CopyAD1Content(String targetPath, String ad1RootPath)
		{
			// Only the two parts folders are handled here. CopyAD1Setting skips them in its
			// general loop.
			AD1SettingDir[] copyDirNames = { AD1SettingDir.PARTS, AD1SettingDir.PARTSBMP };
			foreach (AD1SettingDir dirName in copyDirNames)
			{
				String dirNameStr = Enum.GetName(typeof(AD1SettingDir), dirName);
				String ad1DirPath = Path.Combine(ad1RootPath, dirNameStr);
				String targetDirPath = Path.Combine(targetPath, dirNameStr);
				++Step;
				await File.CopyDirectoryTaskAsyncProgress(ad1DirPath, targetDirPath, null, CopyPartsIgnoreDirs);
			}
			return true;
		}

		public static async Task CopyAD1Reflest(String targetPath, String ad1RootPath)
		{
			// Copies two user folders as whole directories and one user database file. The file's
			// parent folder is created first, because the file is copied on its own and not as
			// part of a directory copy.
			String targetUserPath = Path.Combine(targetPath, "Reflest", "USER");
			await File.CopyDirectoryTaskAsyncProgress(Path.Combine(ad1RootPath, "Reflest", "USER"), targetUserPath, null, null);

			String targetPartsSpeedPath = Path.Combine(targetPath, "Reflest", "PARTS", "20_SPEED", "02_USER");
			await File.CopyDirectoryTaskAsyncProgress(Path.Combine(ad1RootPath, "Reflest", "PARTS", "20_SPEED", "02_USER"), targetPartsSpeedPath, null, null);

			String targetSpeedMdbPath = Path.Combine(targetPath, "Reflest", "PARTS", "SPEED_USER.mdb");
			String ad1SpeedMdbPath = Path.Combine(ad1RootPath, "Reflest", "PARTS", "SPEED_USER.mdb");
			File.CreateDir(Path.GetDirectoryName(targetSpeedMdbPath));
			await File.CopyFile(ad1SpeedMdbPath, targetSpeedMdbPath);
		}

		public static async Task CopyAD1BukkenSysSetting(String targetPath, String ad1RootPath)
		{
			String installBukkenSysPath = Path.Combine(targetPath, "CGBK", "Sys");
			String ad1BukkenSysPath = Path.Combine(ad1RootPath, "CGBK", "Sys");
			File.CreateDir(installBukkenSysPath);

			String cpuBukkenAd1Path = Path.Combine(ad1BukkenSysPath, "C01_CPUBKConfig.ini");
			String cpuBukkenInstallPath = Path.Combine(installBukkenSysPath, "C01_CPUBKConfig_OLD.ini");
			if (System.IO.File.Exists(cpuBukkenAd1Path))
			{
				await File.CopyFile(cpuBukkenAd1Path, cpuBukkenInstallPath);
			}

			String[] copyFiles =
			{
				"C08_ServerList.ini",
				"D01_UserList.mdb",
				"D02_Master.mdb",
				"D03_圧縮定義.mdb",
				"D04_法規設定.mdb",
			};
			// Each listed file is copied only when it exists in the source, so missing files are
			// skipped without error.
			foreach (String file in copyFiles)
			{
				String ad1Path = Path.Combine(ad1BukkenSysPath, file);
				String targetFilePath = Path.Combine(installBukkenSysPath, file);
				if (System.IO.File.Exists(ad1Path))
				{
					await File.CopyFile(ad1Path, targetFilePath);
				}
			}
		}

		/// <summary>
		/// Copies the parts folders and the EXES folder with their filters first, then every other
		/// AD1SettingDir folder unfiltered, raising Step once per folder. It always returns true.
		/// </summary>
		public static async Task<bool> CopyAD1Setting(String targetPath, String ad1RootPath)
		{
			await CopyAD1Content(targetPath, ad1RootPath);
			await CopyAD1Exes(targetPath, ad1RootPath);
			foreach (AD1SettingDir settingDir in Enum.GetValues(typeof(AD1SettingDir)))
			{
				switch (settingDir)
				{
					case AD1SettingDir.PARTS:
					case AD1SettingDir.PARTSBMP:
					case AD1SettingDir.EXES:
						continue;
					default:
						break;
				}
				String dirName = Enum.GetName(typeof(AD1SettingDir), settingDir);
				String ad1DirPath = Path.Combine(ad1RootPath, dirName);
				String targetDirPath = Path.Combine(targetPath, dirName);
				++Step;
				await File.CopyDirectoryTaskAsyncProgress(ad1DirPath, targetDirPath, null, null);
			}
			return true;
		}

		public static bool AsBukkenMDBExists(String installDir)
		{
			Log.InstallStep(String.Format("{0}に「D00_BUKKEN.mdb」が存在しているか確認", installDir), false);
			// The check looks at the fixed path CGBK\DATA\D00_BUKKEN.mdb below the install
			// directory and logs the result.
			var exists = System.IO.File.Exists(System.IO.Path.Combine(installDir, "CGBK", "DATA", "D00_BUKKEN.mdb"));
			Log.InstallStep(String.Format("「D00_BUKKEN.mdb」の確認結果：{0}", exists), false);
			return exists;
		}

		public static MaintenanceInfo DonwloadMaintenanceInfo()
		{
			// Synchronous GET of the maintenance API. A parse or access error is logged and gives
			// null.
			Uri maintenanceUri = new Uri(Config.ServerApi(WebAPI.Maintenance));
			WebClientProxy wc = new WebClientProxy
			{
				Encoding = Encoding.UTF8
			};
			wc.Headers[HttpRequestHeader.ContentType] = "application/json";
			try
			{
				return Json.ToMaintenanceInfo(wc.DownloadString(maintenanceUri));
			}
			catch (Exception e)
			{
				Log.InstallStep(maintenanceUri?.ToString() + "のアクセス失敗：" + e.Message, true);
				return null;
			}
			finally
			{
				wc.Dispose();
			}
		}
		public static EmbeddedData GetEmbeddedAccount()
		{
			// Trial mode reads the built-in trial account, and other modes read the embedded
			// account file. Null means loading failed, and there is no fallback between the two.
			if (Trial.TrialMode){
				EmbeddedData trialAccount;
				if (Trial.GetEmbeddedTrialAccount(out trialAccount))
				{
					return trialAccount;
				}
			}
			else
			{
				EmbeddedData embeddedData;
				if (Config.LoadEmbeddedAccountFile(out embeddedData))
				{
					return embeddedData;
				}
			}
			return null;
		}
		public static bool IsSameAD1InstallPath(String checkPath)
		{
			Log.InstallStep(String.Format("{0}にAD-1がインストールされていないか確認", checkPath), false);
			String ad1Path = Config.ReadAD1InstallPath();
			if (String.IsNullOrEmpty(ad1Path))
			{
				Log.InstallStep(String.Format("AD-1のインストール情報が見つかりません"), false);
				return false;
			}
			// Both paths are made absolute before File.IsSameDir compares them. With no registered
			// install path the result is false.
			String fullPath1 = Path.GetFullPath(ad1Path);
			String fullPath2 = Path.GetFullPath(checkPath);
			if (File.IsSameDir(fullPath1, fullPath2))
			{
				Log.InstallStep(String.Format("インストール先にAD-1のインストールを確認"), false);
				return true;
			}
			Log.InstallStep(String.Format("インストール先にAD-1はインストールされていない"), false);
			return false;
		}

		public static bool IsSameAloneProductInstallPath(out ProductShape installedShape, String installPath)
		{
			installedShape = ProductShape.Non;
			string installedProductPath = string.Empty;
			// Reform is checked first and MyHomePalette second, so when both are installed
			// MyHomePalette's shape and path win. If the install directory of an installed product
			// cannot be read, the method returns false at once.
			if (IsInstalled(ProductShape.Reform))
			{
				installedShape = ProductShape.Reform;
				if (!Config.ReadInstallTargetDir(out installedProductPath, ProductShape.Reform))
				{
					return false;
				}
			}
			if (IsInstalled(ProductShape.MyHomePalette))
			{
				installedShape = ProductShape.MyHomePalette;
				if (!Config.ReadInstallTargetDir(out installedProductPath, ProductShape.MyHomePalette))
				{
					return false;
				}
			}

			if (String.IsNullOrEmpty(installedProductPath))
			{
				return false;
			}
			// Only a product installed as Alone is compared with the given path. An option install
			// always gives false.
			OptionInstall option = Config.LoadOptionType(installedShape);
			if (option != OptionInstall.Alone)
			{
				return false;
			}

			return File.IsSameDir(installedProductPath, installPath);
		}

		public static bool IsSameAloneProductInstallDrive(out String targetPath, out ProductShape installedShape, String rootDrive)
		{
			installedShape = ProductShape.Non;
			targetPath = String.Empty;
			// Builds the default As path on the given drive and asks whether a standalone product
			// is installed there.
			targetPath = Config.GetDefaultInstallPath(ProductShape.As, rootDrive, false);
			return IsSameAloneProductInstallPath(out installedShape, targetPath);
		}

		public static bool IsSameAsInstallPath(String installPath)
		{
			// Returns true only when As is installed and its directory, as recorded in the config,
			// is the same folder as installPath.
			if (!IsInstalled(ProductShape.As))
			{
				return false;
			}
			String installedAsPath;
			if (!Config.ReadInstallTargetDir(out installedAsPath, ProductShape.As))
			{
				return false;
			}
			return File.IsSameDir(installedAsPath, installPath);
		}

		public static bool IsSameAsInstallDrive(String rootDrive)
		{
			// Uses Reform's default path on the drive and checks whether As is installed in that
			// same folder.
			return IsSameAsInstallPath(Config.GetDefaultInstallPath(ProductShape.Reform, rootDrive, false));
		}
	}
}
