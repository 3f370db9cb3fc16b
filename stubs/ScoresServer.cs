// Stand-in for the scores web server that SelsarenScoresApi speaks to: an HttpListener on
// 127.0.0.1 for the form API. action=update keeps each player's best per score type,
// action=fetch answers the filters (scts, pids, top); a wrong checksum gets request_ignored.
// Scores are kept in a JSON file so that runs can share them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

public class ScoresServer : IDisposable {
    public class Entry {
        public string sct { get; set; }
        public string pid { get; set; }
        public float s { get; set; }
        public string d { get; set; }
        public string pt { get; set; }
    }

    public const int TopCount = 10;
    readonly string appId, appKey, storePath;
    readonly HttpListener listener = new HttpListener();
    readonly List<Entry> entries;
    public string EndPoint { get; private set; }

    public ScoresServer(string appId, string appKey, string storePath) {
        this.appId = appId;
        this.appKey = appKey;
        this.storePath = Path.GetFullPath(storePath);
        Directory.CreateDirectory(Path.GetDirectoryName(this.storePath));
        entries = File.Exists(storePath) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(storePath)) : new List<Entry>();
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        EndPoint = "http://127.0.0.1:" + port + "/scores.php";
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve() {
        while (listener.IsListening) {
            HttpListenerContext context;
            try { context = listener.GetContext(); } catch (Exception) { return; }
            string answer;
            try {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Dictionary<string, string> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split('=', 2))
                    .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
                lock (entries) answer = Handle(context.Request.QueryString, form);
            } catch (Exception e) {
                answer = "{\"error\":" + JsonSerializer.Serialize(e.Message) + "}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    string Checksum(string json) {
        return Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(appKey + ":" + json))).ToLowerInvariant();
    }

    string Handle(System.Collections.Specialized.NameValueCollection query, Dictionary<string, string> form) {
        string action = query["action"];
        if (query["gid"] != appId) return "{\"request_ignored\":\"unknown game\"}";
        if (action == "update") {
            string scores = form.GetValueOrDefault("scores", "");
            if (form.GetValueOrDefault("scs") != Checksum(scores)) return "{\"request_ignored\":\"checksum\"}";
            int updated = 0;
            foreach (JsonElement e in JsonDocument.Parse(scores).RootElement.EnumerateArray()) {
                string value = e.TryGetProperty("s", out JsonElement s) ? s.GetString() : e.GetProperty("ts").GetString();
                Entry entry = new Entry {
                    sct = e.GetProperty("sct").GetString(), pid = e.GetProperty("pid").GetString(),
                    s = float.Parse(value, CultureInfo.InvariantCulture),
                    d = e.TryGetProperty("d", out JsonElement d) ? d.GetString() : null,
                    pt = e.TryGetProperty("pt", out JsonElement pt) ? pt.GetString().Replace('T', ' ') : null
                };
                Entry old = entries.FirstOrDefault(x => x.sct == entry.sct && x.pid == entry.pid);
                if (old != null && old.s >= entry.s) continue;
                entries.Remove(old);
                entries.Add(entry);
                updated++;
            }
            File.WriteAllText(storePath, JsonSerializer.Serialize(entries));
            return "{\"updated\":" + updated + "}";
        }
        if (action == "fetch") {
            string filters = form.GetValueOrDefault("filters", "");
            if (form.GetValueOrDefault("fcs") != Checksum(filters)) return "{\"request_ignored\":\"checksum\"}";
            bool withTimes = query["fetchptimes"] == "1";
            Dictionary<string, List<Entry>> found = new Dictionary<string, List<Entry>>();
            Dictionary<string, object> topDetails = new Dictionary<string, object>();
            foreach (JsonElement f in JsonDocument.Parse(filters).RootElement.EnumerateArray()) {
                string[] types = f.TryGetProperty("scts", out JsonElement scts) ? scts.GetString().Split(',') : new string[0];
                string[] pids = f.TryGetProperty("pids", out JsonElement p) ? p.GetString().Split(',') : null;
                bool top = f.TryGetProperty("top", out JsonElement t) && t.GetString() == "true";
                foreach (string type in types) {
                    IEnumerable<Entry> matches = entries.Where(x => x.sct == type && (pids == null || pids.Contains(x.pid)))
                        .OrderByDescending(x => x.s);
                    if (top) {
                        matches = matches.Take(TopCount);
                        topDetails[type] = new Dictionary<string, object> { { "score_count", TopCount } };
                    }
                    if (!found.ContainsKey(type)) found[type] = new List<Entry>();
                    found[type].AddRange(matches.Where(m => !found[type].Contains(m)));
                }
            }
            Dictionary<string, object> scores = found.ToDictionary(k => k.Key, k => (object)k.Value.Select(e => {
                Dictionary<string, object> item = new Dictionary<string, object> {
                    { "pid", e.pid }, { "s", e.s.ToString(CultureInfo.InvariantCulture) }
                };
                if (e.d != null) item["d"] = e.d;
                if (withTimes && e.pt != null) item["pt"] = e.pt;
                return item;
            }).ToList());
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "tsc", TopCount }, { "td", topDetails }, { "scores", scores } });
        }
        return "{\"request_ignored\":\"unknown action\"}";
    }

    public void Dispose() {
        listener.Stop();
        listener.Close();
    }
}
