// Stand-in for the Unity engine's WWW: an HTTP GET, sent to this machine as the UNITY_HOSTS setting
// maps the URL's host.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        volatile bool done;
        string result = string.Empty;

        public WWW(string url)
        {
            var uri = new Uri(url);
            var end = Hosts.Resolve(uri.Host, uri.Port);
            var local = new UriBuilder(uri) { Host = end.Address.ToString(), Port = end.Port }.Uri;
            Task.Run(async () =>
            {
                try { result = await http.GetStringAsync(local); }
                catch (Exception e) { result = "Failed: " + e.Message; }
                done = true;
            });
        }

        public bool isDone { get { return done; } }
        public string text { get { return done ? result : string.Empty; } }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }
}
