/*
 * Defines the data shapes the installer reads and writes as JSON through Newtonsoft.Json. They
 * cover the product tree with per-version data files, license info, migration paths, local install
 * records and the data for resuming an install. With default settings Newtonsoft.Json uses these
 * property names as keys, so renaming a property changes its key. Only InstallProduct and LiInfo
 * hold logic; every other type is a plain set of properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace InsMan
{
    /// <summary>インストール対象製品（サーバーのツリー情報、インストール済み製品情報）</summary>
    public class InstallProduct
    {
        public int licenseId { get; set; }
        public string text { get; set; }
        public int dataId { get; set; }
        public string comment { get; set; }
        public bool expanded { get; set; }
        public bool need { get; set; }
        public bool defaultChecked { get; set; }
        public int productId { get; set; }
        public string installTargetDir { get; set; }
        public string prItemText { get; set; }
        /// <summary>
        /// The list starts empty, so JSON without dataList still gives a usable list; an explicit
        /// null in the JSON replaces it with null.
        /// </summary>
        public List<Data> dataList { get; set; } = new List<Data>();
        /// <summary>
        /// Has no initializer, so it stays null when the JSON leaves it out.
        /// </summary>
        public List<InstallProduct> children { get; set; }

        //サーバーのjsonは数値で持つので列挙型はその見え方
        [JsonIgnore]
        public ProductShape ProductIdShape { get => (ProductShape)productId; set => productId = (int)value; }
        [JsonIgnore]
        public DataShape DataIdShape { get => (DataShape)dataId; set => dataId = (int)value; }

        public InstallProduct()
        {
        }

        //コピー（dataListは別のリストを持つ）
        public InstallProduct(InstallProduct d)
        {
            licenseId = d.licenseId;
            text = d.text;
            dataId = d.dataId;
            comment = d.comment;
            expanded = d.expanded;
            need = d.need;
            defaultChecked = d.defaultChecked;
            productId = d.productId;
            installTargetDir = d.installTargetDir;
            prItemText = d.prItemText;
            // The new list holds the same Data objects. Adding or removing entries in the copy
            // leaves the source alone, but editing a shared Data changes both. A null list stays
            // null.
            dataList = d.dataList == null ? null : new List<Data>(d.dataList);
            // The child list is shared with the source, not copied, so changing the copy's
            // children also changes the original's.
            children = d.children;
        }
    }

    /// <summary>バージョンごとのインストールデータ</summary>
    public class Data
    {
        public string installVer { get; set; }
        public string release { get; set; }
        public List<DataPath> dataPath { get; set; } = new List<DataPath>();
    }

    /// <summary>データファイルの場所（サイズはMB）</summary>
    public class DataPath
    {
        public string localPath { get; set; }
        public string remotePath { get; set; }
        public double fileSize { get; set; }
        public string fullLocalPath { get; set; }
        public string fullRemotePath { get; set; }
        public double fullFileSize { get; set; }
    }

    /// <summary>ライセンス情報</summary>
    public class LiInfo
    {
        public string ProductName { get; set; }
        public DateTime MaintenanceLimit { get; set; }
        public WebLiProductShape ProductId { get; set; }
        public string LicenseName { get; set; }
        public int LicenseId { get; set; }
        //製品構成BIT（numberは1から）
        public long[] ProductCompositeBit { get; set; } = new long[4];
        public int LicenseCount { get; set; }
        public DateTime ServerTime { get; set; }
        public bool StopMaintenance { get; set; }
        public string MaintenanceStopMsg { get; set; }
        public string Ver { get; set; }

        //保守が停止されておらず、サーバー時刻で期限内
        public bool IsMaintenanceUser => !StopMaintenance && ServerTime <= MaintenanceLimit;

        public bool IsEcoNavi()
        {
            // Two product IDs count: MadricEcoNavi and MadricEcoNavi体験版.
            return ProductId == WebLiProductShape.MadricEcoNavi || ProductId == WebLiProductShape.MadricEcoNavi体験版;
        }
    }

    /// <summary>引継ぎ元の環境の場所</summary>
    public class OverwriteSettingPaths
    {
        public OverwriteADPaths ad { get; set; }
        public string pmagic { get; set; }
        public string flesty { get; set; }
        public string flestySystemFile { get; set; }
        public string reform { get; set; }
        public string myhomepalette { get; set; }
    }

    public class OverwriteADPaths
    {
        public string setting { get; set; }
        public string bukken { get; set; }
        public string bukkenSkip { get; set; }
        public double installNeedFileSize { get; set; }
    }

    /// <summary>ローカルインストールデータ</summary>
    public class LocalInstallData
    {
        public ProductShape shape { get; set; }
        /// <summary>
        /// Starts empty, so a stored record without the list still has one to add to.
        /// </summary>
        public List<InstallationConfig> installationList { get; set; } = new List<InstallationConfig>();
        public DateTime MaintenanceLimit { get; set; }
    }

    /// <summary>Installation.exeの設定</summary>
    public class InstallationConfig
    {
        public string ver { get; set; }
        public string localPath { get; set; }
        public string remotePath { get; set; }
    }

    public class MaintenanceInfo
    {
        public bool installStop { get; set; }
        public string stopMsg { get; set; }
    }

    /// <summary>インストーラーに埋め込むアカウント</summary>
    public class EmbeddedData
    {
        public string Id { get; set; }
        public string Pass { get; set; }
    }

    public class InstallerData
    {
        public NetConnectionType NetType { get; set; }
        public OptionInstall Option { get; set; }
    }

    /// <summary>中断したインストールの再開データ</summary>
    public class ResumeData
    {
        public DateTime installTime { get; set; }
        /// <summary>
        /// Unlike the lists in InstallProduct and LocalInstallData, these lists have no initializer
        /// and stay null when the data leaves them out.
        /// </summary>
        public List<ProductShape> installProductShapeList { get; set; }
        public List<InstallProduct> installProductList { get; set; }
        public OverwriteSettingPaths overwritePaths { get; set; }
        public InstallMode installMode { get; set; }
        public List<LocalInstallData> localDataList { get; set; }
        public OptionInstall optionType { get; set; }
        public List<ResumeStep> installStep { get; set; }
    }

    public class ResumeStep
    {
        public StepShape stepShape { get; set; }
        public string installVer { get; set; }
        /// <summary>
        /// Typed as the DataShape enum, while InstallProduct stores the same id as an int in
        /// dataId.
        /// </summary>
        public DataShape dataId { get; set; }
    }

    /// <summary>PRコンテンツ</summary>
    public class PRData
    {
        public int dataId { get; set; }
        public string prVer { get; set; }
        public string dataText { get; set; }
    }

    /// <summary>
    /// Adds nothing to List&lt;PRData&gt;; it only gives that list a type of its own.
    /// </summary>
    public class PRContentsData : List<PRData>
    {
    }

    public class ReleaseNoteData
    {
        public ProductShape ProductIdShape { get; set; }
        public string path { get; set; }
        public string text { get; set; }
    }

    //Jsonが名前だけ使う
    public class UpdateInfo
    {
    }

    /// <summary>
    /// Like UpdateInfo, this class has no members, so any JSON read into it keeps no data, because
    /// Newtonsoft.Json skips unknown keys by default.
    /// </summary>
    public class UpdateModuleInfo
    {
    }

    public class InstallerUpdate
    {
    }

    public class LocalPaths
    {
    }

    public class NewFeatureNoteData
    {
    }
}
