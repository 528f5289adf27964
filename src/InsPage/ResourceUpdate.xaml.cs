/*
 * Runs an AsCloud resource update as soon as the page loads. It waits up to 30 seconds for a given
 * update process to exit, kills running processes named like the installer's program file, then
 * passes a one-item install list built from InstallTargetDir and InstallDataLsit to
 * ResourceInstallStart. Any exception is logged and leads to the error page. EnableInputCtrl
 * switches the progress ring, bar and labels, and IsInstallNow reports busy from the ring. On
 * success, SuccessEndProc awaits every OnEndInstall subscriber with the target directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using InsMan;
using InsMan.Cmn;
using InsMan.Flow;
using System.IO;
using Path = System.IO.Path;

namespace InsMan.InsPage
{
	/// <summary>
	/// ResourceUpdate.xaml の相互作用ロジック
	/// </summary>
	public partial class ResourceUpdate : InstallPage
	{
		public string InstallTargetDir { get; set; }
		public List<Data> InstallDataLsit { get; set; }
		/// <summary>
		/// Zero or a negative value skips the wait for the update process.
		/// </summary>
		public int UpdateProcessId { get; set; }
		public ResourceUpdate()
		{
			InitializeComponent();

			InitProgressBar();

			Loaded += LoadedProc;

			cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
		}

		/// <summary>
		/// Hands new LabelData objects to the ProgressText and PercentageText members and hides all
		/// progress parts until EnableInputCtrl(false).
		/// </summary>
		private void InitProgressBar()
		{
			progressInfo.DataContext = ProgressText = new LabelData();
			progressInfo.Visibility = Visibility.Hidden;

			PercentageInfo.DataContext = PercentageText = new LabelData();
			PercentageInfo.Visibility = Visibility.Hidden;

			progressBar.Visibility = Visibility.Hidden;
		}

		protected override void AddNewReleaseNoteLink(Hyperlink link)
		{
			this.releaseNoteTextBox.Inlines.Add(" ");
			releaseNoteTextBox.Inlines.Add(link);
		}
		/// <summary>
		/// Waits on a pool thread so the UI stays responsive, with a 30,000 ms timeout. A missing
		/// process throws inside GetProcessById, is caught, and ends the wait at once.
		/// </summary>
		private static async Task WaitExitCheckUpdateModule(int updateProcessId)
		{
			if (updateProcessId <= 0) return;

			await Task.Run(() =>
			{
				try
				{
					Process.GetProcessById(updateProcessId).WaitForExit(1000 * 30);
				}
				catch (Win32Exception)
				{
				}
				catch (SystemException)
				{
					// プロセスが起動していない場合などでも例外が発生する様です
				}
			});
		}
		/// <summary>
		/// Compares names case-insensitively against the program file name without its extension. A
		/// failure on one process skips only that process, and a failure to list processes is
		/// swallowed.
		/// </summary>
		private void KillAsCloudProcess()
		{
			try
			{
				var fileName = Path.GetFileNameWithoutExtension(Installer.programFileName);

				foreach (var process in Process.GetProcesses())
				{
					try
					{
						if (string.Compare(fileName, process.ProcessName, true) != 0 || process.HasExited) continue;

						process.Kill();
					}
					catch
					{
						// 終了した直後などで失敗しても残りを続ける
					}
				}
			}
			catch
			{
			}
		}
		private async void LoadedProc(object sender, RoutedEventArgs e)
		{
			image.Source = Install.GetLogoImage(ProductShape.AsCloud);

			// The kill below runs even when this wait timed out.
			await WaitExitCheckUpdateModule(this.UpdateProcessId);

			//落ちていてもAsCloudのプロセスを強制Killする。
			KillAsCloudProcess();

			var installProduct = new List<InstallProduct> {
				new InstallProduct {
					installTargetDir = InstallTargetDir,
					ProductIdShape = ProductShape.AsCloud,
					DataIdShape = DataShape.AsCloud_Program,
					dataList = InstallDataLsit,
					text = "プログラム",
				},
			};

			try
			{
				await ResourceInstallStart(ProductShape.AsCloud, installProduct);
			}
			catch (Exception x)
			{
				Log.InstallStep(x.Message, true);
				DispErrorPage(ProductShape.AsCloud, InstallMode.Non);
			}

		}
		/// <summary>
		/// enable false means busy: ring active, bar indeterminate, and progress labels and bar
		/// visible.
		/// </summary>
		public override void EnableInputCtrl(bool enable)
		{
			progRing.IsActive = !enable;
			progressBar.IsIndeterminate = !enable;

			CtrlEffect(enable);

			progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
			PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
			progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;

			base.EnableInputCtrl(enable);
		}

		public override bool IsInstallNow()
		{
			return progRing.IsActive;
		}

		public delegate Task EndInstallHandler(string installDir);
		public event EndInstallHandler OnEndInstall;

		public async override Task SuccessEndProc()
		{
			// Calls every subscriber with InstallTargetDir without awaiting each in turn. WhenAll
			// waits for all of them and rethrows any failure.
			var eventHandlerTaskList = OnEndInstall.GetInvocationList().OfType<EndInstallHandler>().Select(async x =>
			{
				await x(InstallTargetDir);
			});


			await Task.WhenAll(eventHandlerTaskList);
		}
	}
}
