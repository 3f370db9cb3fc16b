// Stand-in for the Unity engine's WWW and WWWForm: posts the form for real over HTTP and waits
// for the answer, so the request is done before the coroutine that yields it resumes.
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine {
    public class WWWForm {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class WWW {
        static readonly HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
        public string text;
        public string error;
        public bool isDone = true;

        public WWW(string url, WWWForm form) {
            try {
                HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, url) {
                    Content = new FormUrlEncodedContent(form.fields)
                });
                text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            } catch (System.Exception e) {
                error = e.Message;
                text = "";
            }
        }
    }
}
