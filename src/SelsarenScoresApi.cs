/*
 * Holds the scores server settings and creates request objects for it. Each factory method checks
 * the settings and arguments, logs an error and returns null on failure, and otherwise constructs
 * a request. The request's constructor builds and starts a Unity WWW POST at once. An update
 * request serializes its score entries to JSON, signs them with a SHA-1 of the app key and the
 * JSON, and posts both. Callers read the running WWW through GetWWWRequest.
 */
using UnityEngine;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

public class SelsarenScoresApi : Singleton<SelsarenScoresApi>
{
    public string appVersion;
    public string osInfo;
    public string serverEndPoint = "http://scores.example/scores.php";
    public string appKey = string.Empty;
    public string appId = string.Empty;
    public bool fetchPerformTimes = true;

    /// <summary>
    /// Start only logs missing settings and does not disable anything. The factory methods repeat
    /// the appId check but not the appKey check.
    /// </summary>
    void Start()
    {
        if (string.IsNullOrEmpty(appKey))
        {
            Debug.LogError("SelsarenScoresApi::Start - App Key not set! It is required for SHA checksum calculations. Scores API won't work.");
        }

        if (string.IsNullOrEmpty(appId))
        {
            Debug.LogError("SelsarenScoresApi::Start - App Id not set! Scores API won't work.");
        }
    }

    /// <summary>
    /// A null return means a setting or the player id was missing, so callers have to handle null.
    /// </summary>
    public SelsarenScoresUpdateRequest UpdateScore(string scoreType, string playerId, float score, string appData)
    {

        if (string.IsNullOrEmpty(appId))
        {
            Debug.LogError("SelsarenScoresApi::UpdateScore - App Id not set! Scores won't work.");
            return null;
        }

        if (string.IsNullOrEmpty(appVersion))
        {
            Debug.LogError("SelsarenScoresApi::UpdateScore - App Version not set! Scores won't work.");
            return null;
        }

        if (string.IsNullOrEmpty(playerId))
        {
            Debug.LogError("SelsarenScoresRequestApi::UpdateScore - Empty player id was supplied.");
            return null;
        }

        SelsarenScoresUpdateRequest request = new SelsarenScoresUpdateRequest(scoreType, playerId, score, appData);
        return request;
    }

	/// <summary>
	/// scoresVerifyData is optional and is posted separately; it is not covered by the checksum.
	/// </summary>
	public SelsarenScoresUpdateRequest UpdateScores(List<SelsarenScoreInfo> scores, Dictionary<string, object> scoresVerifyData = null)
	{
	
			if (string.IsNullOrEmpty( appId ) )
			{
				Debug.LogError ("SelsarenScoresApi::UpdateScores - App Id not set! Scores won't work.");
				return null;
			}
		
			if (string.IsNullOrEmpty ( appVersion ) )
			{
				Debug.LogError ("SelsarenScoresApi::UpdateScores - App Version not set! Scores won't work.");
				return null;
			}
	
			if ( scores == null
			   || scores.Count == 0)
			{
				Debug.LogError ("SelsarenScoresRequestApi::UpdateScores - Parameter scores was null or empty." );
				return null;
			}
		
			SelsarenScoresUpdateRequest request = new SelsarenScoresUpdateRequest (scores, scoresVerifyData);
			return request;
		
	}

    /// <summary>
    /// Filters are passed through unchecked; only the app settings are validated.
    /// </summary>
    public SelsarenScoresFetchRequest GetScores(List<SelsarenScoresRequestFilter> filters)
    {

        if (string.IsNullOrEmpty(appId))
        {
            Debug.LogError("SelsarenScoresApi::GetScores - App Id not set! Scores won't work.");
            return null;
        }

        if (string.IsNullOrEmpty(appVersion))
        {
            Debug.LogError("SelsarenScoresApi::GetScores - App Version not set! Scores won't work.");
            return null;
        }

        SelsarenScoresFetchRequest request = new SelsarenScoresFetchRequest(filters);
        return request;

    }


    /// <summary>
    /// Each char up to 0x7F maps to its own byte and any other char to '?', so the output length
    /// always equals the input length; "é" becomes '?'.
    /// </summary>
    public static byte[] StringToAscii(string s)
    {
        byte[] retval = new byte[s.Length];
        for (int ix = 0; ix < s.Length; ++ix)
        {
            char ch = s[ix];
            if (ch <= 0x7f) retval[ix] = (byte)ch;
            else retval[ix] = (byte)'?';
        }
        return retval;
    }

    /// <summary>
    /// ASCIIEncoding turns non-ASCII chars into '?' before hashing. BitConverter gives pairs like
    /// "AB-CD"; removing the dashes and lowercasing yields 40 hex chars.
    /// </summary>
    public static string sha1(string source)
    {

        System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();

        SHA1 cryptoTransformSHA1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();

        byte[] hash = cryptoTransformSHA1.ComputeHash(encoder.GetBytes(source));

        string hex = System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();

        return hex;
    }

 
}

public class SelsarenScoresRequest
{
    /// <summary>
    /// Set by the subclass constructor; GetWWWRequest returns it as is.
    /// </summary>
    protected WWW request;

    public WWW GetWWWRequest()
    {
        return request;
    }

}

public class SelsarenScoresUpdateRequest : SelsarenScoresRequest
{

    /// <summary>
    /// Wraps one score in a list with topScore and performedAt left at their defaults, and no
    /// verify data.
    /// </summary>
    public SelsarenScoresUpdateRequest(string scoreType, string playerId, float score, string appData)
    {
        List<SelsarenScoreInfo> scoresList = new List<SelsarenScoreInfo>();

        SelsarenScoreInfo scoreInfo = new SelsarenScoreInfo();
        scoreInfo.scoreType = scoreType;
        scoreInfo.playerId = playerId;
        scoreInfo.score = score;
        scoreInfo.appData = appData;
        scoresList.Add(scoreInfo);
        SetRequest(scoresList, null);
    }

    public SelsarenScoresUpdateRequest(List<SelsarenScoreInfo> scores, Dictionary<string,object> scoresVerifyData)
    {
        SetRequest(scores, scoresVerifyData); 
    }

    private void SetRequest(List<SelsarenScoreInfo> scores, Dictionary<string, object> scoresVerifyData)
    {

        SelsarenScoresApi api = SelsarenScoresApi.Instance;

        // appId and appVersion are appended to the query string without escaping.
        string url = api.serverEndPoint
            + "?gid=" + api.appId
            + "&ver=" + api.appVersion + "&action=update"+ "&ifv=3";

        List<object> jsonScoresList = new List<object>();

        foreach (SelsarenScoreInfo scoreInfo in scores)
        {
            Dictionary<string, string> scoreProperties = new Dictionary<string, string>();
            scoreProperties["sct"] = scoreInfo.scoreType;
            scoreProperties["pid"] = scoreInfo.playerId;

			// Entries where both values are zero are skipped with a log. If every entry is
			// skipped, an empty JSON list is still posted.
			if (scoreInfo.score == 0 && scoreInfo.topScore == 0) 
			{
				Debug.LogError("SelsarenScoresApi::SetRequest - score and topScore were both zero for SelsarenScoreInfo identified by score type: "  +scoreInfo.scoreType + " and player id " + scoreInfo.playerId + ". Skipping sending this score.");
				continue;
			}

			// A zero score or topScore is left out of the entry. The invariant culture keeps '.'
			// as the decimal separator on any locale, so 12.5f becomes "12.5".
			if ( scoreInfo.score != 0)
				scoreProperties["s"] = scoreInfo.score.ToString(CultureInfo.InvariantCulture);

			if ( scoreInfo.topScore != 0)
				scoreProperties["ts"] = scoreInfo.topScore.ToString(CultureInfo.InvariantCulture);

			if ( !string.IsNullOrEmpty(scoreInfo.appData))
				scoreProperties["d"] = scoreInfo.appData;

			// The "s" format gives a sortable local timestamp such as 2000-01-02T03:04:05, without
			// a time zone.
			scoreProperties ["pt"] = string.Format("{0:s}", scoreInfo.performedAt);

            jsonScoresList.Add(scoreProperties);

        }

        // The same JSON string is posted and hashed, so the checksum matches the posted body
        // exactly.
        string scoresJson = MiniJSON.Json.Serialize(jsonScoresList);

        string scoresVerifyJson = null;
        if (scoresVerifyData != null)
        {
            scoresVerifyJson = MiniJSON.Json.Serialize(scoresVerifyData);
        }

        WWWForm postForm = new WWWForm();
        postForm.AddField("scores", scoresJson);

        if (scoresVerifyData != null)
        {
            postForm.AddField("svd", scoresVerifyJson);
        }

        if (string.IsNullOrEmpty(api.osInfo) == false)
        {
            postForm.AddField("os", api.osInfo);
        }

        // Only appKey and the scores JSON are hashed; the key itself is not posted, and the "svd"
        // and "os" fields are not covered.
        string sha = SelsarenScoresApi.sha1(api.appKey + ":" + scoresJson);

        postForm.AddField("scs", sha);

        // Creating the WWW starts the POST at once, so the request is already in flight when the
        // constructor returns.
        request = new WWW(url, postForm);

    }

}
