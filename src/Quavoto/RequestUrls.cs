/*
 * Builds the web API endpoint URLs from one mutable base domain, WEB_DOMAIN, which each URL
 * property reads at call time. GetWebDomain asks the server for the current domain and stores the
 * answer both in WEB_DOMAIN and in the registry value webDomain. If the request fails, it falls
 * back to the stored value. URL properties read before that request finishes use the built-in
 * default domain.
 */
using System;

namespace Quavoto
{
    public static class RequestUrls
    {
        /// <summary>
        /// This is not const or readonly because GetWebDomain overwrites it, and every getter below
        /// picks up the new value.
        /// </summary>
        public static string WEB_DOMAIN = "https://app.tracker.example"; //dynamicDomain

        public static string API_DOMAIN_REQUEST_URL
        {
            get { return WEB_DOMAIN + "/api/get-api-domain"; }
        }

        public static string AUTH_REQUEST_URL 
        {
            get
            {
                return WEB_DOMAIN + "/api/login"; 
            }
        }

        public static string USER_INFO_REQUEST_URL
        {
            get
            {
                return WEB_DOMAIN + "/api/details"; 
            }
        }

        public static string GET_USER_DOMAIN_URL
        {
            get { return WEB_DOMAIN + "/api/get-user-domain"; }
        }

        public static string SEND_APP_VER_URL
        {
            get { return WEB_DOMAIN + "/api/update-user-app-version"; }
        }

        public static string ADD_MULTIPLE_ACTIVITIES_URL
        {
            get { return WEB_DOMAIN + "/api/add-multiple-activities"; }
        }

        public static string PASSWORD_RESET_URL
        {
            // The URL ends with email= so the caller can append the address.
            get { return WEB_DOMAIN + "/password/reset?email="; }
        }

        public static string DEFAULT_SUPPORT_URL
        {
            get { return WEB_DOMAIN + "/contact"; }
        }

        public static string LOGGED_IN_SUPPORT_URL
        {
            get { return WEB_DOMAIN + "/log-work#support"; }
        }

        // Set webDomain var and run callback
        public static void GetWebDomain(Action onComplete = null, Action onWebDomainChanged = null)
        {
            NetworkRequests.GetRequest(API_DOMAIN_REQUEST_URL, (responseString) =>
            {
                // Compares the response with the last saved domain. On first run nothing is
                // stored, so GetValue returns null and any response counts as a change.
                string apiDomain = RegistryManager.GetValue("webDomain");
                bool isDomainChanged = false;
                if (responseString != apiDomain)
                {
                    isDomainChanged = true;
                    onWebDomainChanged?.Invoke();
                }

                WEB_DOMAIN = responseString;
                RegistryManager.SetValue("webDomain", responseString);

                // onComplete runs only when the domain is unchanged. After a change, only
                // onWebDomainChanged fires, and it runs before WEB_DOMAIN and the registry are
                // updated.
                if (isDomainChanged == false)
                {
                    onComplete?.Invoke();
                }

                Debugger.Log("-- API domain -- " + WEB_DOMAIN + Environment.NewLine);
            }, () =>
            {
                // On failure, the default domain is kept unless a saved one exists, and onComplete
                // runs in either case.
                string apiDomain = RegistryManager.GetValue("webDomain");
                if (!string.IsNullOrEmpty(apiDomain))
                {
                    WEB_DOMAIN = apiDomain;
                }
                onComplete?.Invoke();
            });
        }

        public static string ReplaceUrlSubdomain(string url, string newSubdomain)
        {
            string[] urlSubdomains = WEB_DOMAIN.Split(new[] { "//" }, StringSplitOptions.None);
            var urlSubdomain = urlSubdomains[1].Split('.')[0];

            return url.Replace(urlSubdomain, newSubdomain);
        }
    }
}
