/*
 * Calls the installer server to get a product's install tree, its PR contents and the PR update
 * configuration. Each call posts JSON built by Json to a ServerApi URL through a proxy-aware
 * client. On failure each call logs an error and returns null, an empty list or an empty string
 * respectively, instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
	/// <summary>
	/// サーバーから製品のインストール構成を取得
	/// </summary>
	public class InstallProductConfig
	{
		private static WebClientProxy MakeWebClient()
		{
			var wc = new WebClientProxy
			{
				Encoding = Encoding.UTF8
			};
			// The JSON content type is set on each new client, and every request in this class is
			// made through one of these clients.
			wc.Headers[HttpRequestHeader.ContentType] = "application/json";
			return wc;
		}

		/// <summary>
		/// 製品のインストールツリー（失敗はnull）
		/// </summary>
		public async Task<InstallProduct> DownloadInstallConfigTaskAsync(int productId)
		{
			var uri = new Uri(Config.ServerApi(WebAPI.TreeInfo));
			using (var wc = MakeWebClient())
			{
				try
				{
					// A timeout or a network or parse exception makes the method return null.
					return Json.ToInstallProduct(await NetWork.Timeout(wc.UploadStringTaskAsync(uri, "POST", Json.MakeDownloadConfigPostData(productId)), NetWork.DefaultTimeout));
				}
				catch (Exception e)
				{
					Log.InstallStep(uri + "のアクセス失敗：" + e.Message, true);
					return null;
				}
			}
		}

		/// <summary>
		/// 製品の全PRコンテンツ（失敗は空のリスト）
		/// </summary>
		public async Task<List<PRData>> GetAllPRInstallConfigTaskAsync(int productId)
		{
			var uri = new Uri(Config.ServerApi(WebAPI.PRInfo));
			using (var wc = MakeWebClient())
			{
				try
				{
					return Json.ToPRContentsDataList(await NetWork.Timeout(wc.UploadStringTaskAsync(uri, "POST", Json.MakeDownloadConfigPostData(productId)), NetWork.DefaultTimeout)) ?? new List<PRData>();
				}
				catch (Exception e)
				{
					Log.InstallStep(uri + "のアクセス失敗：" + e.Message, true);
					return new List<PRData>();
				}
			}
		}

		/// <summary>
		/// PRコンテンツのインストール構成（JSON、失敗は空文字）
		/// </summary>
		public string DonwloadPRContentsUpdateConfig(List<PRData> prList)
		{
			var uri = new Uri(Config.ServerApi(WebAPI.Update));
			using (var wc = MakeWebClient())
			{
				try
				{
					// Unlike the other requests, this one is synchronous and has no timeout
					// wrapper, so it blocks the caller until the server answers or fails.
					return wc.UploadString(uri, "POST", Json.MakeUpdateConfigPostData(prList));
				}
				catch (Exception e)
				{
					Log.InstallStep(uri + "のアクセス失敗：" + e.Message, true);
					return string.Empty;
				}
			}
		}
	}
}
