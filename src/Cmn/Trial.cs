/*
 * Maps product, license and data-type values to their trial-edition counterparts and checks trial
 * logins, all driven by the fixed TrialMode and TrialProduct settings. The conversion methods
 * change their argument in place through ref and return early while TrialMode is false. Login
 * checks compare a password against the list held for that ID.
 */
using System;
using System.Collections.Generic;
namespace InsMan.Cmn
{
    public static class Trial
    {
        /// <summary>
        /// While this is false, every conversion method leaves its input unchanged;
        /// GetEmbeddedTrialAccount returns this value as its result.
        /// </summary>
        public static bool TrialMode { get; } = false;
        public static ProductShape TrialProduct { get; } = ProductShape.As;
        public static string TrialModuleName
        {
            get
            {
                // Any product other than Nenpinavi, including values beyond the two named here,
                // selects the As executable.
                return TrialProduct != ProductShape.Nenpinavi ? "c_installer_trial_As.exe" : "c_installer_trial_Nenpi.exe";
            }
        }
        public static string HistoryDirName()
        {
            // Unlike TrialModuleName, only As picks the As folder here; every other product gets
            // the Nenpi name.
            return TrialProduct == ProductShape.As ? "HistoryAsTrial" : "HistoryNenpiTrial";
        }
        /// <summary>
        /// Maps each trial login ID to the passwords accepted for it; CheckTrialAccount accepts
        /// only IDs present as keys.
        /// </summary>
        static Dictionary<string, string[]> TrialAccounts = new Dictionary<string, string[]>()
        {
            {"AS_TAIKEN", new string[]{"TRIAL_PASSWORD_1", "TRIAL_PASSWORD_2", "TRIAL_PASSWORD_3"} },
            {"N_TAIKEN", new string[]{"TRIAL_PASSWORD_1", "TRIAL_PASSWORD_2", "TRIAL_PASSWORD_3"} },
        };
        /// <summary>
        /// Lookup table for ConvDispTrialName; an id with no entry is returned as it came in.
        /// </summary>
        static Dictionary<string, string> DispNames = new Dictionary<string, string>() { };

        public static bool GetEmbeddedTrialAccount(out EmbeddedData data)
        {
            switch (TrialProduct)
            {
                case ProductShape.As:
                    data = new EmbeddedData { Id = "AS_TAIKEN", Pass = "TRIAL_PASSWORD_4" };
                    break;
                case ProductShape.Nenpinavi:
                    data = new EmbeddedData { Id = "N_TAIKEN", Pass = "TRIAL_PASSWORD_4" };
                    break;
                default:
                    data = null;
                    break;
            }
            // data is filled from TrialProduct whatever the mode, so callers should rely on it
            // only when this returns true; a product outside the two cases yields null.
            return TrialMode;
        }

        /// <summary>
        /// 体験版用の製品コード変換
        /// </summary>
        /// <param name="list"></param>
        public static void ConvTrialLiInfo(ref List<LiInfo> list)
        {
            if (TrialMode == false) return;
            // Each row's ProductId is rewritten in place; rows for products other than the two
            // trial editions are left as they are.
            foreach(var row in list)
            {
                switch (row.ProductId)
                {
                    case WebLiProductShape.MADRICAs体験版:
                        row.ProductId = WebLiProductShape.MADRICAs;
                        break;
                    case WebLiProductShape.建もの燃費ナビ体験版:
                        row.ProductId = WebLiProductShape.建もの燃費ナビ;
                        break;
                }
            }
        }

        /// <summary>
        /// 体験版ライセンスでインストールしたいID(S~分)を
        /// 体験版Toolで作成したDataIdに変換
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string ConvDispTrialName(string id)
        {
            if (TrialMode == false) return id;
            if (DispNames.ContainsKey(id) == false) return id;
            return DispNames[id];
        }

        /// <summary>
        /// 体験版用のログインID・パスチェック
        /// 専用パスの辞書に登録してあるIDが前提
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        public static bool CheckTrialAccount(string id, string pass)
        {
            // This check does not look at TrialMode. A null id makes ContainsKey throw
            // ArgumentNullException.
            if (TrialAccounts.ContainsKey(id) == false) return false;
            var reg = TrialAccounts[id];
            if (reg == null) return false;
            // string.Compare here is case-sensitive and culture-aware; a null pass is unequal to
            // every non-null entry, so it yields false.
            return Array.Exists(reg, checkPass => (string.Compare(pass, checkPass) == 0));
        }

        /// <summary>
        /// 体験版用の対象データ種別の変換
        /// </summary>
        /// <param name="dataShape"></param>
        public static void ConvTrialDataShape(ref DataShape dataShape)
        {
            if (TrialMode == false) return;
            switch(dataShape)
            {
                case DataShape.As_Program:
                    dataShape = DataShape.As_Trial;
                    break;
                case DataShape.Nenpinavi_Program:
                    dataShape = DataShape.Nenpinavi_Trial;
                    break;
                // Other shapes, including the trial shapes themselves, stay unchanged, so
                // converting an already converted value again has no effect.
                default: return;
            }
        }
    }
}
