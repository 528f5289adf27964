/*
 * WebClient that chooses each request's proxy from the system settings, adds credentials from
 * Proxy when it reports them valid, and applies a timeout in milliseconds.
 */
using System;
using System.Net;


namespace InsMan.Cmn{

    public class WebClientProxy : WebClient
    {
        public int Timeout { get; set; } = 100 * 1000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var proxy = WebRequest.GetSystemWebProxy().GetProxy(address);
            // GetProxy returns the address itself when no proxy applies, so a different result
            // means a proxy is used.
            if (proxy != address)
            {
                //プロキシを使用する場合
                request.Proxy = new WebProxy(proxy, false);
                if (InsMan.Cmn.Proxy.IsValid())
                    request.Proxy.Credentials = new NetworkCredential(InsMan.Cmn.Proxy.UserName, InsMan.Cmn.Proxy.Password);
            }
            else
            {
                //プロキシを使用しない場合
                request.Proxy = null;
            }

            // The default of 100000 ms is 100 seconds; zero or a negative value keeps the
            // request's own timeout.
            if (0 < Timeout)
                request.Timeout = Timeout;

            return request;
        }
    }
}
