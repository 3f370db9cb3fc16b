// Stand-in for the Facebook SDK (sign-in): logs in as the profile in a JSON file that the host
// names, in the Graph API's shape ({"id", "name", "hometown": {"name"}, "location": {"name"},
// "friends": {"data": [{"id", "name", "installed": true}]}}). With no profile file, login fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Facebook {
    public enum HttpMethod { GET, POST, DELETE }
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isGameShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult {
    public string Text { get; private set; }
    public string Error { get; private set; }
    public FBResult(string text, string error = null) {
        Text = text;
        Error = error;
    }
}

public static class FB {
    public static string profilePath;
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = "";
    static int requestCount;

    internal static void ResetState() {
        profilePath = null;
        IsLoggedIn = false;
        UserId = "";
        requestCount = 0;
    }

    static Dictionary<string, object> Profile() {
        if (profilePath == null || !File.Exists(profilePath)) return null;
        return MiniJSON.Json.Deserialize(File.ReadAllText(profilePath)) as Dictionary<string, object>;
    }

    /// <summary>
    /// Calls onInitComplete at once and never calls onHideUnity, while the SDK initialises
    /// asynchronously.
    /// </summary>
    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null) {
        onInitComplete();
    }

    public static void Login(string scope, FacebookDelegate callback) {
        Dictionary<string, object> profile = Profile();
        if (profile != null && profile.ContainsKey("id")) {
            IsLoggedIn = true;
            UserId = (string)profile["id"];
            callback(new FBResult("{\"access_token\":\"stand-in\"}"));
        } else {
            callback(new FBResult("", "login failed: no profile"));
        }
    }

    public static void Logout() {
        IsLoggedIn = false;
        UserId = "";
    }

    /// <summary>
    /// Graph queries other than DELETE and /me? get an empty data list here instead of real Graph
    /// API data.
    /// </summary>
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback) {
        if (!IsLoggedIn) {
            callback(new FBResult("", "not logged in"));
        } else if (method == Facebook.HttpMethod.DELETE) {
            Console.WriteLine("FB: delete " + query);
            callback(new FBResult("true"));
        } else if (query.StartsWith("/me?")) {
            callback(new FBResult(File.ReadAllText(profilePath)));
        } else {
            callback(new FBResult("{\"data\":[]}"));
        }
    }

    /// <summary>The request dialog invites every friend of the profile who does not have the game.</summary>
    public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null) {
        Dictionary<string, object> profile = Profile();
        if (!IsLoggedIn || profile == null) {
            callback?.Invoke(new FBResult("", "not logged in"));
            return;
        }
        List<object> invited = new List<object>();
        if (profile.TryGetValue("friends", out object friends)) {
            foreach (Dictionary<string, object> friend in ((List<object>)((Dictionary<string, object>)friends)["data"]).Cast<Dictionary<string, object>>()) {
                if (!friend.ContainsKey("installed")) invited.Add(friend["id"]);
            }
        }
        requestCount++;
        Console.WriteLine("FB: app request '" + message + "' to " + string.Join(", ", invited));
        Dictionary<string, object> response = new Dictionary<string, object> {
            { "request", "request" + requestCount }, { "to", invited }
        };
        callback?.Invoke(new FBResult(MiniJSON.Json.Serialize(response)));
    }
}
