/*
 * WebClient whose requests use the Method property, HEAD by default; a null or empty Method leaves
 * the base request method unchanged.
 */
using System;
using System.Net;

namespace InsMan.Cmn
{
    public class AccessCheckClient : WebClient
    {
        public string Method { get; set; } = "HEAD";

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);

            if (!string.IsNullOrEmpty(Method))
                request.Method = Method;

            return request;
        }
    }
}
