/*
 * Keeps proxy credentials in static properties and decides whether the fixed check URL can be
 * reached, either directly or through the system proxy. Check downloads the URL with
 * AccessCheckClient, using the proxy the system reports for that URL. On a 407 response it
 * extracts the realm from Proxy-Authenticate, shows a login window, stores the entered user name
 * and password, and retries once with them. The stored credentials stay available to IsValid and
 * prefill the window the next time it is shown.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;


namespace InsMan.Cmn
{
    /// <summary>
    /// プロキシ認証情報
    /// </summary>
    public static class Proxy
    {
        public static string UserName { get; set; } = string.Empty;
        public static string Password { get; set; } = string.Empty;
        /// <summary>
        /// NetWork.CheckWebliServer also uses this URL as its probe target.
        /// </summary>
        public static string NetCheckUrl { get; } = "https://license.vendor.example/WebLicense/WebLicense/CheckSqlServerRunning";

        public static bool IsValid()
        {
            // True when both values are non-empty; nothing is checked against a server.
            return (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password));
        }

        /// <summary>
        /// 直接アクセスできるか、プロキシを使って認証つきでアクセスができるか？
        /// </summary>
        /// <returns></returns>
        public static bool Check()
        {
            // 初回なのでネット接続をチェックする
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                //NetworkInterface.GetIsNetworkAvailable()はインターネット上のサーバーではなく、1つ以上のローカル ネットワーク インター フェイスがオンになっているかどうかを示す
                return false;
            }

            // ネットワークが認識されていても、実際はインターネットアクセスできない場合も
            // あるので、いろいろチェック
            var chUri = new Uri(NetCheckUrl);

            try
            {
                // HEADメソッドの圧縮が原因で起こる例外を回避する為にAccessCheckClientクラスを使用する
                AccessCheckClient client = new AccessCheckClient();
                // GetProxy returns the URI itself when no proxy applies, so the equality test
                // chooses between an explicit WebProxy and no proxy. A bypass flag of false sends
                // local addresses through the proxy too.
                var proxy = WebRequest.GetSystemWebProxy().GetProxy(chUri);
                if (proxy != chUri)
                {
                    //プロキシを使用する場合
                    client.Proxy = new WebProxy(proxy, false);
                }
                else
                {
                    //プロキシを使用しない場合
                    client.Proxy = null;
                }
                client.DownloadString(chUri);
            }
            catch (WebException err)
            {
                // Only HTTP status errors are examined; timeouts, DNS failures and statuses other
                // than 407 return false without a prompt.
                if (err.Status == WebExceptionStatus.ProtocolError)
                {
                    // ステータスコードの取得
                    HttpWebResponse webResponse = (HttpWebResponse)err.Response;

                    // ステータスコードが407の場合、プロキシ認証が求められている
                    if (webResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        // エラーメッセージ
                        string authMessage = AuthMessage(webResponse);

                        // A cancelled login or a failed retry falls through to return false.
                        if (AuthenticateProxy(chUri, authMessage))
                            return true;
                    }
                }

                // バージョンチェックできない場合
                return false;
            }
            catch (Exception e)
            {
                // バージョンチェックできない場合
                System.Windows.MessageBox.Show(e.Message);
                // Exceptions other than WebException also show their message in a message box
                // before returning false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// サーバからのメッセージを取得
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static string AuthMessage(HttpWebResponse response)
        {
            string authArea = response.Headers[HttpResponseHeader.ProxyAuthenticate];
            // The header is lowercased so the pattern matches any casing, which also lowercases
            // the realm shown to the user: Basic realm="Corp" shows corp. Without a realm, the
            // whole lowercased header is shown.
            authArea = authArea.ToLower();

            // 正規表現でメッセージ取得
            Match m = Regex.Match(authArea, @"basic realm=\""(?<area>.+)\""");
            if (m != null)
            {
                Group g = m.Groups["area"];
                if (g.Success)
                {
                    authArea = g.Value;

                }
            }

            string uri = response.ResponseUri.AbsoluteUri;

            return string.Format("サーバーではユーザー名とパスワードが必要です。\nサーバーからのメッセージ：{0}", authArea);
        }

        /// <summary>
        /// UserName, Paswordプロパティへの入力を促す
        /// </summary>
        /// <param name="loginFormMessage"></param>
        /// <returns></returns>
        private static bool ShowLoginWindow(string loginFormMessage)
        {
            var window = new Window.ProxyLoginWindow() { Message = loginFormMessage, UserName = UserName, UserPass = Password };
            var ret = window.ShowDialog();
            // A null or false dialog result both count as a cancel, and the stored credentials
            // keep their previous values.
            if (ret == null)
                return false;
            if (ret == false)
                return false;

            UserName = window.UserName;
            Password = window.UserPass;

            return true;
        }

        /// <summary>
        /// プロキシ認証
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="loginFormMessage"></param>
        private static bool AuthenticateProxy(Uri requestUri, string loginFormMessage)
        {
            // UserName, Paswordプロパティへの入力。入力したらtrue
            if (!ShowLoginWindow(loginFormMessage))
                return false;

            // HEADメソッドの圧縮が原因で起こる例外を回避する為にAccessCheckClientクラスを使用する
            var client = new AccessCheckClient();
            // The proxy is chosen the same way as in Check, but with the credentials attached;
            // when no proxy applies, the entered credentials go unused.
            var proxy = WebRequest.GetSystemWebProxy().GetProxy(requestUri);
            if (proxy != requestUri)
            {
                //プロキシを使用する場合
                client.Proxy =
                    new WebProxy(proxy, false)
                    {
                        Credentials = new NetworkCredential(UserName, Password)
                    };
            }
            else
            {
                //プロキシを使用しない場合
                client.Proxy = null;
            }

            try
            {
                // Any failure here ends with false and no further prompt, so each Check call
                // allows a single login attempt.
                client.DownloadString(requestUri);
                return true;
            }
            catch (Exception)
            {
                //認証情報でも接続できない
                return false;
            }
        }
    }
}
