/*
 * Checks whether a fixed check URL can be reached and reads version tags (ETag, or an md5 metadata
 * header) from HTTP responses, with a new WebClientProxy for each call. Every failure becomes
 * false or an empty string rather than an exception, so callers must treat an empty tag as
 * unknown. The async variant limits the open to DefaultTimeout through the Timeout extensions,
 * which race the task against a delay.
 */
using System;
using System.Net;
using System.Threading.Tasks;


namespace InsMan.Cmn
{
    public static class NetWork
    {
        /// <summary>
        /// オフラインインストール用のWebLiアクセスボタン用
        /// </summary>
        /// <returns></returns>
        public static bool CheckWebliServer()
        {
            // Any exception, whether from the network, TLS or an HTTP error status, is logged and
            // returned as false, so true means only that the download completed.
            using (var client = new WebClientProxy() { Encoding = System.Text.Encoding.UTF8 })
                try
                {
                    Log.InstallStep("ネット接続の確認開始");

                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.DownloadString(Proxy.NetCheckUrl);
                    return true;
                }
                catch (Exception e)
                {
                    Log.InstallStep($"ネット接続の確認失敗：{e.Message}", true);
                    return false;
                }

        }

        public static TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        public static string GetETag(string url)
        {
            using (var client = new WebClientProxy())
            {
                try
                {
                    client.OpenRead(url).Close();
                    // Quotes are stripped, so "abc" becomes abc. A missing header gives null, and
                    // calling Trim on it throws into the catch, which returns an empty string.
                    return client.ResponseHeaders["ETag"].Trim('"');
                }
                catch
                {
                    return string.Empty;
                }
            }
        }


        public static async Task<string> GetETagTaskAsync(string url)
        {
            using (var webClient = new WebClientProxy())
            {
                try
                {
                    // A TimeoutException from a slow open is caught below, like any other failure,
                    // and also returns an empty string.
                    using (var stream = await webClient.OpenReadTaskAsync(url).Timeout(DefaultTimeout))
                    {
                        var headers = webClient.ResponseHeaders;
                        // S3の場合はメタヘッダのMD5を優先する
                        string md5Value = headers["x-amz-meta-md5"];

                        // A non-empty md5 metadata header is returned as it is, without trimming
                        // quotes.
                        if(String.IsNullOrEmpty(md5Value))
                          return headers["ETag"].Trim('"');

                        return md5Value;
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        public static async Task Timeout(this Task task, TimeSpan timeout)
        {
            var delay = Task.Delay(timeout);
            // If the delay finishes first, the original task is not cancelled, and its result is
            // ignored.
            if (await Task.WhenAny(task, delay) == delay)
                throw new TimeoutException();
        }

        public static async Task<T> Timeout<T>(this Task<T> task, TimeSpan timeout)
        {
            // After the untyped wait the task has already finished, so this await returns its
            // result or rethrows its exception at once.
            await ((Task)task).Timeout(timeout);
            return await task;
        }
    }
}
