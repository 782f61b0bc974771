using System;
using System.Configuration;
using System.Net;

namespace PRIDALIN.WD
{
    /// <summary>
    /// Single sign-on: the URL set in the app's settings answers, for the Windows user, the address
    /// that signs the browser in.
    /// </summary>
    public static class SSO
    {
        public static string GetUrlToAuthenticate()
        {
            return ConfigurationManager.AppSettings["ssoUrl"];
        }

        public static string GetMagicUrl(string url)
        {
            try
            {
                using (WebClient client = new WebClient { UseDefaultCredentials = true })
                {
                    return client.DownloadString(url).Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
