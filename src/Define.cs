/*
 * Enumerations shared across the installer. They cover prefectures, products and their data
 * packages, log categories and events, install and repair modes, command keys, setup directories,
 * install steps and web API commands. Most members take implicit values in declaration order, so
 * inserting or reordering a member changes the number of every member after it. The exceptions are
 * the explicit starting values in WebLiProductShape, ProductShape and InstallMode.
 */
namespace InsMan
{
    #region 列挙型

    /// <summary>
    /// Members take values 0–46 in declaration order. Config.PrefectureName has a case for each
    /// one, so a member added here also needs a case there, or it maps to an empty string.
    /// </summary>
    public enum Prefecture
    {
        北海道,
        青森県,
        岩手県,
        宮城県,
        秋田県,
        山形県,
        福島県,
        茨城県,
        栃木県,
        群馬県,
        埼玉県,
        千葉県,
        東京都,
        神奈川県,
        新潟県,
        富山県,
        石川県,
        福井県,
        山梨県,
        長野県,
        岐阜県,
        静岡県, 
        愛知県,
        三重県, 
        滋賀県, 
        京都府, 
        大阪府, 
        兵庫県, 
        奈良県, 
        和歌山県,
        鳥取県,
        島根県,
        岡山県,
        広島県,
        山口県, 
        徳島県,
        香川県,
        愛媛県, 
        高知県,
        福岡県,
        佐賀県,
        長崎県,
        熊本県,
        大分県,
        宮崎県,
        鹿児島県,
        沖縄県,
    }

    /// <summary>
    /// Online is 0, Offline 1 and Intranet 2.
    /// </summary>
    public enum NetConnectionType
    {
        Online,
        Offline,
        Intranet
    }

    public enum EnterpriseShape
    {
        CPU,    //CPU本社
        ZALVALIX     //SHN本社 
    }


    /// <summary>
    /// Non through the last trial member run from 0 to 15. MADRICAs = 100 restarts the numbering,
    /// so the following members take 101, 102 and so on. A new member appended at the end continues
    /// from the last value in the 100 block.
    /// </summary>
    public enum WebLiProductShape
    {
        Non,

        GOLDENRIVER土木,
        MADRICAD1,
        MADRICAD1体験版,
        MadricEcoNavi,
        MadricEcoNavi体験版,
        PRESENMAGIC,

        生活産業研究所太陽光パネル配置,
        生活産業研究所製品,
        Revo,
        DiffX,
        非住宅モデル建物法申請支援ツール,

        ACSYS,
        ACSYSマルチパース,
        ACSYSLCC,
        非住宅モデル建物法申請支援ツール体験版,

        MADRICAs = 100,
        みつもりフレスティ,
        建もの燃費ナビ,
        ReformSimulation,
        Asデザイナー,

        ///2018/12/04【追加要望】WILLBeのregInfo.xmlの入力をする
        マイホームパレット,

        ///2020/09/20 MADRICAs体験版作成
        MADRICAs体験版,

        ///2020/09/20 建もの燃費ナビ作成
        建もの燃費ナビ体験版,

        As3DPlayer,
        AsVR,

        ///2020/11/07 as-cloud追加
        物件管理クラウド,
    }

    /// <summary>
    /// Non is 0, which lets this enum's default value mean no option install.
    /// </summary>
    public enum OptionInstall
    {
        Non,
        AsOption,   //As Option
        Alone,      //単独
    }

    /// <summary>
    /// Non is 0, As through AsCloud are 1–9, and CpuInfo is set to 100. Uninstaller.AllUninstall
    /// walks every value of this enum, so adding a member here adds it to that uninstall loop.
    /// </summary>
    public enum ProductShape
    {
        Non,
        As,
        Nenpinavi,
        Flesty,
        Designer,
        Reform,
        MyHomePalette,
        AsVR,
        VRayServer,
        AsCloud,
        CpuInfo = 100,
    }

    /// <summary>
    /// Values are assigned sequentially from Non = 0. The _unused members stay in the sequence, so
    /// removing one would renumber every later data kind.
    /// </summary>
    public enum DataShape
    {
        Non,

        //プログラム
        As_Program,
        As_Data,
        Nenpinavi_Program,
        As_SupportContent,
        Flesty_Program,
        Designer_Program,
        Reform_Program,

        //建材
        As_Tx_Origin,
        As_Tx_Tategu_All,
        As_Tx_Tategu_Asahitostem_unused,
        As_Tx_Tategu_Noda_unused,
        As_Tx_Tategu_Sankyo_unused,
        As_Tx_Nichiha,
        As_Tx_Ykkap_unused,
        As_Tx_Karimoku_unused,
        As_Tx_Matusita_unused,
        As_Tx_Shikoku_unused,
        As_Tx_Sankyo_unused,
        As_Tx_Lixil,
        As_Tx_Noda,
        As_Tx_Asahitostem,
        As_Tx_Asahikasei,
        As_Tx_Kmew,
        As_Tx_Toray,
        As_Tx_Ig,
        As_Tx_Konoshima,
        As_Tx_Sincol,
        As_Tx_Owens,
        As_Tx_Nisshin,
        As_Tx_Tsuruya,
        As_Tx_Sangetsu,

        //部品
        As_Pt_Origin,
        As_Pt_Speed,
        As_Pt_Web,
        As_Pt_Lixil,
        As_Pt_Panasonic,
        As_Pt_Toto,
        As_Pt_Ykkap_unused,
        As_Pt_Nichiha_unused,
        As_Pt_Shikoku_unused,

        //無添加
        As_Pt_Mutenka_unused,
        As_Tx_Tategu_Mutenka,
        As_Tx_Mutenka_unused,

        As_Trial,
        Nenpinavi_Trial,

        //2019/10/23 WILLBeマイホームパレットのインストール時のパレ・テクスチャ情報
        MyHomePalette_Program,

        //2019/11/12 リフォームシミュレーションのパレットとテクスチャ情報
        Rf_Tx_Tategu_All,
        Rf_Tx_Nichiha,
        Rf_Tx_Lixil,
        Rf_Tx_Noda,
        Rf_Tx_Asahitostem,
        Rf_Tx_Asahikasei,
        Rf_Tx_Kmew,
        Rf_Tx_Toray,
        Rf_Tx_Ig,
        Rf_Tx_Konoshima,
        Rf_Tx_Sincol,
        Rf_Tx_Nisshin,
        Rf_Tx_Tsuruya,
        Rf_Tx_Sangetsu,

        //2019/11/19 WILLBeマイホームパレットのインストール時のパレ・テクスチャ情報
        Mhp_Tx_Tategu_All,
        Mhp_Tx_Nichiha,
        Mhp_Tx_Lixil,
        Mhp_Tx_Noda,
        Mhp_Tx_Asahitostem,
        Mhp_Tx_Asahikasei,
        Mhp_Tx_Kmew,
        Mhp_Tx_Toray,
        Mhp_Tx_Ig,
        Mhp_Tx_Konoshima,
        Mhp_Tx_Sincol,
        Mhp_Tx_Nisshin,
        Mhp_Tx_Tsuruya,
        Mhp_Tx_Sangetsu,

        //2019/12/05 AsVR
                AsVr_Program,

        //2019/12/12 ウッドワン
        As_Tx_WoodOne,
        Rf_Tx_WoodOne,
        Mhp_Tx_WoodOne,

        //2020/09/19
        As_Pt_Cleanup,

        //2020/09/13
        As_Tx_SelneRix,
        Rf_Tx_SelneRix,
        Mhp_Tx_SelneRix,

        As_Pt_Takarastandard,

        Vray_Server_Program,

        //2020/12/16 as-cloudのメインプログラムのデータ情報
        AsCloud_Program,

    }

    /// <summary>
    /// Non is 0. The remaining categories follow in declaration order; Uninstaller passes Uninstall
    /// when it sets up its log.
    /// </summary>
    public enum LogType
    {
        Non,
        Install,
        Update,
        Repair,
        ConfigChange,
        Uninstall,
        AutoUpdate
    }

    /// <summary>
    /// Members ending in _ST and _EN form start/end pairs around one phase. STEP has no pair.
    /// </summary>
    public enum LogEvent
    {
        Non,
        DL_ST,              // ダウンロード開始
        DL_EN,              // ダウンロード終了
        EX_ST,
        EX_EN,
        ALL_ST,
        ALL_EN,
        AD_SETTING_ST,
        AD_SETTING_EN,
        AD_BUKEN_ST,
        AD_BUKEN_EN,
        AD_BUKENSKIP_ST,
        AD_BUKENSKIP_EN,
        STEP

    }

    /// <summary>
    /// Values are explicit, so they stay fixed when members are added.
    /// </summary>
    public enum InstallMode
    {
        Non = 0,
        New = 1, //新規
        Update = 2, //アップデート
        Repair = 3, //修復
    }

    /// <summary>
    /// Non is 0, so a default ExitCode reads as Non.
    /// </summary>
    public enum ExitCode
    {
        Non,
        Start,
        Skip,
        Error
    }

    public enum RepairMode
    {
        Program,
        All,
    }

    /// <summary>
    /// Members include lower-case names such as d, id, path and localVer. They are used as they
    /// stand; renaming a member changes its name text.
    /// </summary>
    public enum CommandKey
    {
        UpdateProductId,    //アップデートするid
        UpdatePath,         //アップデート先のpath
        UpdateProcessId,    //アップデートを起動するプロセスid
        UninstallProductId,    //アンインストールするid
        OwnUpdateProcessId,  //アップデートするインストーラー元のid
        TmpInstaller,       //テンポラリフォルダにあるインストーラーのパス
        d,
        id,
        path,

        AutoUpdateId, //日付比較によるアップデート呼出しのマーク
        RenewalProductId,
        RenewalProcessId,
        NotifyPath,

        localVer,
    }

    public enum AD1SettingDir
    {
        PATTERN,
        SIAGE,
        BACKGND,
        DATA_3D,
        SETTING,
        TEMPLATE,
        凡例,
        作成図面,
        EXES,
        PARTS,
        PARTSBMP,
    }

    /// <summary>
    /// Members run from Start to End in declaration order. The existing comments describe each
    /// phase.
    /// </summary>
    public enum StepShape
    {
        Non,
        Start,              // 開始
        Extract,            // ファイル展開
        AsUserData,         // As環境切り出し
        AsBackUp,           // As環境移動
        PremagiUserData,    // プレマジ癖切り出し
        FlestyUserData,     // フレスティ癖切り出し
        MyhomePaletteUserData,     // マイホームパレットユーザーデータ切り出し
        SaveInstallData,
        End,                // 終了
    }

    /// <summary>
    /// WebAPIで使用するコマンド(URL)をEnumで表しています(順番は用途別にしています)
    /// </summary>
    public enum WebAPI
    {
        App,
        Installation,
        Module,
        TreeInfo,
        Update,
        Log,
        License,
        Maintenance,
        ReleaseNotes,
        PRInfo,
        NewFeatureNotes,
        AsCloudRegistCompanyInfo,
        AsCloudUpdate
    }

    #endregion
}
