/*
 * Builds a fetch request to the scores server from a list of filters, then reads the server's JSON
 * reply once the web request has finished. The constructor turns each filter into a small
 * dictionary, serializes the list and posts it with a signature computed by SelsarenScoresApi.sha1
 * over the app key and that JSON. The getters parse the reply lazily on first use and cache it in
 * responseObject. SelsarenScoresRequestFilter collects the constraints for one filter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

/// <summary>
/// This class represents a HTTP fetch request to the scores server API. In general, use GetScores() after
/// this request is finished (isDone) to get the scores returned from the server.
/// </summary>
public class SelsarenScoresFetchRequest : SelsarenScoresRequest
{
    /// <summary>
    /// This stays null until a getter parses a usable reply, so each getter retries ParseResponse
    /// while it is null.
    /// </summary>
    private Dictionary<string, object> responseObject;

	public SelsarenScoresFetchRequest(List<SelsarenScoresRequestFilter> fetchFilters)
	{
        SelsarenScoresApi selsarenScoresApi = Singleton<SelsarenScoresApi>.Instance;
		// The query string carries the app id, the version, the fetch action, and 1 or 0 for
		// whether perform times should be returned. The filters themselves go in the POST body.
		string url = selsarenScoresApi.serverEndPoint + 
			"?gid=" + selsarenScoresApi.appId +
			"&ver=" + selsarenScoresApi.appVersion + 
			"&action=fetch" +
			"&fetchptimes=" + (selsarenScoresApi.fetchPerformTimes ? 1 : 0) +
			"&ifv=3";

		List<object> filterList = new List<object>();
		Dictionary<string, string> filter;

		foreach( SelsarenScoresRequestFilter f in fetchFilters )
		{
			// Only non-empty constraints become keys, so a filter with nothing set serializes as
			// {} and is still added. For example, scoreTypes [a, b] with searchGlobalTopScoresOnly
			// true gives {"scts":"a,b","top":"true"}.
			filter = new Dictionary<string, string>();

			if( f.scoreTypes != null && f.scoreTypes.Count > 0 ) {
				filter["scts"] = string.Join(",", f.scoreTypes.ToArray());
			}
			if( f.playerIds != null && f.playerIds.Count > 0 ) {
				filter["pids"] = string.Join(",", f.playerIds.ToArray());
			}
			if( f.searchGlobalTopScoresOnly ) {
				filter["top"] = "true";
			}
			if( f.scoreTypesLike != null && f.scoreTypesLike.Count > 0 ) {
				filter["sct_likes"] = string.Join(",", f.scoreTypesLike.ToArray());
			}
			
			filterList.Add(filter);
		}

		string filtersJson = MiniJSON.Json.Serialize(filterList);

		WWWForm form = new WWWForm();
		form.AddField("filters", filtersJson);

		// fcs is computed over exactly the filtersJson string that is sent, so the filters must
		// not change or be serialized again after this point.
		string fcs = SelsarenScoresApi.sha1(selsarenScoresApi.appKey + ":" + filtersJson);
		form.AddField("fcs", fcs);

		request = new WWW(url, form);
	}



    /// <summary>
    /// Returns false and leaves responseObject null when there is no request, the request reports
    /// an error, the reply is empty, the server ignored the request, or the reply is not a JSON
    /// object.
    /// </summary>
    private bool ParseResponse()
    {
        if( request == null )
        {
            Debug.LogError("SelsarenScoresFetchRequest::ParseResponse - www request is null.");
            return false;
        }
        if( !string.IsNullOrEmpty(request.error) )
        {
            Debug.LogWarning("SelsarenScoresFetchRequest::ParseResponse - www request reports error '" + request.error + "'.");
            return false;
        }
        
        string json = request.text;

		if( string.IsNullOrEmpty(json) ) {
			return false;
		}

        // If the request was ignored due server settings, just return false in this function,
        // users should check if the request was ignored and if the request is usually ignored
        // when this API is used in some way (given the requests).

        if( IsRequestIgnored() ) {
            return false;
        }

        // Parse response JSON

        responseObject = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        if( responseObject == null )
        {
            Debug.LogError("SelsarenScoresFetchRequest::ParseResponse - MiniJSON could not parse dictionary from response " + json);
            return false;
        }

        return true;
    }



    public int? GetTopScoresCount()
    {
        if( responseObject == null && !ParseResponse() ) {
            return null;
        }
        
        // MiniJSON yields JSON integers as long, so the value is unboxed as long before being
        // narrowed to int.
        long numTopScores = (long)responseObject["tsc"];

        return (int)numTopScores;
    }



    /// <summary>
    /// Returns the dictionary under td[scoreType]. It returns null when the reply cannot be parsed
    /// or has no td entry for that score type.
    /// </summary>
    public Dictionary<string, object> GetTopDetails(string scoreType)
    {
        if( responseObject == null && !ParseResponse() ) {
            return null;
        }
        
        if( responseObject.ContainsKey("td") )
        {
            Dictionary<string, object> tdObject = (Dictionary<string, object>)responseObject["td"];
            if( tdObject != null && tdObject.ContainsKey(scoreType) )
            {
                Dictionary<string, object> topDetails = (Dictionary<string, object>)tdObject[scoreType];
                return topDetails;
            }
        }
        
        return null;
    }



    public List<SelsarenScoreInfo> GetScores()
    {
        if( responseObject == null && !ParseResponse() ) {
            return null;
        }
        
        string responseJson = request.text;
		Dictionary<string, object> scoresObject = (Dictionary<string, object>)responseObject["scores"];

        if( scoresObject == null ) {
            return null;
        }

		// An empty scores object yields an empty list, while a failed parse or a null scores value
		// yields null.
		List<SelsarenScoreInfo> scoreInfos = new List<SelsarenScoreInfo>();

		if( scoresObject.Count == 0 ) {
			return scoreInfos;
		}

		object playerId;
		object publicPlayerId;
		object scoreValue;
		object appData;
		object performedAtString;
		float scoreFloat;
		DateTime performedAt;


		// Each key under scores is a score type that maps to an array of entry objects. The
		// entries are flattened into one list, each tagged with its type.
		foreach( string scoreType in scoresObject.Keys )
		{
			List<object> scoreEntryList = (List<object>)scoresObject[scoreType];

			// The counter starts at -1 and is incremented first, so it equals the entry's index
			// within its score type's array even when continue skips an entry.
			int scoreCounter = -1;
			foreach( object scoreEntry in scoreEntryList )
			{
				scoreCounter++;
				Dictionary<string, object> scoreEntryObj = (Dictionary<string, object>)scoreEntry;

                playerId = null;
                publicPlayerId = null;
                scoreValue = null;
                performedAtString = null;
                appData = null;
                scoreFloat = 0.0f;

                // pid and s are required, while ppid and pt are optional. Any entry that fails a
                // check is logged with the full response and skipped.
                if( !scoreEntryObj.TryGetValue("pid", out playerId) ) {
					Debug.LogError("SelsarenScoresFetchRequest::GetScores - JSON object at index " + scoreCounter + " misses element pid (player id). JSON Response: " + responseJson);
					continue;
				}
				if( scoreEntryObj.ContainsKey("ppid") ) {
					if( !scoreEntryObj.TryGetValue("ppid", out publicPlayerId) ) {
						Debug.LogError("SelsarenScoresFetchRequest::GetScores - JSON object at index " + scoreCounter + " has invalid ppid (public player id). JSON Response: " + responseJson);
						continue;
					}
				}
				if( !scoreEntryObj.TryGetValue("s", out scoreValue) ) {
					Debug.LogError("SelsarenScoresFetchRequest::GetScores - JSON object at index " + scoreCounter + " misses element s (score). JSON Response: " + responseJson);
					continue;
				}
				if( scoreEntryObj.ContainsKey("pt") ) {
					if( !scoreEntryObj.TryGetValue("pt", out performedAtString) ) {
						Debug.LogError("SelsarenScoresFetchRequest::GetScores - JSON object at index " + scoreCounter + " misses element pt (perform time). JSON Response: " + responseJson);
						continue;
					}
				}
				// The score arrives as a string and is parsed with the invariant culture and
				// thousands separators allowed, so "1,234.5" reads as 1234.5.
				if( !float.TryParse((string)scoreValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out scoreFloat) ) {
					Debug.LogError("SelsarenScoresFetchRequest::GetScores - could not parse float score from s '" + scoreValue + "' in JSON object at index " + scoreCounter + ". JSON Response: " + responseJson);
					continue;
				}

				// A missing pt falls back to the current local time instead of rejecting the
				// entry. A pt that is present must match yyyy-MM-dd HH:mm:ss exactly, or the entry
				// is skipped.
				if( string.IsNullOrEmpty((string)performedAtString) ) {
					// Can happen if not fetching performance timestamps
					performedAt = DateTime.Now;
				}
				else {
					if( !DateTime.TryParseExact((string)performedAtString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out performedAt) ) {
						Debug.LogError("SelsarenScoresFetchRequest::GetScores - could not parse perform time from pt '" + performedAtString + "' in JSON object at index " + scoreCounter + ". JSON Response: " + responseJson);
						continue;
					}
				}

				if( scoreEntryObj.ContainsKey("d") ) {
					scoreEntryObj.TryGetValue("d", out appData);
				}

				SelsarenScoreInfo scoreInfo = new SelsarenScoreInfo();
				scoreInfo.scoreType = scoreType;
				scoreInfo.playerId = (string)playerId;
				scoreInfo.publicPlayerId = (string)publicPlayerId;
				scoreInfo.score = scoreFloat;
				scoreInfo.performedAt = performedAt;
                // appData is only set when d is present and not null. topScore is never set here
                // and keeps its default of 0.
                if( appData != null ) {
                    scoreInfo.appData = (string) appData;
                }

				scoreInfos.Add(scoreInfo);
			}
		}

		return scoreInfos;
    }


    /// <summary>
    /// Returns true only when a reply finished without error and its text contains request_ignored
    /// anywhere. A missing request, an error or null text all count as not ignored.
    /// </summary>
    public bool IsRequestIgnored()
    {
        if( request == null ) {
            return false;
        }
        if( !string.IsNullOrEmpty(request.error) ) {
            return false;
        }

        string responseText = request.text;
        if( responseText == null )
        {
            return false;
        }

        int ignoreStringIdx = responseText.IndexOf("request_ignored");

        if( ignoreStringIdx != -1 ) {
            return true;
        }
        return false;
    }



    /// <summary>
    /// The raw reply is parsed again here because ParseResponse returns false for ignored replies
    /// without caching them in responseObject.
    /// </summary>
    public string GetServerIgnoreMessage()
    {
        if( !IsRequestIgnored() )
        {
            Debug.LogWarning("SelsarenScoresFetchRequest::GetServerIgnoreMessage - request was not ignored.");
            return null;
        }

        string responseText = request.text;
        string ignoreMessage = null;
        object messageObj;

        Dictionary<string, object> responseObj = MiniJSON.Json.Deserialize(responseText) as Dictionary<string, object>;

        if( !responseObj.TryGetValue("request_ignored", out messageObj) ) {
            Debug.LogError("SelsarenScoresFetchRequest::GetServerIgnoreMessage - response misses element request_ignored. JSON Response: " + responseText);
            return null;
        }
        
        ignoreMessage = (string) messageObj;
        return ignoreMessage;
    }
}


public class SelsarenScoreInfo
{
    public string scoreType;
    public string playerId;
    public string publicPlayerId;
    public float score;
    public float topScore;
	public System.DateTime performedAt;
    public string appData;
}


/// <summary>
/// Each list stays null until it is set or first added to. The fetch request's constructor skips
/// any null or empty list.
/// </summary>
public class SelsarenScoresRequestFilter
{
	public List<string> playerIds = null;
	public List<string> scoreTypes = null;
	public List<string> scoreTypesLike = null;
	public bool searchGlobalTopScoresOnly = false;

	public SelsarenScoresRequestFilter() {}

	public void SetScoreTypes(List<string> scoreTypes)
	{
		this.scoreTypes = scoreTypes;
	}

	public void SetPlayerIds(List<string> playerIds)
	{
		this.playerIds = playerIds;
	}

	public void AddScoreTypeLikeConstraint(string likeString)
	{
		if( scoreTypesLike == null ) {
			scoreTypesLike = new List<string>();
		}
		scoreTypesLike.Add(likeString);
	}

	public void AddScoreTypeConstraint(string scoreType)
	{
		// The list is created on first use. A list passed to SetScoreTypes is stored by reference,
		// so later adds append to the caller's own list.
		if( scoreTypes == null ) {
			scoreTypes = new List<string>();
		}
		scoreTypes.Add(scoreType);
	}

	public void AddPlayerIdConstraint(string playerId)
	{
		if( playerIds == null ) {
			playerIds = new List<string>();
		}
		playerIds.Add(playerId);
	}
}
