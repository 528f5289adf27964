/*
 * Builds the installer's closing page: on load it sets a success or failure title, writes result
 * lines, exception text and follow-up guidance, and decides whether to offer launching an
 * installed program. The caller sets the public properties before the page loads, since
 * Page_Loaded reads them. The selected products minus the failed one form the success list, which
 * feeds the installed and unchanged name lists, the access-rule note and the choice of launch
 * target. Page_Loaded stores the launch path in StartAppPath, and the finish button reads it to
 * start that program before calling OnOk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using InsMan.Cmn;
using System.Text;
using File = System.IO.File;
using Path = System.IO.Path;

namespace InsMan.InsPage
{
	/// <summary>
	/// Finish.xaml の相互作用ロジック
	/// </summary>
	public partial class Finish : InstallPage
	{
		/// <summary>
		/// InstalledDir and the two name lists read this without a null check once the selection
		/// list is non-null.
		/// </summary>
		public List<InstallProduct> InstalledProductList { get; set; }
		/// <summary>
		/// Non means nothing failed. Any other value is the one failed product: it is dropped from
		/// the success list and switches the page to failure text.
		/// </summary>
		public ProductShape ErrorProductShape { get; set; }
		public List<string> ExceptionList { get; set; }
		public List<ProductShape> SelectInstallProductShapeList { get; set; }
		/// <summary>
		/// Set only when CheckStartUpApp succeeds. While empty, File.Exists returns false and the
		/// click handler starts nothing.
		/// </summary>
		string StartAppPath { get; set; } = string.Empty;
		public InstallMode InstallMode { get; set; }
		public string DebugMsg { get; set; } = string.Empty;
		/// <summary>
		/// Bound as the label's DataContext in the constructor, so Page_Loaded sets the title by
		/// writing its Text.
		/// </summary>
		LabelData TitleMessage { get; set; } = new LabelData();
		public string extendText { get; set; } = string.Empty;
		public Finish()
		{
			InitializeComponent();

			label.DataContext = this.TitleMessage;

			cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
		}

		/// <summary>
		/// Tries WinCtrl.CreateLowIntegrityProcess first and falls back to a shell-execute start
		/// only when that returns false. A failed fallback start is logged and OnOk still runs.
		/// </summary>
		private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
		{
			Log.InstallStep($"インストール完了画面を閉じる");

			// IsChecked is a nullable bool, so the indeterminate state counts as unchecked.
			if (checkBoxStartApp.IsChecked.HasValue && checkBoxStartApp.IsChecked.Value)
			{
				Log.InstallStep($"終了時にインストールしたアプリを起動するチェックON");

				if (File.Exists(StartAppPath))
				{
					Log.InstallStep($"{StartAppPath}の起動を開始");
					if (WinCtrl.CreateLowIntegrityProcess(StartAppPath) == false)
					{
						var info = new ProcessStartInfo
						{
							UseShellExecute = true,
							FileName = StartAppPath,
						};
						try
						{
							// This changes the installer process's own current directory, not only
							// the started program's.
							Directory.SetCurrentDirectory(Path.GetDirectoryName(StartAppPath));
							Process.Start(info);
						}
						catch (Exception x)
						{
							Log.InstallStep(StartAppPath + "起動失敗：" + x.Message, true);
						}
					}
				}
			}
			OnOk();
		}

		/// <summary>
		/// Picks by fixed priority: As, then Nenpinavi, then AsCloud, then the only element of a
		/// one-item list, otherwise Non. For example, [AsCloud, Nenpinavi] gives Nenpinavi, and an
		/// empty list gives Non.
		/// </summary>
		private static ProductShape GetStartUpProduct(List<ProductShape> installProductShapeList)
		{
			if (installProductShapeList.Exists(s => s == ProductShape.As))
			{
				return ProductShape.As;
			}
			else if (installProductShapeList.Exists(s => s == ProductShape.Nenpinavi))
			{
				return ProductShape.Nenpinavi;
			}
			else if (installProductShapeList.Exists(s => s == ProductShape.AsCloud))
			{
				return ProductShape.AsCloud;
			}
			else if (installProductShapeList.Count() == 1)
			{
				return installProductShapeList.FirstOrDefault();
			}
			else
			{
				return ProductShape.Non;
			}
		}

		/// <summary>
		/// Returns the target folder of the first entry with this shape, or an empty string when
		/// there is none.
		/// </summary>
		private string InstalledDir(ProductShape productShape)
		{
			var InstalledProduct = InstalledProductList.Find(product => product.ProductIdShape == productShape);

			if (InstalledProduct == null)
			{
				return string.Empty;
			}

			return InstalledProduct.installTargetDir;
		}

		/// <summary>
		/// Returns null when nothing was selected. Otherwise it returns a new list, so callers can
		/// RemoveAll without changing SelectInstallProductShapeList. For example, selection [As,
		/// AsCloud] with error AsCloud gives [As].
		/// </summary>
		private List<ProductShape> GetSuccessProductShapeList()
		{
			if (SelectInstallProductShapeList == null)
			{
				return null;
			}

			if (ErrorProductShape == ProductShape.Non)
			{
				//エラー無いので、選択したものを返す
				return SelectInstallProductShapeList.ToList();
			}

			//エラーの場合は、失敗したProductは返さない
			return SelectInstallProductShapeList.Where(productShape => ErrorProductShape != productShape).ToList();
		}

		/// <summary>
		/// As ranks first in GetStartUpProduct, so this is true exactly when As is among the
		/// successful products.
		/// </summary>
		private bool IsSuccessAsInstall()
		{
			var SuccessProductShapeList = GetSuccessProductShapeList();

			if (SuccessProductShapeList == null)
			{
				return false;
			}

			var StartUpProduct = GetStartUpProduct(SuccessProductShapeList);

			return StartUpProduct == ProductShape.As;
		}
		private const string ASCLOUD_USER_PAGE = "https://www.vendor.example/cad/user/";
		/// <summary>
		/// Returns false in offline mode, with no selection, or when the chosen product has no
		/// install folder. startAppShape may already hold the chosen product when false comes from
		/// the folder check or the File.Exists check.
		/// </summary>
		private bool CheckStartUpApp(out string startAppPath, out ProductShape startAppShape)
		{
			startAppPath = string.Empty;
			startAppShape = ProductShape.Non;

			if (Offline.OfflineMode)
			{
				return false;
			}

			var SuccessProductShapeList = GetSuccessProductShapeList();
			if (SuccessProductShapeList == null)
			{
				return false;
			}

			startAppShape = GetStartUpProduct(SuccessProductShapeList);

			var installedDir = InstalledDir(startAppShape);
			if (string.IsNullOrEmpty(installedDir))
			{
				return false;
			}

			startAppPath = Config.StartupAppFilePath(installedDir, startAppShape);

			return File.Exists(startAppPath);
		}

		/// <summary>
		/// Keeps the successful shapes that also appear in InstalledProductList. For example,
		/// selected [As, Nenpinavi] with only As installed gives As's name.
		/// </summary>
		private List<string> GetSuccessProductNames()
		{
			var SuccessProductShapeList = GetSuccessProductShapeList();

			if (SuccessProductShapeList == null)
			{
				return new List<string>();
			}

			SuccessProductShapeList.RemoveAll(shape => !InstalledProductList.Exists(installed => installed.ProductIdShape == shape));

			return SuccessProductShapeList.Select(shape => Config.GetProductName(shape)).ToList();
		}
		/// <summary>
		/// The complement of GetSuccessProductNames: successful shapes absent from
		/// InstalledProductList. In the same example this gives Nenpinavi, reported as unchanged.
		/// </summary>
		private List<string> GetSkipProductNames()
		{
			var SuccessProductShapeList = GetSuccessProductShapeList();

			if (SuccessProductShapeList == null)
			{
				return new List<string>();
			}

			SuccessProductShapeList.RemoveAll(shape => InstalledProductList.Exists(installed => installed.ProductIdShape == shape));

			return SuccessProductShapeList.Select(shape => Config.GetProductName(shape)).ToList();
		}
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			var errorProcess = ErrorProductShape != ProductShape.Non;
			if (errorProcess)
			{
				Log.InstallStep($"インストール失敗画面を表示");

				TitleMessage.Text = "インストールに失敗しました。";
			}
			else
			{
				Log.InstallStep($"インストール完了画面を表示");

				if (Trial.TrialMode)
				{
					Log.InstallStep($"体験版のインストール完了");
				}

				TitleMessage.Text = "インストールは完了しました。";
			}

			installedMessage.Inlines.Add(new LineBreak());

			// DebugMsg is shown only when non-empty, ahead of the per-product lines.
			if (!string.IsNullOrEmpty(DebugMsg))
			{
				installedMessage.Inlines.Add(DebugMsg);
				installedMessage.Inlines.Add(new LineBreak());
			}

			GetSuccessProductNames().ForEach(name =>
			{
				installedMessage.Inlines.Add(new Run($"{name}は正常にインストールされました。" + Environment.NewLine) { FontSize = 14 });
			});

			GetSkipProductNames().ForEach(name =>
			{
				installedMessage.Inlines.Add(new Run($"{name}は変更を行いませんでした。" + Environment.NewLine) { FontSize = 14 });
			});

			if (ExceptionList != null)
			{
				ExceptionList.ForEach(ex =>
				{
					installedMessage.Inlines.Add(new Run(ex + Environment.NewLine) { FontSize = 12, Foreground = Brushes.Red });
				});
			}

			if (errorProcess)
			{
				var productName = Config.GetProductName(this.ErrorProductShape);
				installedMessage.Inlines.Add(new Run($"{productName}は正常にインストールされませんでした。" + Environment.NewLine) { FontSize = 14, Foreground = Brushes.Red });
				Log.InstallStep($"{productName}は正常にインストールされませんでした。", true);

			}
			else if (Config.AccessRuleErrorFlg && IsSuccessAsInstall())
			{
				// Reached only with no failed product, Config.AccessRuleErrorFlg set and As among
				// the successes.
				var accessRuleNote = $"但し、他のユーザーアカウントに切り替えてA's（エース）をご利用になる{Environment.NewLine}可能性がある場合は、本プログラムを閉じてから、「各種ツール」の「その他」{Environment.NewLine}の「ﾌｧｲﾙｱｸｾｽ権限開放ﾂｰﾙ」を実行してください。{Environment.NewLine}";
				installedMessage.Inlines.Add(new Run(accessRuleNote) { FontSize = 14, Foreground = Brushes.Blue });
			}

			installedMessage.Inlines.Add(new Run($"「終了」をクリックし、インストーラーを終了します。" + Environment.NewLine) { FontSize = 14 });

			// Retry advice appears only on failure when Config.AloneInstallProduct is Non. Trial
			// installs and non-New modes get contact advice. A non-trial New install is asked to
			// turn off environment carryover and retry first.
			if (errorProcess && Config.AloneInstallProduct == ProductShape.Non)
			{
				var tryAgain = Trial.TrialMode || this.InstallMode != InstallMode.New 
					? $"何度か繰り返しても正常に終了しない場合は、セキュリティ設定などが影響している可能性があります。{Environment.NewLine}弊社担当までお問い合わせください。"
					: $"念のため環境引継ぎONの場合は、OFFにして再度インストールを実行して頂き、{Environment.NewLine}正常に終了しない場合は、弊社担当までお問い合わせください。";
				installedMessage.Inlines.Add(new Run(tryAgain) { FontSize = 14 });
			}
			// Uses the first installed product's shape, or 0 when the list is null or empty. The
			// cloud notice below appears when that first product is AsCloud and AsCloud did not
			// fail.
			var installTargetProduct = InstalledProductList == null ? 0 : InstalledProductList.Count <= 0 ? 0 : InstalledProductList?.First().ProductIdShape;
			if (installTargetProduct == ProductShape.AsCloud && this.ErrorProductShape != ProductShape.AsCloud)
			{
				var extra = new StringBuilder();
				extra.AppendLine("【注意】");
				extra.AppendLine("物件管理クラウドの初期設定方法について説明した資料を確認の上でご利用ください。");

				extendTextBlock.Text = extra.ToString();
				var run = new Run("資料は");
				extendHyperLinkText.Inlines.Add(run);

				var link = new Hyperlink(new Run("こちら"));
				link.NavigateUri = new System.Uri(ASCLOUD_USER_PAGE);
				// Without this handler the hyperlink would only ask the hosting navigator to
				// navigate. The handler passes the address to Process.Start instead.
				link.RequestNavigate += hlink_RequestNavigate;
				extendHyperLinkText.Inlines.Add(link);
			}

			string startUpAppPath;
			ProductShape startUpAppProductShape;

			// The checkbox is shown and pre-checked only when a launch target file exists.
			// Otherwise it is hidden and unchecked, so the finish button launches nothing.
			if (this.CheckStartUpApp(out startUpAppPath, out startUpAppProductShape))
			{
				StartAppPath = startUpAppPath;
				if (Trial.TrialMode)
				{
					checkBoxStartApp.Content = $"{Config.GetProductName(startUpAppProductShape)} 体験版起動";
				}
				else
				{
					checkBoxStartApp.Content = $"{Config.GetProductName(startUpAppProductShape)} 起動";
				}
				checkBoxStartApp.Visibility = Visibility.Visible;
				checkBoxStartApp.IsChecked = true;
			}
			else
			{
				checkBoxStartApp.Visibility = Visibility.Hidden;
				checkBoxStartApp.IsChecked = false;
			}
		}

		private void hlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			// Marking the event handled stops WPF from processing the navigation itself.
			e.Handled = true;
		}
	}
}
