/*
 * Provides static helpers that an installer uses to delete, copy and compare files and folders,
 * logging most failures through Log.InstallStep and returning false instead of throwing. A folder
 * copy walks the tree recursively and filters files by extension and attribute. Each file is
 * copied with robocopy.exe when possible, with a stream copy as the fallback, and
 * OnCopyProgressChanged is raised after each success using two static counters.
 * CopyDirectoryTaskAsyncProgress and CopyTargetFilesTaskAsync reset the count and set the total
 * before copying. The hashing helpers compare a local file with either a plain MD5 hex string or
 * an S3-style multipart ETag of the form hash-partcount, trying every part size that fits the part
 * count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Ionic.Zip;

namespace InsMan.Cmn
{
    /// <summary>
    /// State here is process-wide: copyCount and fileMaxcount are static and are read and written
    /// by every copy method. OnCopyProgressChanged starts with an empty handler, so it can be
    /// raised without a null check. The robocopy lookup result is also static and is cached after
    /// the first search.
    /// </summary>
    public static class File
    {
        /// <summary>
        /// コピー時の無視ファイル属性
        /// </summary>
        static FileAttributes[] ignoreAttrs = new FileAttributes[] { FileAttributes.Offline, FileAttributes.ReadOnly, FileAttributes.Device, FileAttributes.Temporary };

        /// <summary>
        /// ファイル移行中のハンドリング
        /// </summary>
        public delegate void ProgressCopyHandler(int now, int max);
        /// <summary>
        /// ファイル移行中のフック
        /// </summary>
        public static event ProgressCopyHandler OnCopyProgressChanged = (now, max) => { };
        /// <summary>
        /// コピー時のカウント
        /// </summary>
        static int copyCount = 0;
        /// <summary>
        /// コピー予定のファイル数。
        /// （いわゆるコピー対象のファイル総数）
        /// </summary>
        static int fileMaxcount = 0;

        /// <summary>
        /// ファイルの削除
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns>処理結果</returns>
        public static bool DeleteFile(string path)
        {
            try
            {
                var fileInfo = new System.IO.FileInfo(path);
                if (fileInfo.Exists)
                {
                    // Deleting a read-only file throws, so the flag is cleared first; assigning
                    // Normal also drops any other attributes the file had.
                    if ((fileInfo.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                    {
                        fileInfo.Attributes = System.IO.FileAttributes.Normal;
                    }
                    fileInfo.Delete();
                    return true;
                }

                // A missing path returns false without a log entry, while a failed delete returns
                // false after logging.
                return false;
            }
            catch (Exception e)
            {
                // Any exception, such as a locked file or an invalid path, is logged and turned
                // into false instead of reaching the caller.
                InsMan.Cmn.Log.InstallStep($"{path}削除失敗：{e.Message}", true);
                return false;
            }
        }

        /// <summary>
        /// コピー対象のデータがあるかを返します
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool ExistTargetDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                // A missing folder counts as having nothing to copy.
                return false;
            }
            // アイコンファイルやDesktop.iniなど非表示ファイル等以外のファイルが存在するか
            foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
            {
                // Searches every subfolder and stops at the first file CopyTargetFileAttr accepts.
                // A tree holding only read-only, offline, device or temporary files, or files
                // whose attributes cannot be read, returns false.
                if (CopyTargetFileAttr(file))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ディレクトリ配下の全ファイルを削除し、最後にディレクトリを削除する
        /// 
        /// コピー対象外の属性ファイルは個別削除の対象外
        /// </summary>
        /// <param name="dir">ディレクトリパス</param>
        /// <returns>処理結果</returns>
        public static bool DeleteAllFiles(string dir)
        {
            if (!Directory.Exists(dir))
            {
                // A missing folder is treated as already deleted, unlike DeleteDirectory, which
                // returns false for it.
                return true;
            }

            bool ret = true;
            // Only files that pass CopyTargetFileAttr are deleted one by one; the others are left
            // for the recursive DeleteDirectory call below, which clears read-only flags and
            // removes whatever remains.
            foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
            {
                if (CopyTargetFileAttr(file))       // アイコンファイルやDesktop.iniなど非表示ファイルは削除対象外とする
                {
                    if (!DeleteFile(file))
                    {
                        ret = false;
                    }
                }
            }
            // This result is not folded into ret, so the return value reports only the individual
            // file deletions.
            DeleteDirectory(dir);

            return ret;
        }

        /// <summary>
        /// ディレクトリの削除
        /// </summary>
        /// <param name="dir">ディレクトリパス</param>
        /// <returns>処理結果</returns>
        public static bool DeleteDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                // Callers such as DeleteAllFiles check existence themselves when a missing folder
                // should count as success.
                return false;
            }

            var dirInfo = new System.IO.DirectoryInfo(dir);
            try
            {
                // Delete(true) fails on read-only entries, so the whole tree is made writable
                // first. If this step throws, the error is logged and the delete is still
                // attempted.
                RemoveReadonlyAttribute(dirInfo);
            }
            catch (Exception e)
            {
                InsMan.Cmn.Log.InstallStep($"{dir}の削除失敗：{e.Message}", true);
            }

            try
            {
                // Removes the folder and everything under it. Only access and I/O errors are
                // turned into false; other exception types reach the caller.
                dirInfo.Delete(true);
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                InsMan.Cmn.Log.InstallStep($"{dir}の削除失敗：{e.Message}", true);
                return false;
            }
            catch (IOException e)
            {
                InsMan.Cmn.Log.InstallStep($"{dir}の削除失敗：{e.Message}", true);
                return false;
            }
        }

        /// <summary>
        /// 対象ディレクトリならびにサブディレクトリ内の
        /// ファイルが読み取り専用属性であった場合の解除
        /// </summary>
        /// <param name="dirInfo"></param>
        public static void RemoveReadonlyAttribute(System.IO.DirectoryInfo dirInfo)
        {
            // Works depth-first: clears the flag on this folder, then on each file directly inside
            // it, then recurses into each subfolder. Exceptions are not caught here;
            // DeleteDirectory catches them around its call.
            if ((dirInfo.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
                dirInfo.Attributes = System.IO.FileAttributes.Normal;
            }
            var files = dirInfo.GetFiles();
            foreach (var file in files)
            {
                if ((file.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    file.Attributes = System.IO.FileAttributes.Normal;
                }
            }
            var dirs = dirInfo.GetDirectories();
            foreach (var dir in dirs)
            {
                RemoveReadonlyAttribute(dir);
            }
        }

        /// <summary>
        /// 指定したパスののファイル数をカウントして返却
        /// 
        /// task.awaitにしたのは、3万ファイル以上のフォルダなどからファイルをカウントするとき、GUIが固まらないようにするため
        /// </summary>
        /// <param name="path">ファイル数を調べたいフォルダのパス</param>
        /// <param name="searchPattern">検索パターン</param>
        /// <returns></returns>
        public static async Task<int> GetFileCount(string path, string searchPattern)
        {
            // The enumeration runs on a thread-pool thread, so the awaiting caller's thread stays
            // free while a large tree is counted.
            return await Task.Run(() =>
            {
                try
                {

                    if (Directory.Exists(path))
                    {
                        // Counts matching files at every depth; for example, "*.log" counts .log
                        // files in all subfolders. Folders themselves are not counted.
                        return Directory.EnumerateFiles(path, searchPattern, SearchOption.AllDirectories).Count();
                    }
                }
                catch (Exception e)
                {

                    InsMan.Cmn.Log.InstallStep($@"{path}のファイル数検索失敗：{e.Message}", true);
                }
                // Returns 0 both for a missing folder and after a logged failure, so a caller that
                // subtracts this value subtracts nothing in those cases.
                return 0;
            });
        }

        /// <summary>
        /// 指定したディレクトリが同じかどうかを判定
        /// 
        /// 比較前にディレクトリ名の末尾に存在する"\\"をトリムして比較します。
        /// なぜならユーザ入力の場合、ディレクトリ末尾にデリミターを含める含めないが混在するため。
        /// </summary>
        /// <param name="dirA">比較するディレクトリのパス</param>
        /// <param name="dirB">比較するディレクトリのパス</param>
        /// <returns>trueなら同一</returns>
        public static bool IsSameDir(string dirA, string dirB)
        {
            var sep = System.IO.Path.DirectorySeparatorChar;
            // Only trailing separators are trimmed and case is ignored, so "C:\Inst\" and
            // "c:\inst" match. Relative paths and "." segments are not resolved here, unlike
            // IsSameModlue.
            var a = dirA.TrimEnd(sep);
            var b = dirB.TrimEnd(sep);

            return string.Compare(a, b, true) == 0;
        }

        /// <summary>
        /// 指定したファイルが同じかどうかチェック
        /// 日本語の大文字小文字の区別がついてない
        /// </summary>
        /// <param name="fileA">対象のフィルパス</param>
        /// <param name="fileB">対象のフィルパス</param>
        /// <returns>同じかどうか</returns>
        public static bool IsSameModlue(string fileA, string fileB)
        {
            // Both paths are made absolute against the current directory first, so "a.txt" and
            // ".\a.txt" compare equal; the comparison then ignores case.
            var fullA = System.IO.Path.GetFullPath(fileA);
            var fullB = System.IO.Path.GetFullPath(fileB);

            return string.Compare(fullA, fullB, true) == 0;
        }
        /// <summary>
        /// 指定したディレクトリ以下をコピー(進捗計算付き)
        /// </summary>
        /// <param name="fromPath">コピー元のディレクトリ</param>
        /// <param name="toPath">コピー先のディレクトリ</param>
        /// <param name="ignoreExts">コピー対象外の拡張子</param>
        /// <param name="ignoreRootDirs">コピー対象外のルートディレクトリ</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> CopyDirectoryTaskAsyncProgress(string fromPath, string toPath, string[] ignoreExts = null, string[] ignoreRootDirs = null)
        {
            if (!Directory.Exists(fromPath))
            {
                return false;
            }

            // 念のためコピー数初期化
            copyCount = 0;
            // The planned total is the tree's file count minus the files matched by each excluded
            // extension and the files under each excluded root folder. Example: 100 files, 10
            // matching "*.log" and 20 under an excluded "cache" folder gives fileMaxcount 70.
            fileMaxcount = await InsMan.Cmn.File.GetFileCount(fromPath, "*");

            // コピー対象外の拡張子ファイル数カウント
            if (ignoreExts != null)
            {
                foreach (string ignoreExt in ignoreExts)
                {
                    // Each extension becomes a suffix pattern, so ".LOG" is counted with "*.LOG".
                    fileMaxcount -= await InsMan.Cmn.File.GetFileCount(fromPath, "*" + ignoreExt);
                }
            }

            // ルートディレクトリ以下、コピー対象外のディレクトリ数カウント
            if (ignoreRootDirs != null)
            {
                foreach (string ignoreRootDir in ignoreRootDirs)
                {
                    // An excluded folder name that does not exist counts 0 files and leaves the
                    // total unchanged.
                    fileMaxcount -= await InsMan.Cmn.File.GetFileCount(System.IO.Path.Combine(fromPath, ignoreRootDir), "*");
                }
            }

            // rootFlg true makes ignoreRootDirs apply only to folders directly under fromPath; the
            // recursion passes false.
            return await CopyDirectoryTaskAsync(fromPath, toPath, ignoreExts, ignoreRootDirs, true);
        }

        /// <summary>
        /// ファイル移動
        /// </summary>
        /// <param name="fromPath">移動元のファイルのパス</param>
        /// <param name="toPath">移動先のファイルのパス</param>
        public static void Move(string fromPath, string toPath)
        {
            try
            {
                // Moves by copy then delete rather than by rename. File.Copy here does not
                // overwrite, so an existing destination throws, the error is logged and the source
                // is kept.
                System.IO.File.Copy(fromPath, toPath);
                System.IO.File.Delete(fromPath);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
            }
        }

        /// <summary>
        /// 拡張子のチェック
        /// </summary>
        /// <param name="filePath">判断したいファイルのパス</param>
        /// <param name="exts">不正な拡張子の一覧</param>
        /// <returns>不正かどうか</returns>
        private static bool CheckExts(string filePath, string[] exts)
        {
            if (exts == null)
            {
                // A null list means no extension is excluded.
                return false;
            }
            var extension = System.IO.Path.GetExtension(filePath);
            // The extension keeps its leading dot and is upper-cased before an exact,
            // case-sensitive match, so entries must look like ".LOG" to exclude "a.log".
            var checkExt = extension.ToUpper();
            return Array.Exists(exts, ext => { return ext == checkExt; });
        }

        /// <summary>
        /// 環境移行でコピーするかどうかを判断
        /// </summary>
        /// <param name="filename">検査するファイルパス</param>
        /// <returns>コピーしていいかどうか</returns>
        public static bool CopyTargetFileAttr(string filename)
        {
            try
            {
                FileAttributes fas = System.IO.File.GetAttributes(filename);
                // Rejects the file when any one of the ignored flags (Offline, ReadOnly, Device,
                // Temporary) is set. For example, Archive|ReadOnly is rejected, while
                // Archive|Hidden is accepted.
                return !Array.Exists(ignoreAttrs, (attr) => { return ((fas & attr) == attr); });
            }
            catch (Exception e)
            {
                Log.InstallStep($"{filename}環境コピー時のファイル属性の取得失敗：{e.Message}", true);
                // A file whose attributes cannot be read is treated as not copyable. This also
                // keeps it out of the individual deletes in DeleteAllFiles.
                return false;
            }
        }

        /// <summary>
        /// robocopyファイルの情報のキャッシュ
        /// </summary>
        private static FileInfo RobocopyFileInfo
        {
            get;
            set;
        }
        /// <summary>
        /// ロボコピーを検索したかどうか
        /// </summary>
        private static Boolean CheckFindRobocopyFileExists
        {
            get;
            set;
        }

        /// <summary>
        /// ロボコピーを検索
        /// </summary>
        /// <returns>ロボコピーのファイル情報</returns>
        private static FileInfo FindRobocopyLocation()
        {
            // After the first call the cached result is returned, including a cached null, so a
            // robocopy.exe that appears later is not picked up.
            if (CheckFindRobocopyFileExists)
            {
                return RobocopyFileInfo;
            }
            // The flag is set before searching, so a search that finds nothing is also remembered.
            CheckFindRobocopyFileExists = true;

            // ターゲットマシンに導入済みのロボコピー
            // 存在することが保証されているのはwindows directory配下のみ
            DirectoryInfo systemFolder = new DirectoryInfo(System.Environment.SystemDirectory);
            // Search order: Environment.SystemDirectory, then its parent folder, then the
            // process's current directory. The first hit is stored and returned.
            FileInfo fi = new FileInfo(System.IO.Path.Combine(systemFolder.FullName, "robocopy.exe"));
            if (fi.Exists)
            {
                RobocopyFileInfo = fi;
                return RobocopyFileInfo;
            }

            // 32bit版のwindows OSの入っている64bit版マシンでも同様のシステム配下を参照するように
            DirectoryInfo parentDir = systemFolder.Parent;
            if (parentDir != null)
            {
                fi = new FileInfo(System.IO.Path.Combine(parentDir.FullName, "robocopy.exe"));
                if (fi.Exists)
                {
                    RobocopyFileInfo = fi;
                    return RobocopyFileInfo;
                }
            }

            // アプリ配下
            fi = new FileInfo(System.IO.Path.Combine(Environment.CurrentDirectory, "robocopy.exe"));
            // This uses the current directory rather than the executable's folder, so the result
            // depends on where the process was started.
            if (fi.Exists)
            {
                RobocopyFileInfo = fi;
                return RobocopyFileInfo;
            }

            return null;
        }

        /// <summary>
        /// ロボコピー（robocopy.exe）を使用してファイルをコピー
        /// </summary>
        /// <param name="fromFilePath">ファイルをコピー元のパス</param>
        /// <param name="toFilePath">ファイルをコピー先のパス</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> RobocopyFile(string fromFilePath, string toFilePath)
        {
            try
            {
                var ri = FindRobocopyLocation();
                if (ri == null)
                {
                    // Returning false when robocopy is not found lets CopyFile fall back to its
                    // stream copy.
                    return false;
                }
                // ロボコピーは指定したファイルと同じファイル名でのみ動作するので同じかチェック
                string fromName = System.IO.Path.GetFileName(fromFilePath);
                string toName = System.IO.Path.GetFileName(toFilePath);
                // Robocopy copies a named file from one folder to another, so a copy that renames,
                // such as a.txt to b.txt, returns false here. The name check ignores case.
                if (string.Compare(fromName, toName, true) != 0)
                {
                    return false;
                }

                string fromDir = System.IO.Path.GetDirectoryName(fromFilePath);
                string toDir = System.IO.Path.GetDirectoryName(toFilePath);

                using Process proc = new Process();
                // Arguments are the source folder, destination folder and file name, each quoted
                // so paths with spaces work. /NP suppresses percentage output, and /COPYALL copies
                // data, attributes, timestamps, security, owner and auditing information.
                proc.StartInfo.Arguments = $"\"{fromDir}\" \"{toDir}\" \"{fromName}\" /NP /COPYALL";
                proc.StartInfo.FileName = ri.FullName;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;

                proc.Start();
                // ExitCode is read only after this wait completes. Robocopy exit codes below 8
                // mean the copy finished, with any differences only reported; 8 and above mean at
                // least one file failed, and that gives false.
                await Install.WaitForExitAsync(proc);

                // ロボコピーのリターンコード
                // 0～7は正常
                return proc.ExitCode < 8;
            }
            catch (Exception)
            {
                // Any exception, such as a failure to start the process, becomes false so the
                // caller falls back to the stream copy.
                return false;
            }
        }

        /// <summary>
        /// ファイルをコピー
        /// 
        /// 同じファイルの場合は処理しない
        /// </summary>
        /// <param name="fromFilePath">ファイルをコピー元のパス</param>
        /// <param name="toFilePath">ファイルをコピー先のパス</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> CopyFile(string fromFilePath, string toFilePath)
        {
            // ファイル存在チェック
            if (!System.IO.File.Exists(fromFilePath))
            {
                return false;
            }
            // 同じファイルのチェック
            if (IsSameModlue(fromFilePath, toFilePath))
            {
                // A copy onto the same file returns false before either copy method runs.
                // CopyTargetFilesTaskAsync and CopyDirectoryTaskAsync count this as a failed copy.
                return false;
            }

            // ロボコピー優先（特に2GB以上の大容量ファイルをコピーするとき高速処理するため）
            if (await RobocopyFile(fromFilePath, toFilePath))
            {
                // When robocopy is missing, the names differ, or robocopy reports failure, the
                // stream copy below runs instead.
                return true;
            }

            // ファイルに直接アクセスして操作できるFileStreamクラスのインスタンスを取得
            // 読み取りはしていく
            using (FileStream SourceStream = System.IO.File.Open(fromFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // 書き込みはファイルを上書き
                using (FileStream DestinationStream = System.IO.File.Create(toFilePath))
                {
                    /* Copy the contents of the SourceStream to the DestinationStream */
                    try
                    {
                        // File.Create above creates or truncates the destination, whose folder
                        // must already exist. Exceptions thrown while streaming are logged and
                        // give false; exceptions from opening either stream are not caught here
                        // and reach the caller.
                        await SourceStream.CopyToAsync(DestinationStream);
                    }
                    catch (ArgumentNullException e)
                    {
                        Log.InstallStep($"{toFilePath}のコピー失敗：{e.Message}", true);
                        return false;
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        Log.InstallStep($"{toFilePath}のコピー失敗：{e.Message}", true);
                        return false;
                    }
                    catch (ObjectDisposedException e)
                    {
                        Log.InstallStep($"{toFilePath}のコピー失敗：{e.Message}", true);
                        return false;
                    }
                    catch (NotSupportedException e)
                    {
                        Log.InstallStep($"{toFilePath}のコピー失敗：{e.Message}", true);
                        return false;
                    }
                    catch (Exception e)
                    {
                        Log.InstallStep($"{toFilePath}のコピー失敗：{e.Message}", true);
                        return false;
                    };
                }
            }
            // Reached only after the stream copy finishes without an exception.
            return true;
        }

        /// <summary>
        /// 指定したファイルパスの内容だけをターゲットのフォルダにコピーする
        /// </summary>
        /// <param name="fromRootPath">大本のインストールフォルダ ex. c:\\inst </param>
        /// <param name="toRootPath">環境フォルダ</param>
        /// <param name="targetFiles">コピー対象のファイルパス</param>
        /// <returns></returns>
        public static async Task<bool> CopyTargetFilesTaskAsync(string fromRootPath, string toRootPath, List<string> targetFiles)
        {
            // コピー対象のファイル
            if (targetFiles == null)
            {
                // A null list returns false before the progress counters are touched.
                return false;
            }
            if (!Directory.Exists(fromRootPath))
            {
                return false;
            }

            // 進捗率計算のため、指定したファイル数を総数とする
            fileMaxcount = targetFiles.Count;
            // The counters are reset so the events run from 1 up to the number of listed files.
            copyCount = 0;
            bool result = true;
            // Each entry is a path relative to both roots: "bin\a.dll" copies
            // fromRootPath\bin\a.dll to toRootPath\bin\a.dll, creating toRootPath\bin if needed.
            // The CreateDir result is not checked.
            foreach (var targetFile in targetFiles)
            {
                // コピー元
                string fromPath = System.IO.Path.Combine(fromRootPath, targetFile);
                // コピー先
                string toPath = System.IO.Path.Combine(toRootPath, targetFile);

                // コピー先のディレクトリがないことがあるので、ディレクトリ作成
                CreateDir(System.IO.Path.GetDirectoryName(toPath));

                // ファイルコピー成功したらフックカウントアップ
                if (await CopyFile(fromPath, toPath))
                {
                    // Only successful copies advance the count, so after any failure the last
                    // event shows a count below fileMaxcount.
                    copyCount++;
                    OnCopyProgressChanged(copyCount, fileMaxcount);
                }
                else
                {
                    // A failure is recorded, but the loop goes on with the remaining files.
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// 環境フォルダのコピー
        /// </summary>
        /// <param name="fromPath">コピー元のフォルダパス</param>
        /// <param name="toPath">コピー先のフォルダパス</param>
        /// <param name="ignoreExts">除外拡張子一覧</param>
        /// <param name="ignoreRootDirs">無視ルートフォルダ</param>
        /// <param name="rootFlg">ルートフォルダかどうか</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> CopyDirectoryTaskAsync(string fromPath, string toPath, string[] ignoreExts = null, string[] ignoreRootDirs = null, bool rootFlg = false)
        {
            if (!Directory.Exists(fromPath))
            {
                return false;
            }

            // コピー先にディレクトリがなければ作成
            if (!Directory.Exists(toPath))
            {
                // A newly created destination folder also advances progress, so folders with no
                // files still move the count; a destination that already exists is not counted.
                CreateDir(toPath);

                // カレントディレクトリ直下のサブディレクトリは、ファイルがなくてもコピーする必要があるためここで進捗率加算
                copyCount++;
                OnCopyProgressChanged(copyCount, fileMaxcount);

                // コピー元フォルダの属性をコピー先にも揃える
                try
                {
                    // Copies the source folder's attributes, such as Hidden, onto the new folder.
                    // A failure is logged and copying continues.
                    System.IO.File.SetAttributes(toPath, System.IO.File.GetAttributes(fromPath));
                }
                catch (Exception e)
                {
                    Log.InstallStep($"{toPath}コピー時のファイル属性引継ぎ失敗：{e.Message}", true);
                }
            }

            // 一つでもコピーに失敗したらfalseを返す
            bool result = true;

            // 指定したディレクトリ直下のファイルのコピー
            System.Collections.Generic.IEnumerable<string> files = null;
            try
            {
                files = Directory.EnumerateFiles(fromPath);
            }
            catch (Exception e)
            {
                Log.InstallStep($"{fromPath}：ファイル一覧取得失敗（ファイルコピーのため）：{e.Message}", true);
                // When the file list cannot be read, the result becomes false, but the subfolders
                // below are still copied.
                result = false;
            }
            if (files != null)
            {
                // Only files directly in fromPath are handled here. A file is copied only when its
                // extension is not excluded and its attributes pass CopyTargetFileAttr; skipped
                // files neither advance progress nor affect the result. The destination name takes
                // everything from the last backslash, so "C:\src\a.txt" with toPath "D:\dst"
                // becomes "D:\dst\a.txt".
                foreach (string file in files)
                {
                    /* 
                    (i)
                    除外リストに該当するかどうか

                    (ii)
                    環境としてコピー対象外の属性は対象外
                    */
                    if (!CheckExts(file, ignoreExts) && CopyTargetFileAttr(file))
                    {
                        // ファイルコピー成功したらフックカウントアップ
                        if (await CopyFile(file, $@"{toPath}{file.Substring(file.LastIndexOf('\\'))}"))
                        {
                            copyCount++;
                            OnCopyProgressChanged(copyCount, fileMaxcount);
                        }
                        else
                        {
                            // One failed file makes the final result false, but the other files
                            // are still copied.
                            result = false;
                        }
                    }
                }
            }

            // 指定したディレクトリ直下のディレクトリのコピー
            string[] paths = null;
            try
            {
                paths = Directory.GetDirectories(fromPath);
            }
            catch (Exception e)
            {
                Log.InstallStep($"{fromPath}：フォルダ一覧取得失敗（フォルダコピーのため）：{e.Message}", true);
                // Unlike a failed file list, a failed folder list returns at once, so no subfolder
                // of this folder is copied.
                return false;
            }
            if (paths != null)
            {
                foreach (string path in paths)
                {
                    // ルートにあるディレクトリ構造
                    string dirName = System.IO.Path.GetFileName(path);
                    // ignoreRootDirs matches exact, case-sensitive folder names and is applied
                    // only at the top level. ignoreExts is passed through to every level.
                    if (rootFlg)
                    {
                        // ルートディレクトリにのみ適用
                        if (ignoreRootDirs != null)
                        {
                            // ルートディレクトリの特定のディレクトリを除く
                            if (Array.Exists(ignoreRootDirs, dir => { return dir == dirName; }))
                            {
                                continue;
                            }
                        }
                    }
                    string toDirPath = System.IO.Path.Combine(toPath, dirName);
                    // The &= keeps any failure deeper in the tree in the result without stopping
                    // the remaining subfolders.
                    result &= await CopyDirectoryTaskAsync(path, toDirPath, ignoreExts, ignoreRootDirs, false);
                }
            }

            return result;
        }

        /// <summary>
        /// 指定したディレクトリの生成
        /// </summary>
        /// <param name="path">作成したディレクトリのパス</param>
        /// <returns>処理結果</returns>
        public static bool CreateDir(string path)
        {
            // すでにディレクトリがあれば何もしない
            if (Directory.Exists(path))
            {
                // An existing folder returns true without calling WinCtrl.SetAccessRule, so only
                // newly created folders get that call.
                return true;
            }

            try
            {
                // CreateDirectory also creates any missing parents. For example, "D:\env\a\b" when
                // only D:\env exists creates both a and b.
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Log.InstallStep($"{path}フォルダ生成失敗：{e.Message}", true);
                return false;
            }

            // The folder exists at this point even when this call returns false, so a false result
            // does not mean the folder is missing.
            return WinCtrl.SetAccessRule(path);
        }

        /// <summary>
        /// テンポラリディレクトリの作成
        /// 
        /// このメソッドで作成したフォルダは実行する側が不要になった時点で削除を行わないといけない
        /// </summary>
        public static string CreateTempDir()
        {
            var baseDir = System.IO.Path.GetTempPath();
            // A new GUID name makes a clash with an existing folder unlikely, so the existence
            // check normally passes and the folder is created.
            var guidDirName = System.Guid.NewGuid().ToString();
            var saveDir = System.IO.Path.Combine(baseDir, guidDirName);

            // ディレクトリがない場合は新規作成
            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
                System.IO.File.SetAttributes(saveDir, System.IO.File.GetAttributes(saveDir));
            }

            return saveDir;
        }

        /// <summary>
        /// ファイルハッシュ値取得
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>ファイルハッシュ MD5 32桁の文字列、もしくはブランク</returns>
        public static async Task<string> GetFileHashTaskAsync(string filePath)
        {
            return await Task.Run(() =>
            {
                // A missing file gives an empty string, the same value as a read error, so callers
                // treat empty as "no hash".
                if (!System.IO.File.Exists(filePath))
                {
                    return string.Empty;
                }
                try
                {
                    using (var md5 = MD5.Create())
                    {
                        using (var stream = System.IO.File.OpenRead(filePath))
                        {
                            var hash = md5.ComputeHash(stream);
                            // Each of the 16 MD5 bytes becomes two lowercase hex digits, giving a
                            // 32-character string.
                            return string.Concat(hash.Select(x => string.Format("{0:x2}", x)));
                        }
                    }
                }
                catch
                {
                    // Any exception while opening or reading the file gives an empty string
                    // instead of reaching the caller.
                    return string.Empty;
                }
            });
        }

        /// <summary>
        /// マルチパートかどうかの診断、並びにマルチパートのカウントをアウトプットにする
        /// 
        /// EtagはそのままだとMD5らしくないので、別の方法でハッシュ値（文字列）を
        /// 取得する
        /// </summary>
        /// <param name="str">AWSのEtag</param>
        /// <param name="multipartSplitCount">マルチパートのカウント</param>
        /// <returns>マルチパートかどうか</returns>
        public static bool IsMultipartEtag(out int multipartSplitCount, string str)
        {
            multipartSplitCount = 0;

            // The text after the last hyphen is taken as the part count. "abc-3" sets 3 and
            // returns true. "abc" returns false with 0. "abc-x" fails TryParse, which sets 0, and
            // returns false. "abc-0" parses but returns false.
            int lastPos = str.LastIndexOf('-');
            if (lastPos < 0)
            {
                return false;
            }
            if (!Int32.TryParse(str.Substring(lastPos + 1), out multipartSplitCount))
            {
                return false;
            }

            return 0 < multipartSplitCount;
        }
        /// <summary>
        /// ファイルサイズと分割数から１分割（MB）を取得する
        /// 
        /// 分割数のみの情報からは分割サイズが一意に決まらないため、
        /// 該当する候補をすべて返却する
        /// </summary>
        /// <param name="size">ファイルサイズ ex. 入力ファイル=2MB=2*1024*1024byte</param>
        /// <param name="multipartSplitCount">分割数 ex. 2</param>
        /// <returns>分割容量（MB） ex. 1</returns>
        public static List<int> GetChunkCount(long size, int multipartSplitCount)
        {
            var ret = new List<int>();
            // Tries part sizes from 1 to 99 MiB and keeps each size whose ceiling of size /
            // partSize equals the part count. For a 2 MiB file with 2 parts, 1 MiB gives 2 and is
            // kept, while 2 MiB and larger give 1, so the result is [1].
            for (int i = 1; i < 100; i++)
            {
                int calcSize = 1024 * 1024 * i;
                long calcMultipartSplitCount = size / calcSize;
                long r = calcMultipartSplitCount * calcSize;
                // A non-zero remainder adds one more part, which makes this a ceiling division.
                // For 10 MiB + 1 byte with 2 parts, 5 MiB gives 3, 6 to 10 MiB give 2 and are
                // kept, and 11 MiB gives 1, so the result is [6,7,8,9,10].
                long answerSplit = (size - r == 0) ? calcMultipartSplitCount : calcMultipartSplitCount + 1;
                if (answerSplit == multipartSplitCount)
                {
                    ret.Add(i);
                }
            }

            // The list is empty when no size fits. For example, 5 parts for a 2 MiB file never
            // matches, because 1 MiB already gives only 2 parts.
            return ret;
        }
        /// <summary>
        /// ファイルハッシュ値が同じかどうか
        /// </summary>
        /// <param name="filePath">チェックを行うファイルパス</param>
        /// <param name="multipartSplitCount">ファイルの分割数</param>
        /// <param name="checkHash">比較先のハッシュ値</param>
        /// <returns>同じならtrue</returns>
        public static bool IsSameMultipartEtag(string filePath, int multipartSplitCount, string checkHash)
        {
            if (!System.IO.File.Exists(filePath))
            {
                // A missing file returns false before any hashing.
                return false;
            }

            // One stream is reused for every candidate; CalculateMultipartEtag rewinds it to
            // position 0 each time.
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                var counts = GetChunkCount(stream.Length, multipartSplitCount);
                for (int i = 0; i < counts.Count; i++)
                {
                    var chunk = counts[i];
                    // Each candidate part size needs a full read of the file, so several
                    // candidates mean several passes. The first size whose result matches wins.
                    var hash = CalculateMultipartEtag(stream, chunk);

                    // 大文字小文字を区別せずに比較
                    if (string.Compare(checkHash, hash, true) == 0)
                    {
                        return true;
                    }
                }
                // Also reached when GetChunkCount returned no candidates.
                return false;
            }
        }

        /// <summary>
        /// IsSameMultipartEtagの非同期呼び出し
        /// </summary>
        /// <param name="filePath">チェックを行うファイルパス</param>
        /// <param name="multipartSplitCount">ファイルの分割数</param>
        /// <param name="checkHash">比較先のハッシュ値</param>
        /// <returns>同じならtrue</returns>
        public static async Task<bool> IsSameMultipartEtagTaskAsync(string filePath, int multipartSplitCount, string checkHash)
        {
            return await Task.Run(() =>
            {
                // Runs the synchronous comparison on a thread-pool thread so the caller can await
                // it.
                return IsSameMultipartEtag(filePath, multipartSplitCount, checkHash);
            });

        }

        /// <summary>
        /// そのファイルはハッシュ値が同じかどうか
        /// 
        /// AWSのEtagなどマルチパート計算かどうかも判定する
        /// </summary>
        /// <param name="filePath">チェックを行うファイルパス</param>
        /// <param name="checkHash">比較先のハッシュ値</param>
        /// <returns>同じならtrue</returns>
        public static async Task<bool> IsSameFileHash(string filePath, string checkHash)
        {
            // マルチパートMD5ハッシュの計算を行う
            int multipartSplitCount = 0;
            // A hyphen followed by a positive integer selects the multipart route; any other
            // string is compared as a plain MD5 hex digest.
            if (IsMultipartEtag(out multipartSplitCount, checkHash))
            {
                return await IsSameMultipartEtagTaskAsync(filePath, multipartSplitCount, checkHash);
            }

            var hash = await GetFileHashTaskAsync(filePath);
            if (string.IsNullOrEmpty(hash))
            {
                // An empty hash means the file was missing or unreadable, so the result is false
                // even when checkHash is also empty.
                return false;
            }

            // 文字数が同じ規格なので、
            return string.Compare(checkHash, hash, true) == 0;
        }
        /// <summary>
        /// Streamからマルチパートハッシュを取得する
        /// 
        /// マルチパートハッシュというAWSから取得できるハッシュ値の取得が目的なので、
        /// 基本的にS3へのアップロード以外で使うことはない。
        /// </summary>
        /// <param name="stream">読み取りたいStreamオブジェクト</param>
        /// <param name="chunkCount">分割サイズ（MB）</param>
        /// <returns>マルチパートのハッシュ値</returns>
        public static string CalculateMultipartEtag(Stream stream, int chunkCount)
        {
            int multipartSplitCount = 0;

            // no なら計算できないよー
            if (chunkCount <= 0)
            {
                // A part size of zero or below gives an empty string, which never equals a
                // non-empty ETag.
                return string.Empty;
            }

            // ~~MBの単位で区切る。とりあえず、１MB単位を乗算していきその単位数で
            // 割り、chunkごとの単位にして下記のように分割したファイルサイズを
            // 用意する
            int chunkSize = 1024 * 1024 * chunkCount;

            // 分割数
            int count = (int)(stream.Length / chunkSize);

            // 余分な分のサイズ
            var rest = stream.Length - (long)chunkSize * count;
            // Rewinding lets the same stream be hashed again for each candidate size. Example: a 5
            // MiB + 10 byte file with chunkCount 2 gives chunkSize 2,097,152, count 2 and rest
            // 1,048,586, so three part digests are joined. The result is the MD5 of the joined
            // 16-byte digests in lowercase hex, followed by "-3".
            stream.Position = 0;

            // 生のバイナリ値を保存していく
            var buffList = new byte[0] as IEnumerable<byte>;

            // Md5のインスタンスを用意
            using (var md5 = MD5.Create())
            {
                // 分割数ごとにMD5を取得し、バイナリ値つなげていく
                for (int i = 0; i < count; i++)
                {
                    // Full parts are read into a new buffer of exactly chunkSize, and their
                    // 16-byte MD5 digests are appended in file order.
                    var tmp = new byte[chunkSize];

                    //ファイルの読み込みは常に分割バイナリ取得→ハッシュ取得でよい。
                    stream.Read(tmp, 0, chunkSize);
                    var hashValueBytes = md5.ComputeHash(tmp);
                    buffList = buffList.Concat(hashValueBytes);

                    ++multipartSplitCount;
                }

                // 余りがあるときは分割する必要があるので、拾う
                if (rest != 0)
                {
                    // The remainder is hashed as one extra part, so the suffix is count + 1. When
                    // the length is an exact multiple, no extra part is added: a 4 MiB file with
                    // chunkCount 2 ends in "-2".
                    var tmp = new byte[rest];
                    stream.Read(tmp, 0, (int)rest);
                    var hashValueBytes = md5.ComputeHash(tmp);
                    buffList = buffList.Concat(hashValueBytes);

                    ++multipartSplitCount;
                }

                // 連結したbyte値から改めてmd5を実施
                var retHash = string.Concat(md5.ComputeHash(buffList.ToArray()).Select(x => string.Format("{0:x2}", x)));

                // AWSのマルチパートフォーマットに変換するために
                // ハイフンつないで、分割数を繋ぐ。
                return retHash + "-" + multipartSplitCount.ToString();
            }
        }

    }
}
