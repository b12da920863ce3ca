using System;
using System.Collections.Generic;
using System.Net.Http;
using Util;

namespace Vapl4b
{
    /// <summary>
    /// A GET request with query parameters. It never throws: a failed request gives null.
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// Shared by every request; gives up after a few seconds.
        /// </summary>
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        private List<string> _Parameters = new List<string>();

        public static ApiClient Factory()
        {
            return new ApiClient();
        }

        /// <summary>
        /// A Dictionary is sent as JSON text, anything else by ToString.
        /// </summary>
        public void Set(string key, object value)
        {
            string text = value is Dictionary<string, object> ? MiniJson.Serialize(value) : Convert.ToString(value);
            _Parameters.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(text ?? string.Empty));
        }

        /// <summary>
        /// The body of the answer, or null when the request fails.
        /// </summary>
        public string RequestByGet(string url)
        {
            try
            {
                string query = _Parameters.Count > 0 ? "?" + string.Join("&", _Parameters) : string.Empty;
                return Http.GetStringAsync(url + query).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                VLog.Singleton().Error = "ApiClient.RequestByGet(): " + url + ": " + e.Message;
                return null;
            }
        }
    }
}
