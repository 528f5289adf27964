/*
 * Records install progress in a JSON resume file so that an interrupted installation can continue
 * later. InitResumeData builds the shared in-memory data and chooses a new work_ file path in the
 * history folder. Each Save appends a step and rewrites the whole file in Shift-JIS, and Skip
 * reports whether a matching step was already recorded. On a later run, ResumeDataExists finds the
 * newest work_ file and RestoreResumeData reloads it, so later Saves go to that same file. Saving
 * the End step renames work_ files to finish_, so they are no longer found as resumable.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストール中断のための情報を保持するクラス
    /// </summary>
    public static class Resume
    {
        /// <summary>
        /// 中断リジュームの有効無効スイッチ
        /// </summary>
        public static bool IsEnable { get; set; } = false;

        /// <summary>
        /// Prefixes that mark a history file as unfinished (work) or completed (finish);
        /// GetWorkFiles searches for work_* and RenameWorkFile swaps one prefix for the other.
        /// </summary>
        private const string finishFileKey = "finish";
        private const string workFileKey = "work";
        /// <summary>
        /// Timestamp suffix written after the prefix, with literal kanji between the fields. It has
        /// minute resolution, so two InitResumeData calls in the same minute produce the same file
        /// name. ResumeFileToDateTime parses names back with this same pattern.
        /// </summary>
        private const string fileFormat = "_yyyy年MM月dd日HH時mm分";
        /// <summary>
        /// Shared state set by InitResumeData or RestoreResumeData; while it is null, Save and Skip
        /// return false.
        /// </summary>
        private static ResumeData data = null;
        /// <summary>
        /// Target of every Save; it stays empty until one of those two methods has run.
        /// </summary>
        private static string ResumeFilePath = string.Empty;

        /// <summary>
        /// インストール履歴保存先のフォルダパスを返す
        /// C:\Users\XXXXXX\Documents\Example Software\Installer\History
        /// </summary>
        /// <returns>
        /// インストール履歴保存先のフォルダパス
        /// </returns>
        private static string GetInstallHistoryDir()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Example Software", "Installer");
            // Trial mode keeps its history in a separate folder whose name comes from Trial.
            var historyDirName = Trial.TrialMode ? Trial.HistoryDirName() : "History";
            string path = Path.Combine(dir, historyDirName);
            // File here is the project's own class, since CreateDir is not a System.IO.File
            // member; framework calls elsewhere are written as System.IO.File. Creating the folder
            // here lets every caller assume it exists.
            if (Directory.Exists(path) == false) File.CreateDir(path);
            return path;
        }

        /// <summary>
        /// ステップを実行済み
        /// </summary>
        /// <param name="shape">処理ステップ種別</param>
        /// <param name="installVer">対象インストールバージョン</param>
        /// <param name="dataId">対象インストールデータ種別</param>
        /// <returns>
        /// true：問題無し、false：ステップの実行履歴が見つからなかった
        /// </returns>
        public static bool Skip(StepShape shape, string installVer = "", DataShape dataId = DataShape.Non)
        {
            // With resume disabled or no data loaded, no step counts as done, so the caller runs
            // every step.
            if (IsEnable == false) return false;
            if (data == null) return false;
            if (data.installStep == null) return false;

            var targetSteps = data.installStep.FindAll(
                delegate (ResumeStep d)
                {
                    return (d.stepShape == shape);
                }
            );
            if (targetSteps == null) return false;

            // DataShape.Non and an empty installVer act as wildcards. For example, Skip(shape)
            // matches any recorded step of that shape, while Skip(shape, ver, id) needs shape,
            // version and data kind all to match.
            if (dataId != DataShape.Non)
            {
                targetSteps = targetSteps.FindAll(
                    delegate (ResumeStep d)
                    {
                        return (d.dataId == dataId);
                    }
                );
                if (targetSteps == null) return false;
            }

            if (string.IsNullOrEmpty(installVer) == false)
            {
                targetSteps = targetSteps.FindAll(
                    delegate (ResumeStep d)
                    {
                        return (d.installVer == installVer);
                    }
                );
                if (targetSteps == null) return false;
            }

            // True when at least one recorded step survived every filter that was applied.
            return (0 < targetSteps.Count);
        }

        /// <summary>
        /// 実行済みステップの履歴保存
        /// </summary>
        /// <param name="shape">処理ステップ種別</param>
        /// <param name="installVer">対象インストールバージョン</param>
        /// <param name="dataId">対象インストールデータ種別</param>
        /// <returns>
        /// 保存成功の可否
        /// </returns>
        public static bool Save(StepShape shape, string installVer = "", DataShape dataId = DataShape.Non)
        {
            // Even when resume is disabled, the End step still renames leftover work files to
            // finish, so they are not offered for resume later.
            if (IsEnable == false)
            {
                if (shape == StepShape.End) RenameWorkFile();
                return false;
            }

            // The step is not recorded unless InitResumeData or RestoreResumeData has run first.
            if (data == null) return false;
            if (data.installStep == null) return false;

            var step = new ResumeStep() { stepShape = shape, installVer = installVer, dataId = dataId };
            // The step is added in memory before the write, so it stays in data even if writing
            // fails.
            data.installStep.Add(step);

            try
            {
                var convData = Json.ResumeDataToString(data);
                // The whole ResumeData is rewritten on each call, so the file holds every step so
                // far. Shift-JIS matches the encoding that RestoreResumeData reads with.
                System.IO.File.WriteAllText(ResumeFilePath, convData, Config.enc_shift_jis);

                // End is written to the file before the rename, so the finish file also contains
                // the End step.
                if (shape == StepShape.End)
                {
                    RenameWorkFile();
                }
                return true;
            }
            catch
            {
                // Any serialization or I/O failure is swallowed and reported as false.
                return false;
            }
        }

        /// <summary>
        /// インストール履歴フォルダの作業ファイル(work)一覧を取得
        /// </summary>
        /// <returns>
        /// 作業ファイルが見つかったかどうか
        /// </returns>
        private static bool GetWorkFiles(out string[] workFiles)
        {
            workFiles = null;
            try
            {
                var path = GetInstallHistoryDir();
                // Only the top level of the history folder is searched. The pattern matches any
                // file that starts with work_, including names that do not parse as a date.
                workFiles = Directory.GetFiles(path, $"{workFileKey}_*", SearchOption.TopDirectoryOnly);

                if (workFiles == null) return false;
                // An empty folder gives false, the same result as an error.
                return (0 < workFiles.Length);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 作業ファイル(work)を終了ファイル(finish)に
        /// </summary>
        /// <returns>
        /// リネームの成否
        /// </returns>
        public static bool RenameWorkFile()
        {
            // Every work file in the folder is renamed, not only the one this run wrote.
            if (GetWorkFiles(out string[] workFiles) == false) return false;
            
            foreach (var workFile in workFiles)
            {
                string fileName = Path.GetFileName(workFile);
                string dirPath = Path.GetDirectoryName(workFile);
                // Replace swaps every occurrence of the prefix in the name, turning
                // work_<time>.json into finish_<time>.json.
                string replaceName = fileName.Replace(workFileKey, finishFileKey);
                string newFile = Path.Combine(dirPath, replaceName);
                try
                {
                    // An existing finish file with the same name is deleted first, because Move
                    // fails when the destination already exists.
                    if (System.IO.File.Exists(newFile)) File.DeleteFile(newFile);
                    System.IO.File.Move(workFile, newFile);
                }
                catch
                {
                    // If the rename fails, the work file is deleted instead, so it is not offered
                    // for resume again.
                    File.DeleteFile(workFile);
                }
            }
            // Returns true once the loop ends, even if some files were deleted rather than
            // renamed.
            return true;
        }

        /// <summary>
        /// 新規インストール開始時に中断情報を初期化
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="installProductList"></param>
        /// <param name="installMode"></param>
        /// <param name="localDataList"></param>
        /// <returns>
        /// 初期化の可否
        /// </returns>
        public static bool InitResumeData(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList,
            OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            if (IsEnable == false) return false;
            // Replaces any previously loaded data. The step list starts empty, so Skip reports
            // nothing as done.
            data = new ResumeData
            {
                installTime = DateTime.Now,
                installProductShapeList = installProductShapeList,
                installProductList = installProductList,
                overwritePaths = overwritePaths,
                installMode = installMode,
                localDataList = localDataList,
                optionType = optionType,
            };
            data.installStep = new List<ResumeStep>();

            // installTime feeds both the stored data and the file name, so the name records when
            // this installation began.
            var fileName = $"{workFileKey}{data.installTime.ToString(fileFormat)}.json";
            // Nothing is written yet; the file first appears on the first Save.
            ResumeFilePath = Path.Combine(GetInstallHistoryDir(), fileName);
            return true;
        }

        /// <summary>
        /// 復元データのファイル名を日付に変換
        /// </summary>
        /// <param name="filePath">食わす奴</param>
        /// <returns>処理した奴</returns>
        private static DateTime ResumeFileToDateTime(string filePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            // The extension is stripped first, so the whole remaining name must match prefix plus
            // timestamp, and a null provider means the current culture. Names that do not parse
            // give DateTime.MinValue.
            var parsed = DateTime.TryParseExact(fileName, $"{workFileKey}{fileFormat}", null, System.Globalization.DateTimeStyles.None, out DateTime result);
            if (parsed == false) return DateTime.MinValue;
            return result;
        }

        /// <summary>
        /// インストール中断作業ファイルの存在確認
        /// </summary>
        /// <param name="workFilePath">存在した作業ファイルのフルパス</param>
        /// <param name="installTime">作業ファイルの日時</param>
        /// <returns>
        /// 認否
        /// </returns>
        public static bool ResumeDataExists(out string workFilePath, out string installTime)
        {
            workFilePath = string.Empty;
            installTime = string.Empty;

            if (GetWorkFiles(out string[] workFiles) == false) return false;

            try
            {
                // Sorting compares y to x, so the newest comes first and index 0 holds the latest
                // interrupted installation. Unparsable names get MinValue and fall to the end.
                Array.Sort(workFiles, (string x, string y) =>
                {
                    var file_x = ResumeFileToDateTime(x);
                    var file_y = ResumeFileToDateTime(y);

                    return file_y.CompareTo(file_x);
                });

                workFilePath = workFiles[0];
                var fileTime = ResumeFileToDateTime(workFilePath);
                // The returned text leaves out the year.
                installTime = fileTime.ToString("MM月dd日HH時mm分");
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"インストール中断情報の取得失敗：{e.Message}", true);
                return false;
            }
        }

        /// <summary>
        /// インストール中断情報を復元
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="installProductList"></param>
        /// <param name="installMode"></param>
        /// <param name="localDataList"></param>
        /// <param name="filePath"></param>
        /// <returns>
        /// 復元成功の可否
        /// </returns>
        public static bool RestoreResumeData(out List<ProductShape> installProductShapeList, out List<InstallProduct> installProductList,
            out OverwriteSettingPaths overwritePaths, out InstallMode installMode, out List<LocalInstallData> localDataList, out OptionInstall optionType, string filePath)
        {
            // The out values are set to empty defaults first, so a false return still leaves them
            // defined.
            installProductShapeList = null;
            installProductList = null;
            overwritePaths = null;
            localDataList = null;
            installMode = InstallMode.Non;
            optionType = OptionInstall.Non;

            if (System.IO.File.Exists(filePath) == false) return false;
            try
            {
                // Loading replaces the shared data, including its recorded steps, so later Skip
                // calls answer from this file.
                data = Json.ToResumeData(System.IO.File.ReadAllText(filePath, Config.enc_shift_jis));
                installProductShapeList = data.installProductShapeList;
                installProductList = data.installProductList;
                overwritePaths = data.overwritePaths;
                localDataList = data.localDataList;
                installMode = data.installMode;
                optionType = data.optionType;
                // Pointing ResumeFilePath at the restored file makes later Saves append to it
                // instead of starting a new work file.
                ResumeFilePath = filePath;
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"インストール中断情報の復元失敗：{e.Message}", true);
                return false;
            }
        }
    }
}
