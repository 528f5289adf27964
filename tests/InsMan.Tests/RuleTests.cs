/*
 * Checks the rules the installer jobs rely on: dotted version comparison, mapping between data,
 * product and licence kinds, S3 ETag matching for plain and multipart uploads, archive extraction
 * that keeps existing user data, cleanup after interrupted extraction, the worker thread's job
 * queue, and install path checks. Each test works in its own temporary folder under the system
 * temp path. The constructor creates that folder and Dispose deletes it. The ETag tests build
 * their expected value with a local helper that repeats S3's rule and compare it with
 * Cmn.File.IsSameFileHash. The last test writes a registry key and removes it again in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using InsMan.Cmn;
using Xunit;
using IOFile = System.IO.File;
using Path = System.IO.Path;

namespace InsMan.Tests
{
    /// <summary>
    /// ジョブが拠って立つ規則（バージョン比較、種別の対応、ハッシュ、展開、インストール先）
    /// </summary>
    public sealed class RuleTests : IDisposable
    {
        // テストごとの一時フォルダ
        private readonly string work = Path.Combine(Path.GetTempPath(), "InsManRuleTests_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh, empty folder.
        /// </summary>
        public RuleTests()
        {
            Directory.CreateDirectory(work);
        }

        /// <summary>
        /// Deletes recursively, so whatever a test leaves behind is removed with the folder.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        /// <summary>
        /// Each part is compared as a number: 10 &gt; 9, so "1.10" is newer than "1.9". Missing
        /// parts count as 0, so "1.0" equals "1", and "1.0.1" is newer than "1".
        /// </summary>
        [Theory]
        [InlineData("1.10", "1.9", true, false)]     // 数値で比べる（文字列なら逆）
        [InlineData("1.9", "1.10", false, false)]
        [InlineData("1.0", "1", false, true)]        // 無い桁は0
        [InlineData("1.0.1", "1", true, false)]
        public void Version_ComparesDottedNumbers(string a, string b, bool isNew, bool isSame)
        {
            Assert.Equal(isNew, Config.IsNewVer(a, b));
            Assert.Equal(isSame, Config.IsSameVer(a, b));
        }

        /// <summary>
        /// Products are told apart by the data kind's name prefix, as the existing notes say. Non
        /// maps to Non.
        /// </summary>
        [Theory]
        [InlineData(DataShape.AsCloud_Program, ProductShape.AsCloud)]
        [InlineData(DataShape.Nenpinavi_Trial, ProductShape.Nenpinavi)]
        [InlineData(DataShape.Rf_Tx_Lixil, ProductShape.Reform)]            // 名前の接頭辞
        [InlineData(DataShape.Mhp_Tx_Noda, ProductShape.MyHomePalette)]
        [InlineData(DataShape.As_Tx_Lixil, ProductShape.As)]                // それ以外はA's
        [InlineData(DataShape.Non, ProductShape.Non)]
        public void ProductShape_OfDataShape(DataShape data, ProductShape product)
        {
            Assert.Equal(product, Config.GetProductShape(data));
        }

        [Fact]
        public void AsCloud_MapsToLicenceProductAndMainProgram()
        {
            Assert.Equal(WebLiProductShape.物件管理クラウド, Config.GetWebLiProductShape(ProductShape.AsCloud));
            Assert.Equal(ProductShape.AsCloud, Config.GetProductShape(WebLiProductShape.物件管理クラウド));
            // Licence kind and product map both ways, and the main program of a product is its
            // program data kind.
            Assert.Equal(DataShape.AsCloud_Program, Config.GetMainProgramDataShape(ProductShape.AsCloud));

            // データIDが無ければ製品のメインプログラム
            Assert.Equal(DataShape.AsCloud_Program, Config.GetMainDataShape(new InstallProduct { ProductIdShape = ProductShape.AsCloud }));
            // When a data ID is set, it wins over the product's main program.
            Assert.Equal(DataShape.As_Tx_Lixil, Config.GetMainDataShape(new InstallProduct { ProductIdShape = ProductShape.As, DataIdShape = DataShape.As_Tx_Lixil }));
        }

        /// <summary>
        /// Trial packages count as program data. Data packages and Non do not.
        /// </summary>
        [Theory]
        [InlineData(DataShape.AsCloud_Program, true)]
        [InlineData(DataShape.As_Trial, true)]       // 体験版もプログラム
        [InlineData(DataShape.As_Tx_Lixil, false)]
        [InlineData(DataShape.Non, false)]
        public void IsProgramData(DataShape data, bool expected)
        {
            Assert.Equal(expected, Config.IsProgramData(data));
        }

        // S3のETag：plainはMD5、マルチパートは各パートのMD5を連結したもののMD5-パート数
        private static string S3Etag(byte[] bytes, int partSize)
        {
            using (var md5 = MD5.Create())
            {
                // A part size of 0 selects the plain form, which is the MD5 of the whole content
                // with no suffix.
                if (partSize == 0)
                {
                    return Hex(md5.ComputeHash(bytes));
                }
                var parts = new List<byte>();
                int n = 0;
                // Math.Min makes the last part the remainder. For 5 MiB + 1000 bytes with 5 MiB
                // parts, that gives two parts: 5242880 bytes and 1000 bytes. n ends at 2.
                for (int pos = 0; pos < bytes.Length; pos += partSize, n++)
                {
                    parts.AddRange(md5.ComputeHash(bytes, pos, Math.Min(partSize, bytes.Length - pos)));
                }
                // The raw 16-byte digests are concatenated and hashed again, and "-" plus the part
                // count is appended, for example "…-2".
                return Hex(md5.ComputeHash(parts.ToArray())) + "-" + n;
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so an MD5 gives 32 characters.
        /// </summary>
        private static string Hex(byte[] hash)
        {
            return string.Concat(hash.Select(x => x.ToString("x2")));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public async Task IsSameFileHash_PlainAndMultipartEtag(bool multipart, bool changed)
        {
            // 5MBパート（分割候補3〜5MBのうち最後で一致）で2パート
            var bytes = new byte[5 * 1024 * 1024 + 1000];
            // A fixed seed gives the same bytes on every run, so a failure can be reproduced.
            new Random(1).NextBytes(bytes);
            // The ETag is taken before the change and passed in upper case, so a match also shows
            // that letter case does not matter.
            var etag = S3Etag(bytes, multipart ? 5 * 1024 * 1024 : 0).ToUpperInvariant();
            if (changed)
            {
                // In multipart mode only the second digest changes. In plain mode the whole MD5
                // changes. Either way, the hash must no longer match.
                bytes[bytes.Length - 1] ^= 0xff;    // 最後のパートだけ変える
            }
            var path = Path.Combine(work, "data.zip");
            IOFile.WriteAllBytes(path, bytes);

            Assert.Equal(!changed, await Cmn.File.IsSameFileHash(path, etag));
        }

        [Fact]
        public async Task IsSameFileHash_MultipartEtagOfFileOver2GB()
        {
            // 2GB+1MBのゼロ（スパースファイル）を8MBパートで257分割
            const int part = 8 * 1024 * 1024;
            var path = Path.Combine(work, "large.zip");
            using (var stream = IOFile.Create(path))
            {
                // 256 × 8 MiB + 1 MiB = 2148532224 bytes, which is beyond int.MaxValue. Part
                // offsets and lengths must therefore be handled as long to reach the last part.
                // The extended length reads back as zeros.
                stream.SetLength(256L * part + 1024 * 1024);
            }
            using (var md5 = MD5.Create())
            {
                // Every full part is all zeros and has the same digest, so it is repeated 256
                // times. The 1 MiB tail adds the 257th digest.
                var parts = Enumerable.Repeat(md5.ComputeHash(new byte[part]), 256).SelectMany(h => h).Concat(md5.ComputeHash(new byte[1024 * 1024]));
                var etag = Hex(md5.ComputeHash(parts.ToArray())) + "-257";

                Assert.True(await Cmn.File.IsSameFileHash(path, etag));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Extraction_DoesNotOverwriteExistingUserData(bool userDataExists)
        {
            var installDir = Path.Combine(work, "install");
            var userData = Path.Combine(installDir, "CGBK", "DATA", "D00_BUKKEN.mdb");
            Directory.CreateDirectory(Path.GetDirectoryName(userData));
            // app.exe already exists, so it checks that ordinary files are overwritten and not
            // skipped.
            IOFile.WriteAllText(Path.Combine(installDir, "app.exe"), "old");
            if (userDataExists)
            {
                IOFile.WriteAllText(userData, "user");
            }
            var zipPath = Path.Combine(work, "data.zip");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                zip.AddEntry("app.exe", "new");
                zip.AddEntry("CGBK/DATA/D00_BUKKEN.mdb", "new");
                zip.AddEntry("help/readme.txt", "new");
                zip.Save(zipPath);
            }

            // The ignore list comes from the A's product rules for this install folder. The mdb
            // under CGBK/DATA is expected to be on it.
            var ignoreMap = Config.GetOverWriteIgnoreList(ProductShape.As, installDir);
            // The archive is encrypted with the same password used to write it, so extraction must
            // decrypt.
            Assert.True(await Zip.DecompressRootOverWriteIgnoreTaskAsync(zipPath, installDir, ignoreMap, "ZIP_PASSWORD_PLACEHOLDER"));

            // 既にあるユーザーデータだけ残り、ほかは上書き・追加
            Assert.Equal(userDataExists ? "user" : "new", IOFile.ReadAllText(userData));
            Assert.Equal("new", IOFile.ReadAllText(Path.Combine(installDir, "app.exe")));
            Assert.Equal("new", IOFile.ReadAllText(Path.Combine(installDir, "help", "readme.txt")));
        }

        [Fact]
        public async Task CleanUpTmpFile_RemovesWhatInterruptedExtractionLeft()
        {
            var sub = Path.Combine(work, "CGBK");
            Directory.CreateDirectory(sub);
            var tmp = Path.Combine(sub, "DotNetZip-abc123.tmp");
            var pending = Path.Combine(work, "app.exe.PendingOverwrite");
            var keep = Path.Combine(sub, "keep.tmp");
            foreach (var p in new[] { tmp, pending, keep })
            {
                IOFile.WriteAllText(p, "x");
            }

            // tmp sits in a subfolder, so the cleanup has to search recursively. keep.tmp
            // survives, which shows that only the DotNetZip-*.tmp and *.PendingOverwrite patterns
            // are removed.
            await Zip.CleanUpTmpFileTaskAsync(work);

            Assert.False(IOFile.Exists(tmp));
            Assert.False(IOFile.Exists(pending));
            Assert.True(IOFile.Exists(keep));
        }

        [Fact]
        public void WorkerThread_CountsTheRunningJobAndGoesOnAfterOneThrows()
        {
            using (var thread = new WorkerThread())
            using (var running = new System.Threading.ManualResetEvent(false))
            using (var release = new System.Threading.ManualResetEvent(false))
            using (var done = new System.Threading.ManualResetEvent(false))
            {
                // 実行中のジョブも送信待ち（Log.WaitPostEnd）に残っている
                thread.Add(() => { running.Set(); release.WaitOne(); });
                // The 5-second timeouts make the test fail instead of hanging if the worker never
                // runs a job.
                Assert.True(running.WaitOne(5000));
                // This is checked while the first job is blocked, so a job that is running must
                // still count as existing.
                Assert.True(thread.JobExists());
                // The first job is released here, so the jobs queued after it can run.
                release.Set();

                thread.Add(() => throw new InvalidOperationException());
                thread.Add(() => done.Set());
                // done is set only if the job after the throwing one still ran, so an exception
                // must not stop the queue.
                Assert.True(done.WaitOne(5000));
            }
        }

        [Fact]
        public void CanInstallPath_RefusesRelativeAndDriveRoot()
        {
            // A relative path is refused with this fixed message.
            Assert.False(WinCtrl.CanInstallPath(out var msg, "Example Software"));
            Assert.Equal("インストール先のパスが正しくありません。", msg);

            // This is the root of the drive holding the temp folder. A root is refused, with some
            // message.
            var root = Path.GetPathRoot(work);
            Assert.False(WinCtrl.CanInstallPath(out msg, root));
            Assert.NotEmpty(msg);

            // 固定ドライブ上の普通のフォルダ（ここではテンポラリ）
            Assert.True(WinCtrl.CanInstallPath(out msg, Path.Combine(work, "Example Software")));
            // On success the message is cleared to an empty string, not left null.
            Assert.Equal(string.Empty, msg);
        }

        [Fact]
        public void SameAD1InstallPath_IgnoresCaseAndTrailingSeparator()
        {
            const string ad1Key = @"SOFTWARE\Example Software\MADRIC AD-1";
            // Writing under HKLM needs administrator rights, so this test only passes when run
            // elevated.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ad1Key))
            {
                key.SetValue("InstallPath", Path.Combine(work, "AD-1") + Path.DirectorySeparatorChar);
            }
            try
            {
                // The stored value has a trailing separator and different letter case. It still
                // matches, which shows both are ignored in the comparison.
                Assert.True(Install.IsSameAD1InstallPath(Path.Combine(work, "ad-1")));
                Assert.False(Install.IsSameAD1InstallPath(Path.Combine(work, "AD-2")));
            }
            finally
            {
                // Runs even if an assertion fails, so the key is not left behind.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(ad1Key);
            }
        }
    }
}
