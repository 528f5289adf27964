/*
 * Builds the list of PR contents that can still be installed for a product, and feeds the chosen
 * ones back into the install tree. GetInstallablePRContentsTaskAsync first skips option installs
 * of two shapes and all non-maintenance users, using the WebLi login data and the installed
 * license ID. It then takes the base program version from the installed products and keeps the
 * server's PR entries that are newer and not yet installed. Those entries become InstallProduct
 * items, either from a downloaded config or by walking a given download tree, and each item gets a
 * caption, target directory, product ID and license ID. PickupPRContentsList lets the user narrow
 * the list in a dialog, and UpdateTreeInfoPRInstallContents checks the matching leaves in a
 * CheckTreeView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InsMan.Ctrl;
using InsMan.InsPage;


namespace InsMan.Cmn
{
    public class PRContents
    {
        /// <summary>
        /// A failed lookup, such as missing login data or no info list, counts the same as a
        /// non-maintenance user.
        /// </summary>
        private static bool IsMaintenanceUser(ProductShape productShape, string installedDir)
        {
            // WebLi情報から保守ユーザー情報を取得
            var liLnfo = GetLisenceInfo(productShape, installedDir);
            return (liLnfo != null && liLnfo.IsMaintenanceUser);
        }

        /// <summary>
        /// Returns null if the login data, the info list or the installed license ID cannot be
        /// read. Otherwise it looks for an exact license match and, failing that, takes the first
        /// entry whose product ID equals the product's WebLi shape.
        /// </summary>
        private static LiInfo GetLisenceInfo(ProductShape productShape, string installedPath)
        {
            // WebLi情報を所得する為のIDとパスワードを取得
            // ファイルに保存されていた情報ではなく、インストーラに直接入力された情報
            if (!WebLi.LoadLoginUserInfo(out string id, out string pass, out string name))
                return null;
            var liInfoList = WebLi.GetAllInfo(id, pass);
            if (liInfoList == null)
                return null;

            // インストール済みのライセンスIDを取得
            if (!Config.LoadInstalledLicenseId(out int installedLicenseId, productShape, installedPath))
                return null;

            // ライセンスを持っているか？
            var liLnfo = liInfoList.Find((li) => { return (li.LicenseId == installedLicenseId); });
            if (liLnfo == null)
            {
                // 製品が構築によるインストールで、FULLのデータが入っているPCなのに、Bベースでインストールさせたいとき
                // ライセンスNoを持っていないけど、プロダクトIDは持っていた。Bベースを。
                liLnfo = liInfoList.Find((li) => { return (li.ProductId == Config.GetWebLiProductShape(productShape)); });
                // ここで見つからなかったら、BベースはFULL用のライセンスを検索しながア、プロダクトIDがヒットする可能性もある
            }
            // This is still null when neither search finds an entry.
            return liLnfo;
        }

        /// <summary>
        /// 各PRへの必要情報を補足する
        /// </summary>
        /// <param name="prInstallProductList"></param>
        /// <param name="installedPath"></param>
        /// <param name="shape"></param>
        private static void SetPRInstallProductAddNeedInfo(List<InstallProduct> prInstallProductList, string installedPath, ProductShape shape)
        {
            // ライセンスID補足
            var liLnfo = GetLisenceInfo(shape, installedPath);

            // すべてのPRに同じ情報を付加する
            prInstallProductList.ForEach((d) =>
            {
                d.installTargetDir = installedPath;
                d.productId = (int)shape;
                // Every item gets the same directory, product ID and license ID; the license ID
                // falls back to 0 when no license was found.
                d.licenseId = (liLnfo == null) ? 0 : liLnfo.LicenseId;
            });
        }


        /// <summary>
        /// 最新のインストール可能なPRコンテンツリストを取得
        /// </summary>
        public static async Task<List<InstallProduct>> GetInstallablePRContentsTaskAsync(ProductShape installProductShape,
            InstallProduct DownloadTreeInfo, OptionInstall optionType, string installedPath = null)
        {
            // Any exception below is logged with the error flag and turned into an empty list, so
            // callers only ever see no content, never a failure.
            try
            {
                // 顧客一般が使用する可能性のあるシェイプはオプションインストールされたものしか対象にしない
                // この製品はオプションでインストールされたものでないので、最初から処理させない
                if (installProductShape == ProductShape.MyHomePalette || installProductShape == ProductShape.Reform)
                {
                    // Only these two shapes are filtered out, and only when they were installed as
                    // an option.
                    if (optionType == OptionInstall.AsOption)
                        return new List<InstallProduct>();
                }

                // インストール先パス
                if (installedPath == null)
                    Config.ReadInstallTargetDir(out installedPath, installProductShape);

                // 保守ユーザー以外は、最新のPRコンテンツをインストールできない
                if (!IsMaintenanceUser(installProductShape, installedPath))
                    return new List<InstallProduct>();

                // インストールされている製品情報
                Config.LoadInstalledProductInfo(out var installedProductList, installedPath, installProductShape, true);

                // 基準となる本体バージョン取得
                GetCurrentBaseProgramVersion(out string currentBaseProgramVer, installedProductList, installProductShape);
                // The version is null or empty when the main program is not among the installed
                // products or has no data entries; with nothing to compare against, no PR is
                // offered.
                if (string.IsNullOrEmpty(currentBaseProgramVer))
                    return new List<InstallProduct>();

                // 現在最新のプロダクトの全PRコンテンツ情報を取得
                var installProductConfig = new InstallProductConfig();
                // The entries fetched here are filtered twice: they must be newer than the base
                // version by Config.IsNewVer, and their dataId must not already be in the
                // installed list.
                var allPRContentsList = await installProductConfig.GetAllPRInstallConfigTaskAsync((int)installProductShape);

                // 本体バージョンより新しいPRだけ
                var installablePRContentsList = allPRContentsList.Where((d) => Config.IsNewVer(d.prVer, currentBaseProgramVer)).ToList();

                // まだインストールしていないPRことだけ
                installablePRContentsList = installablePRContentsList.Where((d1) => !installedProductList.Exists((d2) => d2.dataId == d1.dataId)).ToList();

                // Without a download tree, the filtered entries are sent to
                // DonwloadPRContentsUpdateConfig and the JSON reply is converted. With a tree, the
                // leaves whose dataId is in the filtered list are collected instead. The caption
                // step then looks up each item's dataId in the filtered list, and an item without
                // a match throws, so the whole call returns an empty list.
                var installContentsList =
                    (DownloadTreeInfo == null) ?
                    Json.ToInstallProductList(installProductConfig.DonwloadPRContentsUpdateConfig(installablePRContentsList)) :
                    GetPRInstallProductList(installablePRContentsList, DownloadTreeInfo);
                // 製品名を補足
                installContentsList.ForEach((d) =>
                {
                    // インストールツリーの先頭に表示させるとっかかりになるテキストを製品名で作る
                    d.prItemText = $"{Config.GetProductName(installProductShape)} > "
                    + installablePRContentsList.Find((p) => p.dataId == d.dataId).dataText;
                }
                );

                // 各PRへの必要情報を補足する
                SetPRInstallProductAddNeedInfo(installContentsList, installedPath, installProductShape);
                
                // Each caption reads as the product name, then " > ", then the PR's dataText.
                return installContentsList;
            }

            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
            }
            return new List<InstallProduct>();
        }


        /// <summary>
        /// If addPRContentsList is empty, PickupPRContentsList yields null and AddRange throws.
        /// That exception is only logged, without the error flag, so the caller's list stays
        /// unchanged.
        /// </summary>
        public static void AddPRInstallContentsList(ref List<InstallProduct> installContentsList, List<InstallProduct> addPRContentsList, bool dialogShow = true)
        {
            try
            {
                Log.InstallStep("告知コンテンツを選択中...");
                PickupPRContentsList(out var addInstallContentsList, addPRContentsList, dialogShow);
                installContentsList.AddRange(addInstallContentsList);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message);
            }
        }

        /// <summary>
        /// 該当の製品のリストからインストール先のディレクトリを取得
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="installedContentsList"></param>
        /// <returns></returns>
        static string GetInstallTargetDir(ProductShape productId, List<InstallProduct> installedContentsList)
        {
            // Returns the directory of the first item whose productId equals the shape's integer
            // value, or an empty string if no item matches.
            foreach (var p in installedContentsList)
            {
                if ((int)productId == p.productId)
                    return p.installTargetDir;
            }
            return string.Empty;
        }

        /// <summary>
        /// インストールコンテンツリストに同じものが存在するか？
        /// </summary>
        static bool IsExistSameProduct(InstallProduct targetProduct, List<InstallProduct> productList)
        {
            foreach (var p in productList)
            {
                // Items count as the same when their dataId matches; no other field is compared.
                if (p.dataId == targetProduct.dataId)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// PRのDataIDが含まれているかチェック
        /// </summary>
        static void AddTargetDataIdInstallContents(ref List<InstallProduct> InstallProductList, InstallProduct productData, List<PRData> PRContentsList)
        {
            // A node with children adds nothing itself. Only leaves whose children is null are
            // added, and only if their dataId appears in PRContentsList, so the result follows
            // tree order. A non-null but empty children list adds nothing.
            if (productData.children != null)
            {
                // 再帰する
                foreach (var i in productData.children)
                {
                    AddTargetDataIdInstallContents(ref InstallProductList, i, PRContentsList);
                }
            }

            // 子要素が存在していない
            else if (PRContentsList.Find((d) => d.dataId == productData.dataId) != null)
                InstallProductList.Add(productData);
        }

        /// <summary>
        /// PRの一覧と、インストール先ディレクトリから、インストールツリー情報を作る。
        /// </summary>
        /// <param name="PRContentsList"></param>
        /// <param name="DownloadTreeInfo"></param>
        /// <returns></returns>
        static List<InstallProduct> GetPRInstallProductList(List<PRData> PRContentsList, InstallProduct DownloadTreeInfo)
        {
            var installProductList = new List<InstallProduct>();
            // 最新のツリー情報から対象コンテンツのみ取得
            AddTargetDataIdInstallContents(ref installProductList, DownloadTreeInfo, PRContentsList);
            return installProductList;
        }

        /// <summary>
        /// インストールされている製品から、本体(BAEあるいはSTD)のバージョンを取得
        /// </summary>
        /// <param name="currentBaseProgramVer">戻り:本体バージョン</param>
        /// <param name="installedProductList">インストールされている製品リスト</param>
        /// <param name="installProductShape">インストールしようとしている製品コード</param>
        static void GetCurrentBaseProgramVersion(out string currentBaseProgramVer, List<InstallProduct> installedProductList, ProductShape installProductShape)
        {
            // 各製品から目的のプログラムのバージョンを取得
            var targetProductMainProgram = Config.GetMainProgramDataShape(installProductShape);
            // Takes installVer from the first data entry of the first installed product whose
            // DataIdShape is the main program's shape. The result is null when no product matches
            // or its dataList is null, and First throws when dataList is empty.
            currentBaseProgramVer = installedProductList.Find((d) => d.DataIdShape == targetProductMainProgram)?.dataList?.First().installVer;
        }

        /// <summary>
        /// インストール可能なPRコンテンツの製品リストから、現在インストールを行いたい対象製品のPRリストを選出する。
        /// </summary>
        public static void PickupPRContentsList(out List<InstallProduct> addInstallContentsList, List<InstallProduct> needPRContentsList, bool dialogShow = true)
        {
            // Empty input yields null, not an empty list.
            addInstallContentsList = null;
            if (needPRContentsList.Count < 1)
                return;
            // 必要なPRコンテンツダイアログを開いて、インストールする内容で更新
            var window = new PRContentsWindow(needPRContentsList) { Owner = System.Windows.Application.Current.MainWindow };
            // The window is built in both modes but shown only here; the selection is read from
            // needInstallContentsList after the modal dialog closes.
            if (dialogShow)
            {
                window.ShowDialog();
                addInstallContentsList = window.needInstallContentsList;
            }
            else
            {
                // サイレントインストールモードなので、このまま
                addInstallContentsList = needPRContentsList;
            }
        }

        /// <summary>
        /// PRのインストールコンテンツを勝手にセットする
        /// </summary>
        static void SetPRInstallContents(CheckTreeSource itemsSource, InstallProduct data)
        {
            // The walk goes down to the leaves and checks each leaf whose InstallInfo has the same
            // DataIdShape; checks that are already set are never cleared.
            if (itemsSource.Children != null)
            {
                // TreeView内の子要素をたどって、該当のIDを勝手にチェック状態にする
                foreach (CheckTreeSource d in itemsSource.Children)
                    SetPRInstallContents(d, data);
            }
            else
            {
                if (itemsSource.InstallInfo.DataIdShape == data.DataIdShape)
                    itemsSource.IsChecked = true;
            }
        }

        /// <summary>
        /// インストール予定リストにPRコンテンツのデータを出力させる。
        /// いくつかの条件による制限
        /// </summary>
        /// <param name="treeViewInstallItem">初期化されていないツリー情報</param>
        /// <param name="addPRInstallContentsList"></param>
        public static bool UpdateTreeInfoPRInstallContents(CheckTreeView treeViewInstallItem, List<InstallProduct> addPRInstallContentsList)
        {
            try
            {
                // 更新した情報を再セット
                var itemsSource = (System.Collections.ObjectModel.ObservableCollection<CheckTreeSource>)treeViewInstallItem.ItemsSource;
                // An empty tree returns false before anything is changed.
                if (0 == itemsSource.Count)
                    return false;

                bool changeFlag = false;
                foreach (var addPRContents in addPRInstallContentsList)
                {
                    // ツリーをたどって勝手にチェックを付ける
                    SetPRInstallContents(itemsSource[0], addPRContents);
                    // The flag becomes true whenever the list has at least one item, whether or
                    // not any leaf matched.
                    changeFlag = true;
                }
                // Reassigning ItemsSource and calling UpdateParentItemStatus update the parents'
                // check states to match the leaves just checked.
                if (changeFlag)
                {
                    // サーバーサイドから返してきたコンテンツさえもPRに含まれるなら実施する
                    treeViewInstallItem.ItemsSource = itemsSource;
                    // ツリーの更新
                    treeViewInstallItem.UpdateParentItemStatus();
                }
                // Also returns true for an empty add list. It returns false only for an empty tree
                // or an exception, for example when ItemsSource is not an
                // ObservableCollection<CheckTreeSource>.
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message);
                return false;
            }
        }
    }
}
