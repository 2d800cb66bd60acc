// Stand-in for the Unity engine's WWW and WWWForm: an HTTP GET, or a POST of the form's fields,
// sent to this machine as the UNITY_HOSTS setting maps the URL's host.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        volatile bool done;
        string result = string.Empty;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            var uri = new Uri(url);
            var end = Hosts.Resolve(uri.Host, uri.Port);
            var local = new UriBuilder(uri) { Host = end.Address.ToString(), Port = end.Port }.Uri;
            Task.Run(async () =>
            {
                try
                {
                    if (form == null) result = await http.GetStringAsync(local);
                    else result = await (await http.PostAsync(local, new FormUrlEncodedContent(form.fields))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                }
                catch (Exception e) { result = "Failed: " + e.Message; }
                done = true;
            });
        }

        public bool isDone { get { return done; } }
        public string text { get { return done ? result : string.Empty; } }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    /// <summary>Fields sent in the body of a POST.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }
}
