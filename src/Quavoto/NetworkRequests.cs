/*
 * Wraps HTTP GET and JSON POST calls that report their outcome through callbacks, and reduces a
 * URL to its bare host name. Both request methods are async void, so callers cannot await them and
 * get results only through the callbacks. Each call creates and disposes its own HttpClient.
 * GetUrlHost relies on CheckValidUrl for its final check.
 */
using MetroFramework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Quavoto
{
    public static class NetworkRequests
    {
        /// <summary>
        /// On a 2xx status the raw body is passed to OnRequestSuccess. On any other status, or on
        /// an exception, OnRequestFailed runs with no arguments.
        /// </summary>
        public static async void GetRequest(string requestUrl, Action<string> OnRequestSuccess, Action OnRequestFailed = null)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                // Send a GET request to the specified URL

                using HttpResponseMessage response = await httpClient.GetAsync(requestUrl);
                // Get the response content

                string content = response.Content.ReadAsStringAsync().Result;
                // Check if the request was successful (HTTP status code 200)

                if (response.IsSuccessStatusCode)
                {
                    OnRequestSuccess?.Invoke(content);
                }
                else
                {
                    OnRequestFailed?.Invoke();
                }
            }
            catch (Exception e)
            {
                // The failure callback runs before the exception message is logged.
                OnRequestFailed?.Invoke(); Debugger.Log(e.Message);
            }
        }

        /// <summary>
        /// requestData must expose url, data and token members, resolved at run time. A missing
        /// member throws inside the try block and ends in the failure path.
        /// </summary>
        public static async void PostRequest(dynamic requestData, Action<JObject> OnRequestSuccess = null, Action<JObject> OnRequestFailed = null)
        {
            try
            {
                using var httpClient = new HttpClient();

                string jsonData = JsonConvert.SerializeObject(requestData.data);

                if (requestData.token != null)
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", requestData.token);
                }
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                using var response = await httpClient.PostAsync(requestData.url, content);

                var contentString = response.Content.ReadAsStringAsync().Result;
                // A body that is not JSON makes this throw, so the catch calls OnRequestFailed
                // with null even when the status was 2xx.
                JObject contentData = JsonConvert.DeserializeObject<JObject>(contentString);

                if (response.IsSuccessStatusCode)
                {
                    OnRequestSuccess?.Invoke(contentData);
                }
                else
                {
                    OnRequestFailed?.Invoke(contentData);
                }
            }
            catch (Exception ex)
            {
                Debugger.Log(ex.Message);
                OnRequestFailed?.Invoke(null);
            }
        }

        public static string GetUrlHost(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";

            // Check valid scheme
            if (!Regex.Match(url, @"^https*://").Success)
                url = $"http://{url}";

            try
            {
                var uri = new Uri(url);
                var host = uri.Host;

                // Remove 'www'
                if (host.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                    host = host.Substring(4);

                if (CheckValidUrl(host))
                    return host;
            }
            catch (Exception)
            {
            }
            return "";
        }

        private static bool CheckValidUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // The host needs at least one dot, so "localhost" returns false while "a.b" reaches
            // the regex.
            if (url.Split(new string[] { "." }, StringSplitOptions.None).Length > 1)
            {
                // The pattern is not anchored, so it succeeds as soon as any letter, digit or
                // hyphen appears in the host.
                var re = new Regex(@"([a-zA-Z0-9\-]{1,63}\.)*[a-zA-Z0-9\-]{1,63}");
                return re.Match(url).Success;
            }
            return false;
        }
    }
}
