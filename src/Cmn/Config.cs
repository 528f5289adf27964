/*
 * Maps enum values to display text, directory names and icon paths. Each method is a switch that
 * starts from an empty string and fills it in only for the members it lists, so any other value,
 * including ProductShape.Non and CpuInfo, comes back as an empty string rather than an error.
 * GetProductName feeds the log messages and shortcut names used during uninstall.
 * GetInstallTargetDirectoryName builds its As and Nenpinavi entries the same way as
 * GetProductName, so those two names match.
 */
using InsMan.Cmn;
using Microsoft.Win32;
using System.Windows;
namespace InsMan.Cmn
{
    partial class Config
    {
        /// <summary>
        /// Returns the prefecture's own text, which is the same as the enum member's name. All 47
        /// members of Prefecture have a case, so only a value cast from an integer outside 0–46
        /// falls through and yields an empty string. Example: (Prefecture)12 is 東京都 and returns
        /// "東京都".
        /// </summary>
        public static string PrefectureName(Prefecture prefecture)
        {
            var result = string.Empty;

            switch (prefecture)
            {
                case Prefecture.北海道: result = "北海道"; break;
                case Prefecture.青森県: result = "青森県"; break;
                case Prefecture.岩手県: result = "岩手県"; break;
                case Prefecture.宮城県: result = "宮城県"; break;
                case Prefecture.秋田県: result = "秋田県"; break;
                case Prefecture.山形県: result = "山形県"; break;
                case Prefecture.福島県: result = "福島県"; break;
                case Prefecture.茨城県: result = "茨城県"; break;
                case Prefecture.栃木県: result = "栃木県"; break;
                case Prefecture.群馬県: result = "群馬県"; break;
                case Prefecture.埼玉県: result = "埼玉県"; break;
                case Prefecture.千葉県: result = "千葉県"; break;
                case Prefecture.東京都: result = "東京都"; break;
                case Prefecture.神奈川県: result = "神奈川県"; break;
                case Prefecture.新潟県: result = "新潟県"; break;
                case Prefecture.富山県: result = "富山県"; break;
                case Prefecture.石川県: result = "石川県"; break;
                case Prefecture.福井県: result = "福井県"; break;
                case Prefecture.山梨県: result = "山梨県"; break;
                case Prefecture.長野県: result = "長野県"; break;
                case Prefecture.岐阜県: result = "岐阜県"; break;
                case Prefecture.静岡県: result = "静岡県"; break;
                case Prefecture.愛知県: result = "愛知県"; break;
                case Prefecture.三重県: result = "三重県"; break;
                case Prefecture.滋賀県: result = "滋賀県"; break;
                case Prefecture.京都府: result = "京都府"; break;
                case Prefecture.大阪府: result = "大阪府"; break;
                case Prefecture.兵庫県: result = "兵庫県"; break;
                case Prefecture.奈良県: result = "奈良県"; break;
                case Prefecture.和歌山県: result = "和歌山県"; break;
                case Prefecture.鳥取県: result = "鳥取県"; break;
                case Prefecture.島根県: result = "島根県"; break;
                case Prefecture.岡山県: result = "岡山県"; break;
                case Prefecture.広島県: result = "広島県"; break;
                case Prefecture.山口県: result = "山口県"; break;
                case Prefecture.徳島県: result = "徳島県"; break;
                case Prefecture.香川県: result = "香川県"; break;
                case Prefecture.愛媛県: result = "愛媛県"; break;
                case Prefecture.高知県: result = "高知県"; break;
                case Prefecture.福岡県: result = "福岡県"; break;
                case Prefecture.佐賀県: result = "佐賀県"; break;
                case Prefecture.長崎県: result = "長崎県"; break;
                case Prefecture.熊本県: result = "熊本県"; break;
                case Prefecture.大分県: result = "大分県"; break;
                case Prefecture.宮崎県: result = "宮崎県"; break;
                case Prefecture.鹿児島県: result = "鹿児島県"; break;
                case Prefecture.沖縄県: result = "沖縄県"; break;
            }

            return result;
        }

        /// <summary>
        /// Builds an icon path as Path.AppIconPath() + "/" + base name + "." + extend. The
        /// extension is inserted as given, without checks, so "png" for Designer gives
        /// AppIconPath() + "/designer.png". An empty extend leaves a trailing dot.
        /// </summary>
        public static string ProductIconFile(ProductShape productShape, string extend)
        {
            var path = string.Empty;
            switch (productShape)
            {
                // Non, CpuInfo, As and Nenpinavi all leave the path empty.
                case ProductShape.As:
                case ProductShape.Nenpinavi:
                    //使用しない
                    break;
                // [xaml]からインストール対象を取るので今のところ使用していない
                case ProductShape.Flesty:
                    path = Path.AppIconPath() + $@"/fsty.{extend}"; break;
                case ProductShape.Designer:
                    path = Path.AppIconPath() + $@"/designer.{extend}"; break;
                case ProductShape.Reform:
                    path = Path.AppIconPath() + $@"/reform.{extend}"; break;
                case ProductShape.MyHomePalette:
                    path = Path.AppIconPath() + $@"/mhp.{extend}"; break;
                // AsVR and VRayServer share one icon file.
                case ProductShape.AsVR:
                case ProductShape.VRayServer:
                    path = Path.AppIconPath() + $@"/asvr.{extend}"; break;
                case ProductShape.AsCloud:
                    path = Path.AppIconPath() + $@"/ascloud.{extend}"; break;
            }
            return path;
        }

        /// <summary>
        /// Only As, Nenpinavi and AsCloud have a name here. Every other shape returns an empty
        /// string, so callers that put this into messages get an empty product name for those
        /// shapes.
        /// </summary>
        public static string GetProductName(ProductShape shape)
        {
            var result = string.Empty;

            switch (shape)
            {
                case ProductShape.As:
                    result = Cmn.Config.司アプリケーション名; break;
                case ProductShape.Nenpinavi:
                    // The Nenpinavi name is the As name plus a full-width parenthesised suffix, so
                    // it changes whenever 司アプリケーション名 changes.
                    result = Cmn.Config.司アプリケーション名 + "（ナビ）"; break;
                case ProductShape.AsCloud:
                    result = Cmn.Config.物件管理クラウド; break;
            }

            return result;
        }

        /// <summary>
        /// Unlike GetProductName, this covers every ProductShape except Non and CpuInfo, which
        /// return an empty string.
        /// </summary>
        public static string GetInstallTargetDirectoryName(ProductShape shape)
        {
            var result = string.Empty;

            switch (shape)
            {
                case ProductShape.As:
                    result = Config.司アプリケーション名; break;
                case ProductShape.Nenpinavi:
                    result = Config.司アプリケーション名 + "（ナビ）"; break;
                case ProductShape.Flesty:
                    result = "MADRIC_As"; break;
                case ProductShape.Designer:
                    result = "Asデザイナー"; break;
                case ProductShape.Reform:
                    result = "リフォームシミュレーション"; break;
                case ProductShape.MyHomePalette:
                    result = "My家PALETTE"; break;
                case ProductShape.AsVR:
                    result = "AsVR"; break;
                case ProductShape.VRayServer:
                    result = "VRayServer"; break;
                case ProductShape.AsCloud:
                    result = "如アップ"; break;
            }

            return result;
        }
    }
}
