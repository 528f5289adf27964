/*
 * Central settings and rules for the installer. It maps between product, data and license-server
 * product kinds, and reads and writes per-product install locations in HKLM. It keeps JSON and
 * text records of installed products under each install folder's InstallerData directory. It also
 * filters lists of downloadable data by license bits and by installed versions. Version strings
 * are compared numerically by dot-separated parts through CompareVer, and sorting, merging and
 * filtering all use that comparison. Most operations log failures and return false, null or an
 * empty value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace InsMan.Cmn
{
	/// <summary>
	/// インストーラーの設定、インストール済み情報の保存先、データの規則
	/// </summary>
	public static partial class Config
	{
		#region 名称・設定

		public const string 司アプリケーション名 = "A's";
		public const string 物件管理クラウド = "物件管理クラウド";

		// ログイン情報、レジュームファイルの文字コード
		public static Encoding enc_shift_jis => Encoding.GetEncoding("shift_jis");

		// このインストーラーで単独インストールする製品
		public static ProductShape AloneInstallProduct { get; } = ProductShape.AsCloud;

		// 本社の種別（App.configのEnterprise）
		public static EnterpriseShape Enterprise { get; set; } =
			Enum.TryParse(ConfigurationManager.AppSettings["Enterprise"], out EnterpriseShape shape) ? shape : EnterpriseShape.CPU;

		public static bool Is64OS => Environment.Is64BitOperatingSystem;

		// A'sユーザーデータのバックアップをするか
		public static bool AsUserDataBkup { get; set; } = true;

		// アクセス権の設定に失敗した
		public static bool AccessRuleErrorFlg { get; set; }

		// サーバーのURL（App.configのServerUrl）
		public static string ServerUrl { get; set; } = ConfigurationManager.AppSettings["ServerUrl"] ?? "https://installer.vendor.example/api";

		public static string ServerApi(WebAPI api)
		{
			// A trailing '/' is trimmed from the base URL so that the API name is joined with
			// exactly one slash.
			return ServerUrl.TrimEnd('/') + "/" + api.ToString();
		}

		#endregion

		#region デバッグモード・特別インストール

		private const string debugModeFileName = "DebugMode.txt";
		private const string supportModeFileName = "SupportMode.txt";
		private const string embeddedAccountFileName = "EmbeddedAccount.json";

		// インストーラーと同じフォルダのファイル
		private static string InstallerSideFilePath(string fileName)
		{
			return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
		}

		/// <summary>
		/// The initial value is computed once when the type is first used. CheckDebugMode re-reads
		/// the file and updates this property.
		/// </summary>
		public static bool DebugMode { get; private set; } = System.IO.File.Exists(InstallerSideFilePath(debugModeFileName));

		// インストーラーの横にデバッグ用ファイルがあればデバッグモード
		public static bool CheckDebugMode()
		{
			DebugMode = System.IO.File.Exists(InstallerSideFilePath(debugModeFileName));
			return DebugMode;
		}

		// インストーラーの横に特別インストール用ファイルがあれば特別インストール
		public static bool CheckSupportMode()
		{
			var supportMode = System.IO.File.Exists(InstallerSideFilePath(supportModeFileName));
			if (supportMode)
			{
				Log.InstallStep("特別インストール");
			}
			return supportMode;
		}

		// インストーラーに同梱したアカウント
		public static bool LoadEmbeddedAccountFile(out EmbeddedData data)
		{
			// The method returns false when the file is absent, when reading or parsing throws
			// (the error is logged), or when the parser returns null.
			data = null;
			var path = InstallerSideFilePath(embeddedAccountFileName);
			if (!System.IO.File.Exists(path))
			{
				return false;
			}
			try
			{
				data = Json.ToEmbedded(System.IO.File.ReadAllText(path, Encoding.UTF8));
			}
			catch (Exception e)
			{
				Log.InstallStep(path + "読込失敗：" + e.Message);
			}
			return data != null;
		}

		#endregion

		#region バージョン

		public static string GetInstallerVer()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		// ドット区切りの数値で比較
		private static int CompareVer(string a, string b)
		{
			// Missing parts count as "0" and non-numeric parts parse as 0. For example, "1.10" vs
			// "1.9" compares 10 with 9, so the first is newer, and "1.2" equals "1.2.0". A null
			// version is treated as an empty string, which parses as 0.
			var aa = (a ?? string.Empty).Split('.');
			var bb = (b ?? string.Empty).Split('.');
			for (int i = 0; i < Math.Max(aa.Length, bb.Length); i++)
			{
				int.TryParse(i < aa.Length ? aa[i] : "0", out int x);
				int.TryParse(i < bb.Length ? bb[i] : "0", out int y);
				if (x != y)
				{
					return x.CompareTo(y);
				}
			}
			return 0;
		}

		// aがbより新しい
		public static bool IsNewVer(string a, string b)
		{
			return 0 < CompareVer(a, b);
		}

		public static bool IsSameVer(string a, string b)
		{
			return CompareVer(a, b) == 0;
		}

		#endregion

		#region 製品・データの種別

		public static ProductShape GetProductShape(DataShape dataShape)
		{
			// Program and trial entries are mapped explicitly. Any other value is classified by
			// the prefix of its enum name: "Rf_" is Reform, "Mhp_" is MyHomePalette, and
			// everything else falls to As.
			switch (dataShape)
			{
				case DataShape.Non: return ProductShape.Non;
				case DataShape.Nenpinavi_Program:
				case DataShape.Nenpinavi_Trial: return ProductShape.Nenpinavi;
				case DataShape.Flesty_Program: return ProductShape.Flesty;
				case DataShape.Designer_Program: return ProductShape.Designer;
				case DataShape.Reform_Program: return ProductShape.Reform;
				case DataShape.MyHomePalette_Program: return ProductShape.MyHomePalette;
				case DataShape.AsVr_Program: return ProductShape.AsVR;
				case DataShape.Vray_Server_Program: return ProductShape.VRayServer;
				case DataShape.AsCloud_Program: return ProductShape.AsCloud;
			}
			var name = dataShape.ToString();
			if (name.StartsWith("Rf_"))
			{
				return ProductShape.Reform;
			}
			if (name.StartsWith("Mhp_"))
			{
				return ProductShape.MyHomePalette;
			}
			// As_Program、建材、部品など
			return ProductShape.As;
		}

		public static ProductShape GetProductShape(WebLiProductShape webLiShape)
		{
			switch (webLiShape)
			{
				case WebLiProductShape.MADRICAs:
				case WebLiProductShape.MADRICAs体験版: return ProductShape.As;
				case WebLiProductShape.建もの燃費ナビ:
				case WebLiProductShape.建もの燃費ナビ体験版: return ProductShape.Nenpinavi;
				case WebLiProductShape.みつもりフレスティ: return ProductShape.Flesty;
				case WebLiProductShape.Asデザイナー: return ProductShape.Designer;
				case WebLiProductShape.ReformSimulation: return ProductShape.Reform;
				case WebLiProductShape.マイホームパレット: return ProductShape.MyHomePalette;
				case WebLiProductShape.AsVR: return ProductShape.AsVR;
				case WebLiProductShape.物件管理クラウド: return ProductShape.AsCloud;
			}
			return ProductShape.Non;
		}

		public static WebLiProductShape GetWebLiProductShape(ProductShape shape)
		{
			switch (shape)
			{
				case ProductShape.As: return WebLiProductShape.MADRICAs;
				case ProductShape.Nenpinavi: return WebLiProductShape.建もの燃費ナビ;
				case ProductShape.Flesty: return WebLiProductShape.みつもりフレスティ;
				case ProductShape.Designer: return WebLiProductShape.Asデザイナー;
				case ProductShape.Reform: return WebLiProductShape.ReformSimulation;
				case ProductShape.MyHomePalette: return WebLiProductShape.マイホームパレット;
				case ProductShape.AsVR: return WebLiProductShape.AsVR;
				case ProductShape.AsCloud: return WebLiProductShape.物件管理クラウド;
			}
			return WebLiProductShape.Non;
		}

		// 製品のメインプログラムのデータ
		public static DataShape GetMainProgramDataShape(ProductShape shape)
		{
			switch (shape)
			{
				case ProductShape.As: return DataShape.As_Program;
				case ProductShape.Nenpinavi: return DataShape.Nenpinavi_Program;
				case ProductShape.Flesty: return DataShape.Flesty_Program;
				case ProductShape.Designer: return DataShape.Designer_Program;
				case ProductShape.Reform: return DataShape.Reform_Program;
				case ProductShape.MyHomePalette: return DataShape.MyHomePalette_Program;
				case ProductShape.AsVR: return DataShape.AsVr_Program;
				case ProductShape.VRayServer: return DataShape.Vray_Server_Program;
				case ProductShape.AsCloud: return DataShape.AsCloud_Program;
			}
			return DataShape.Non;
		}

		// データが無ければ製品のメインプログラム
		public static DataShape GetMainDataShape(InstallProduct product)
		{
			return product.DataIdShape != DataShape.Non ? product.DataIdShape : GetMainProgramDataShape(product.ProductIdShape);
		}

		public static bool IsProgramData(DataShape dataShape)
		{
			// Trials count as program data. Any other value is program data only when it is its
			// own product's main program, so Flesty_Program maps to Flesty and back to
			// Flesty_Program (true), while an "Rf_" value maps to Reform_Program, which differs
			// (false).
			if (dataShape == DataShape.As_Trial || dataShape == DataShape.Nenpinavi_Trial)
			{
				return true;
			}
			return dataShape != DataShape.Non && GetMainProgramDataShape(GetProductShape(dataShape)) == dataShape;
		}

		public static string ProductName(DataShape dataShape)
		{
			return GetProductName(GetProductShape(dataShape));
		}

		#endregion

		#region レジストリ

		private const string installerRegKey = @"SOFTWARE\Example Software\Installer";
		private const string installDirValueName = "InstallDir";
		private const string appPathsRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
		private const string pmagicRegKey = @"SOFTWARE\Example Software\PRESENMAGIC";
		private const string ad1RegKey = @"SOFTWARE\Example Software\MADRIC AD-1";
		private const string installPathValueName = "InstallPath";
		private const string activationTypeValueName = "ActivationType";

		private static string ReadRegValue(string keyPath, string name)
		{
			// All registry access is under HKLM. A missing key or a non-string value reads as an
			// empty string, and callers treat that empty string as "not registered".
			using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
			{
				return key?.GetValue(name) as string ?? string.Empty;
			}
		}

		private static bool WriteRegValue(string keyPath, string name, string value)
		{
			try
			{
				using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
				{
					// The key is created if it is absent. Any exception, such as missing rights,
					// is logged as an error and reported as false.
					key.SetValue(name, value);
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep($"{keyPath}のレジストリ登録失敗：{e.Message}", true);
				return false;
			}
		}

		private static bool DeleteRegKey(string keyPath)
		{
			try
			{
				// With false as the second argument, a key that does not exist does not throw, so
				// deleting it again still returns true.
				Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep($"{keyPath}のレジストリ削除失敗：{e.Message}");
				return false;
			}
		}

		// 製品のインストール先
		public static bool ReadInstallTargetDir(out string dir, ProductShape shape)
		{
			// Each product has its own subkey named after its ProductShape enum name under the
			// installer key.
			dir = ReadRegValue(installerRegKey + @"\" + shape.ToString(), installDirValueName);
			return !string.IsNullOrEmpty(dir);
		}

		public static bool RegInstallTargetDir(string dir, ProductShape shape)
		{
			return WriteRegValue(installerRegKey + @"\" + shape.ToString(), installDirValueName, dir);
		}

		public static bool UnregInstallTargetDir(ProductShape shape)
		{
			return DeleteRegKey(installerRegKey + @"\" + shape.ToString());
		}

		// インストーラー本体の場所
		public static bool RegInstallerDir(string dir)
		{
			return WriteRegValue(installerRegKey, installDirValueName, dir);
		}

		public static bool UnregInstallerDir()
		{
			try
			{
				using (var key = Registry.LocalMachine.OpenSubKey(installerRegKey, true))
				{
					// Only the installer's own InstallDir value is removed. The per-product
					// subkeys beneath this key are kept.
					key?.DeleteValue(installDirValueName, false);
				}
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep($"{installerRegKey}のレジストリ削除失敗：{e.Message}");
				return false;
			}
		}

		// Windowsの検索から起動できるようにする
		public static bool RegAppPaths(string exe, string path)
		{
			// An empty value name writes the key's default value, which Windows uses under App
			// Paths to find the exe by name.
			return WriteRegValue(appPathsRegKey + @"\" + exe, string.Empty, path);
		}

		public static bool UnRegAppPaths(string exe)
		{
			return DeleteRegKey(appPathsRegKey + @"\" + exe);
		}

		public static string ReadPMAGICInstallPath()
		{
			return ReadRegValue(pmagicRegKey, installPathValueName);
		}

		public static string ReadAD1InstallPath()
		{
			return ReadRegValue(ad1RegKey, installPathValueName);
		}

		// デザイナーの起動権限
		private static string DesignerRegKey()
		{
			return @"SOFTWARE\Example Software\" + GetInstallTargetDirectoryName(ProductShape.Designer);
		}

		public static bool ReadDesignerActivationType(out string activationType)
		{
			activationType = ReadRegValue(DesignerRegKey(), activationTypeValueName);
			return !string.IsNullOrEmpty(activationType);
		}

		public static bool RegDesignerActivationType(string activationType)
		{
			return WriteRegValue(DesignerRegKey(), activationTypeValueName, activationType);
		}

		#endregion

		#region インストール済み情報のファイル

		// ProgramData\Example Software\Installer\<製品>
		public static string InstalledAppDataPath(ProductShape shape)
		{
			var dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Software", "Installer");
			// ProductShape.Non returns the shared base folder itself, without a product subfolder.
			return shape == ProductShape.Non ? dir : System.IO.Path.Combine(dir, shape.ToString());
		}

		// コピーしたインストーラー本体のファイル名
		public static string InstallerModuleName()
		{
			// In trial mode the copied module takes the trial name instead of this assembly's
			// name.
			return Trial.TrialMode ? Trial.TrialModuleName : Assembly.GetExecutingAssembly().GetName().Name + ".exe";
		}

		// <インストール先>\InstallerData\<ファイル名>
		private static string InstallerDataFilePath(string installDir, string fileName)
		{
			return System.IO.Path.Combine(installDir, "InstallerData", fileName);
		}

		private static string InstalledProductInfoPath(string installDir, ProductShape shape)
		{
			return InstallerDataFilePath(installDir, $"InstalledProduct_{shape}.json");
		}

		private static string InstallerDataPath(string installDir, ProductShape shape)
		{
			return InstallerDataFilePath(installDir, $"InstallerData_{shape}.json");
		}

		private static bool WriteInstallerDataFile(string path, string text)
		{
			// The folder is created before writing, so the first save into a fresh install folder
			// works.
			File.CreateDir(System.IO.Path.GetDirectoryName(path));
			try
			{
				System.IO.File.WriteAllText(path, text, Encoding.UTF8);
				return true;
			}
			catch (Exception e)
			{
				Log.InstallStep(path + "書込失敗：" + e.Message, true);
				return false;
			}
		}

		private static bool DeleteInstallerDataFile(string installDir, string path)
		{
			// The method returns false without deleting anything when there is no install folder
			// or the file is already gone.
			if (string.IsNullOrEmpty(installDir) || !System.IO.File.Exists(path))
			{
				return false;
			}
			return File.DeleteFile(path);
		}

		// データの中で一番新しいバージョン
		private static string LatestVer(InstallProduct product)
		{
			// The versions are ordered with CompareVer and the last one is taken. A null or empty
			// dataList gives null.
			return product.dataList?.Select(d => d.installVer).OrderBy(v => v, Comparer<string>.Create(CompareVer)).LastOrDefault();
		}

		// インストール済み製品情報（無ければ空のリスト）
		// latestOnly：データ毎に最新バージョンのみ
		public static bool LoadInstalledProductInfo(out List<InstallProduct> list, string installDir, ProductShape shape, bool latestOnly)
		{
			// The list is set before any early return, so callers always receive a non-null list
			// even when this method returns false.
			list = new List<InstallProduct>();
			if (string.IsNullOrEmpty(installDir))
			{
				return false;
			}
			var path = InstalledProductInfoPath(installDir, shape);
			if (!System.IO.File.Exists(path))
			{
				return false;
			}
			try
			{
				list = Json.ToInstallProductList(System.IO.File.ReadAllText(path, Encoding.UTF8)) ?? new List<InstallProduct>();
			}
			catch (Exception e)
			{
				Log.InstallStep(path + "読込失敗：" + e.Message);
				return false;
			}
			if (latestOnly)
			{
				// Only products with two or more data entries are trimmed. Take(1) keeps a single
				// entry even if the latest version appears twice.
				foreach (var product in list.Where(p => p.dataList != null && 1 < p.dataList.Count))
				{
					var latestVer = LatestVer(product);
					product.dataList = product.dataList.Where(d => d.installVer == latestVer).Take(1).ToList();
				}
			}
			return true;
		}

		// インストールした製品情報を今までの情報に足す（データ毎に新しいものを残す）
		public static bool SaveInstalledProductInfo(List<InstallProduct> list, ProductShape shape)
		{
			// The folder comes from the first product that carries one, and otherwise from the
			// product's registry entry. Without either, nothing is saved.
			var installDir = list.Find(p => !string.IsNullOrEmpty(p.installTargetDir))?.installTargetDir;
			if (string.IsNullOrEmpty(installDir) && !ReadInstallTargetDir(out installDir, shape))
			{
				return false;
			}
			LoadInstalledProductInfo(out var savedList, installDir, shape, false);
			foreach (var product in list)
			{
				// Products are merged by dataId. A saved entry strictly newer than the incoming
				// one is kept. An equal or older one is replaced, and Remove(null) does nothing
				// when there was no saved entry.
				var saved = savedList.Find(p => p.dataId == product.dataId);
				if (saved != null && IsNewVer(LatestVer(saved), LatestVer(product)))
				{
					continue;
				}
				savedList.Remove(saved);
				savedList.Add(product);
			}
			return WriteInstallerDataFile(InstalledProductInfoPath(installDir, shape), Json.InstallProductListToStirng(savedList));
		}

		public static bool DeleteInstalledProductInfo(string installDir, InstallProduct product)
		{
			return DeleteInstallerDataFile(installDir, InstalledProductInfoPath(installDir, product.ProductIdShape));
		}

		// インストールしたライセンスID（installDirが空ならレジストリのインストール先）
		public static bool LoadInstalledLicenseId(out int licenseId, ProductShape shape, string installDir)
		{
			licenseId = 0;
			if (string.IsNullOrEmpty(installDir) && !ReadInstallTargetDir(out installDir, shape))
			{
				return false;
			}
			LoadInstalledProductInfo(out var list, installDir, shape, true);
			// The main program's entry is preferred, and otherwise the first entry is used. The
			// list holds only the latest version of each data entry.
			var product = list.Find(p => p.DataIdShape == GetMainProgramDataShape(shape)) ?? list.FirstOrDefault();
			if (product == null)
			{
				return false;
			}
			licenseId = product.licenseId;
			return true;
		}

		public static bool SaveInstallerData(string installDir, ProductShape shape, InstallerData data)
		{
			return WriteInstallerDataFile(InstallerDataPath(installDir, shape), JsonConvert.SerializeObject(data, Formatting.Indented));
		}

		public static bool DeleteInstallerData(string installDir, ProductShape shape)
		{
			return DeleteInstallerDataFile(installDir, InstallerDataPath(installDir, shape));
		}

		// インストールした時のオプション種別
		public static OptionInstall LoadOptionType(ProductShape shape)
		{
			if (!ReadInstallTargetDir(out var installDir, shape))
			{
				return OptionInstall.Non;
			}
			var path = InstallerDataPath(installDir, shape);
			if (!System.IO.File.Exists(path))
			{
				return OptionInstall.Non;
			}
			try
			{
				// A missing install folder, a missing file, unreadable JSON or a null result all
				// give OptionInstall.Non.
				return JsonConvert.DeserializeObject<InstallerData>(System.IO.File.ReadAllText(path, Encoding.UTF8))?.Option ?? OptionInstall.Non;
			}
			catch (Exception e)
			{
				Log.InstallStep(path + "読込失敗：" + e.Message);
				return OptionInstall.Non;
			}
		}

		// 残メンテ（保守期限）
		public static bool SaveMaintenanceLimit(DateTime maintenanceLimit, string installDir, ProductShape shape)
		{
			return WriteInstallerDataFile(InstallerDataFilePath(installDir, $"MaintenanceLimit_{shape}.txt"), maintenanceLimit.ToString("yyyy/MM/dd"));
		}

		#endregion

		#region データの規則

		// バージョンの古い順
		public static Comparison<Data> SortData()
		{
			return (a, b) => CompareVer(a.installVer, b.installVer);
		}

		public static void SortDataList(ref List<Data> dataList)
		{
			dataList.Sort(SortData());
		}

		// ライセンスの製品構成BITにデータがあるか（データIDのBIT、numberは1から64BITずつ）
		private static bool IsLicenseData(LiInfo license, DataShape dataShape)
		{
			if (dataShape == DataShape.Non)
			{
				// DataShape.Non is always treated as licensed.
				return true;
			}
			// Each long in ProductCompositeBit holds 64 data ids. For example, value 70 checks bit
			// 6 of element 1, and an array too short for that element means the data is not
			// licensed.
			int no = (int)dataShape / 64;
			if (license.ProductCompositeBit == null || license.ProductCompositeBit.Length <= no)
			{
				return false;
			}
			return (license.ProductCompositeBit[no] & (1L << ((int)dataShape % 64))) != 0;
		}

		// ライセンスに無いデータは除く
		public static void RemoveNonLicenseData(ref List<Data> dataList, LiInfo license, DataShape dataShape)
		{
			if (!IsLicenseData(license, dataShape))
			{
				// The whole list is cleared when its data kind is not licensed. Individual entries
				// are not checked.
				dataList.Clear();
			}
		}

		private static string InstalledVer(List<InstallProduct> installedList, DataShape dataShape)
		{
			var installed = installedList?.Where(p => p.DataIdShape == dataShape).Select(p => LatestVer(p)).ToList();
			return installed?.OrderBy(v => v, Comparer<string>.Create(CompareVer)).LastOrDefault();
		}

		// 修復：インストールしていないデータ、インストール済みより新しいバージョンは除く
		public static void RemoveNonInstalledData(ref List<Data> dataList, List<InstallProduct> installedList, DataShape dataShape)
		{
			// For repair, a data kind that was never installed clears the list. Otherwise versions
			// newer than the installed one are dropped. With 1.2 installed and entries 1.1, 1.2
			// and 1.3, the list keeps 1.1 and 1.2.
			var installedVer = InstalledVer(installedList, dataShape);
			if (installedVer == null)
			{
				dataList.Clear();
				return;
			}
			dataList.RemoveAll(d => IsNewVer(d.installVer, installedVer));
		}

		// 更新：インストール済みのバージョンまでは除く
		public static void RemoveInstalledData(ref List<Data> dataList, DataShape dataShape, List<InstallProduct> installedList)
		{
			// For update, a data kind that was never installed keeps the full list. Otherwise
			// versions up to and including the installed one are dropped, so the same example
			// keeps only 1.3.
			var installedVer = InstalledVer(installedList, dataShape);
			if (installedVer == null)
			{
				return;
			}
			dataList.RemoveAll(d => !IsNewVer(d.installVer, installedVer));
		}

		// 標準でインストールするデータか
		public static bool DefaultInstalledData(InstallProduct product, LiInfo license, OptionInstall optionType)
		{
			// The skip rules are checked first, then the license bits. Only after both pass do the
			// required or default-checked flags decide.
			if (IsSkipInstallData(product.DataIdShape, optionType))
			{
				return false;
			}
			if (!IsLicenseData(license, product.DataIdShape))
			{
				return false;
			}
			return product.need || product.defaultChecked;
		}

		// インストールしないデータ（未使用、Asオプションの時のリフォーム・マイホームパレットの建材はA'sのものを使う）
		public static bool IsSkipInstallData(DataShape dataShape, OptionInstall optionType)
		{
			var name = dataShape.ToString();
			if (name.EndsWith("_unused"))
			{
				return true;
			}
			return optionType == OptionInstall.AsOption && (name.StartsWith("Rf_Tx_") || name.StartsWith("Mhp_Tx_"));
		}

		public static double MbyteToByte(double mbyte)
		{
			// This uses binary megabytes, so 1.5 gives 1,572,864 bytes.
			return mbyte * 1024 * 1024;
		}

		#endregion

		#region 製品の場所

		// <ドライブ>\Example Software\<製品フォルダ>（useInstalledDir：インストール済みならその場所）
		public static string GetDefaultInstallPath(ProductShape shape, string rootDrive, bool useInstalledDir)
		{
			if (useInstalledDir && ReadInstallTargetDir(out var installedDir, shape))
			{
				return installedDir;
			}
			// With no drive given, the root of the common application data folder is used,
			// typically the system drive such as "C:\".
			var root = string.IsNullOrEmpty(rootDrive)
				? System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
				: rootDrive;
			return System.IO.Path.Combine(root, "Example Software", GetInstallTargetDirectoryName(shape));
		}

		// インストール先の中のプログラムのフォルダ（製品フォルダ直下）
		public static string InstallAppDirName(ProductShape shape)
		{
			// This always returns an empty string, so path combinations that use it resolve
			// directly under the install folder.
			return string.Empty;
		}

		// インストール先の中のプログラム
		public static string InstallAppCodeFilePath(ProductShape shape)
		{
			switch (shape)
			{
				case ProductShape.AsCloud: return "as-cloud.exe";
			}
			return string.Empty;
		}

		public static string StartupAppFilePath(string installDir, ProductShape shape)
		{
			// The empty parts are ignored by Combine. AsCloud gives installDir\as-cloud.exe, and
			// every other product gives installDir itself.
			return System.IO.Path.Combine(installDir, InstallAppDirName(shape), InstallAppCodeFilePath(shape));
		}

		// ロゴ画像のリソース名（InsMan.Images.<名前>）
		public static string ProductImageFileName(ProductShape shape)
		{
			// The enum name is lowercased, so AsCloud gives "logo_ascloud.png".
			return $"logo_{shape.ToString().ToLowerInvariant()}.png";
		}

		// 展開で上書きしないユーザーデータ（キー：インストール先からの相対パス「/」区切り、値：フルパス）
		public static Dictionary<string, string> GetOverWriteIgnoreList(ProductShape shape, string installDir)
		{
			var appDir = InstallAppDirName(shape);
			var files = new List<string>();
			switch (shape)
			{
				case ProductShape.As:
				case ProductShape.Nenpinavi:
					files.Add(System.IO.Path.Combine(appDir, "CGBK", "DATA", "D00_BUKKEN.mdb"));
					break;
				case ProductShape.Reform:
					files.Add(System.IO.Path.Combine(appDir, "UserData.mdb"));
					files.Add(System.IO.Path.Combine(appDir, "Data0.mdb"));
					break;
				case ProductShape.MyHomePalette:
					files.Add(System.IO.Path.Combine(appDir, "UserData.mdb"));
					break;
			}
			// Only files that already exist are listed. The keys are rewritten with '/' to match
			// the relative entry names that Zip.Decompress compares case-insensitively. Products
			// with no case here get an empty dictionary.
			return files
				.Where(f => System.IO.File.Exists(System.IO.Path.Combine(installDir, f)))
				.ToDictionary(f => f.Replace(System.IO.Path.DirectorySeparatorChar, '/'), f => System.IO.Path.Combine(installDir, f));
		}

		// A'sのバックアップするユーザーデータ（インストール先からの相対パス）
		public static async Task<List<string>> GetAsBkupFilePathsTaskAsync(string installDir)
		{
			return await Task.Run(() =>
			{
				if (!Directory.Exists(installDir))
				{
					return new List<string>();
				}
				// The root always ends with one separator, so Substring leaves a relative path
				// such as "A\b.ini". Files under a top-level "BACKUP_S" folder are then excluded.
				var root = System.IO.Path.GetFullPath(installDir).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				return Directory.EnumerateFiles(installDir, "*", SearchOption.AllDirectories)
					.Where(f => f.EndsWith(".ini", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase))
					.Select(f => System.IO.Path.GetFullPath(f).Substring(root.Length))
					.Where(f => !f.StartsWith("BACKUP_S" + System.IO.Path.DirectorySeparatorChar))
					.ToList();
			});
		}

		#endregion

		#region サーバー

		// 更新内容（取れなければ空のリスト）
		public static async Task<List<ReleaseNoteData>> DownloadReleaseNotesTaskAsync()
		{
			var uri = new Uri(ServerApi(WebAPI.ReleaseNotes));
			using (var wc = new WebClientProxy { Encoding = Encoding.UTF8 })
			{
				try
				{
					// The download is bounded by the network timeout. A timeout, a failure or a
					// null parse result all produce an empty list.
					return Json.ToReleaseNoteDataList(await NetWork.Timeout(wc.DownloadStringTaskAsync(uri), NetWork.DefaultTimeout)) ?? new List<ReleaseNoteData>();
				}
				catch (Exception e)
				{
					Log.InstallStep(uri + "のアクセス失敗：" + e.Message);
					return new List<ReleaseNoteData>();
				}
			}
		}

		#endregion
	}
}
