using UnityEngine;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

// To save/load PlayerPrefs properly regardless the version of the game.
// Use this, to make sure that possibly changed layout of saved data will
// be loaded right.
public class SaveLoad : MonoBehaviour
{
	static string hashSource;

	/// <summary>
	/// Always writes the newest layout (version 3). Older layouts are only ever read, never
	/// written.
	/// </summary>
	public static void Save()
	{
		SaveV3();
	}

	/// <summary>
	/// Picks the loader by the stored "PrefsVersion" and returns its result. A missing or unknown
	/// version returns false without touching any stored keys.
	/// </summary>
	public static bool Load()
	{
		hashSource = "";
		string prefsVersion = PreviewLabs.PlayerPrefs.GetString("PrefsVersion", "");

		if( prefsVersion.CompareTo("1") == 0 ) {
			bool success = LoadV1();
			return success;
		}
		else if( prefsVersion.CompareTo("2") == 0 ) {
			bool success = LoadV2();
			return success;
		}
		else if( prefsVersion.CompareTo("3") == 0 ) {
			bool success = LoadV3();
			return success;
		}

		// this will not overwrite old prefs, leaves them as they are, just starts a new game
		return false;
	}

	static void SaveV3()
	{
		// The version key and the data are committed together by the single Save call below. Until
		// then nothing reaches the disk.
		PreviewLabs.PlayerPrefs.SetString("PrefsVersion", "3");
		SetPrefsV3();
		PreviewLabs.PlayerPrefs.Save();
	}

	// Sets the PlayerPrefs variables, afterwards the user should call Save() to
	// save them to a disk.
	static void SetPrefsV3()
	{
		GameManager gm = Singleton<GameManager>.Instance;

		PreviewLabs.PlayerPrefs.SetInt("AR", gm.askRating ? 1 : 0);
		PreviewLabs.PlayerPrefs.SetInt("GSC", gm.gameStartCount);
		PreviewLabs.PlayerPrefs.SetString("GV", gm.GetVersion()); // used to determine a need for migration from earlier game versions
		PreviewLabs.PlayerPrefs.SetString("PID", gm.PlayerId);
		PreviewLabs.PlayerPrefs.SetString("PNAME", gm.PlayerName);
		// PCC is deleted when there is no code, so a code from an earlier save is not loaded
		// again. The loaders treat an empty PCC as absent.
		if( gm.PlayerCountryCode != null ) {
			PreviewLabs.PlayerPrefs.SetString("PCC", gm.PlayerCountryCode);
		}
		else {
			PreviewLabs.PlayerPrefs.DeleteKey("PCC");
		}

		// allTimeBestResult
		if( PlayerControl.Calc(gm.AlltimeBestResult, gm.abrut) == gm.abrs ) {
			PreviewLabs.PlayerPrefs.SetFloat("ATBEST", gm.AlltimeBestResult);
		}
		else {
			// shouldn't be a problem - user scored anyway
		}

		// superSkillDistances
		string skillString = "";
		// save 7 last days scores, should be enough, what about time zones and stuff?
		DateTime stepper = System.DateTime.Now;
		// Only today and the six previous local dates are kept, so older entries drop out of the
		// save. Each day is also skipped if its Calc check fails.
		for( int i = 0; i < 7; i ++ )
		{
			if( gm.superSkillDistances.ContainsKey(gm.FormatAsDate(stepper)) )
			{
				string dateString = gm.FormatAsDate(stepper);

				if( PlayerControl.Calc(gm.superSkillDistances[dateString], gm.ssduts[dateString]) == gm.ssds[dateString] ) {
					if( !String.IsNullOrEmpty(skillString) ) {
						skillString += ",";
					}
					// InvariantCulture keeps '.' as the decimal mark, matching the invariant parse
					// in the loaders. A ',' decimal would clash with the entry separator.
					// FormatAsDate output must not contain ':' or ','. Example:
					// "2012-11-09:4.32242,2012-11-08:3.9".
					skillString += gm.FormatAsDate(stepper) + ":" + gm.superSkillDistances[gm.FormatAsDate(stepper)].ToString(CultureInfo.InvariantCulture);
				}
				else {
					// this shouldn't happen, user scored a great result that can't be saved
				}
			}
			stepper = stepper.AddDays(-1);
		}
		// This is an empty string when no day qualifies. The loaders skip parsing an empty ST.
		PreviewLabs.PlayerPrefs.SetString("ST", skillString);
		
		// for android force edges
		PreviewLabs.PlayerPrefs.SetFloat("TB.x", gm.throwButtonPos.x);
		PreviewLabs.PlayerPrefs.SetFloat("TB.y", gm.throwButtonPos.y);
		PreviewLabs.PlayerPrefs.SetFloat("LB.x", gm.leftStepButtonPos.x);
		PreviewLabs.PlayerPrefs.SetFloat("LB.y", gm.leftStepButtonPos.y);
		PreviewLabs.PlayerPrefs.SetFloat("RB.x", gm.rightStepButtonPos.x);
		PreviewLabs.PlayerPrefs.SetFloat("RB.y", gm.rightStepButtonPos.y);
		
		// scale
		PreviewLabs.PlayerPrefs.SetFloat("BS", gm.buttonScale);

		// store checksum
		string sha1Source = "kipsakka" + (int)gm.AlltimeBestResult + "skiils" + skillString;
		string hash = sha1(sha1Source);
		PreviewLabs.PlayerPrefs.SetString("CS", hash);
	}



	static bool LoadV1()
	{
		GameManager gm = Singleton<GameManager>.Instance;

		// A missing AR defaults to asking. Any stored value other than 1 means false.
		gm.askRating = PreviewLabs.PlayerPrefs.GetInt("AR", 1) == 1 ? true : false;
		// Every load counts as one more game start: a stored 4 becomes 5.
		gm.gameStartCount = PreviewLabs.PlayerPrefs.GetInt("GSC", 0)+1;
		gm.PlayerId = PreviewLabs.PlayerPrefs.GetString("PID", "Me");
		gm.PlayerName = PreviewLabs.PlayerPrefs.GetString("PNAME", "Me");
		// gm.SetLoadedPlayerCountryCode will be called in GameManager
		gm.AlltimeBestResult = PreviewLabs.PlayerPrefs.GetFloat("ATBEST", 0.0f);

		// Calculate alltimebest additional security values
		gm.abrut = Time.time;
		gm.abrs = PlayerControl.Calc(gm.AlltimeBestResult, gm.abrut);

		// superskill distances
		string skillString = PreviewLabs.PlayerPrefs.GetString("ST", "");
		// Layout 1 has no checksum and no PCC, so this loader always returns true.
		if( !string.IsNullOrEmpty(skillString) )
		{
			// eg. item format: 2012-11-09:4.32242
			// Format is <date>:<distance>,{repeat}

			string[] skillList = skillString.Split(new char[]{','});
			foreach( string skillItem in skillList )
			{
				string[] info = skillItem.Split(new char[]{':'});
				// A malformed entry is logged and skipped, and the remaining entries still load. A
				// date containing ':' also ends up here.
				if( info.Length != 2 ) {
					Debug.LogError("SaveLoad:LoadV1 - could not parse entry '" + skillItem + "', didn't get 2 values");
				}
				else {
					string dateString = info[0];
					string distanceString = info[1];
					float distance = 0.0f;
					if( !float.TryParse(distanceString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out distance) )
					{
						Debug.LogError("SaveLoad::LoadV1 - could not parse float from " + distanceString);
					}
					else
					{
						// If a date repeats, the last entry wins.
						gm.superSkillDistances[dateString] = distance;

						// Set up cheat protection, history recorded with 
						gm.ssduts[dateString] = Time.time;
						gm.ssds[dateString] = PlayerControl.Calc(distance, gm.ssduts[dateString]);

						// some additional checks
						if( dateString == gm.FormatAsDate(System.DateTime.Now) ) {
							gm.todaysBestResult = distance;
							gm.todayString = dateString;

							// Set up cheat protection values
							gm.tbrut = Time.time;
							gm.tbrs = PlayerControl.Calc(gm.todaysBestResult, gm.tbrut);
						}
					}
				}
			}
		}
		
		// Only TB.x is tested. The other five coordinates fall back to 0 if they are missing.
		if( PreviewLabs.PlayerPrefs.HasKey("TB.x") ) {
			gm.throwButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("TB.x", 0.0f);
			gm.throwButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("TB.y", 0.0f);
			gm.leftStepButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("LB.x", 0.0f);
			gm.leftStepButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("LB.y", 0.0f);
			gm.rightStepButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("RB.x", 0.0f);
			gm.rightStepButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("RB.y", 0.0f);
		}
		if( PreviewLabs.PlayerPrefs.HasKey("BS") ) {
			gm.buttonScale = PreviewLabs.PlayerPrefs.GetFloat("BS", 1.0f);
		}

		return true;
	}

	
	/// <summary>
	/// Same as layout 3, but it caps the best at 250 and the daily distances at 450.
	/// </summary>
	static bool LoadV2()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		
		gm.askRating = PreviewLabs.PlayerPrefs.GetInt("AR", 1) == 1 ? true : false;
		gm.gameStartCount = PreviewLabs.PlayerPrefs.GetInt("GSC", 0)+1;
		gm.PlayerId = PreviewLabs.PlayerPrefs.GetString("PID", "Me");
		gm.PlayerName = PreviewLabs.PlayerPrefs.GetString("PNAME", "Me");
		gm.AlltimeBestResult = PreviewLabs.PlayerPrefs.GetFloat("ATBEST", 0.0f);
		if( gm.AlltimeBestResult > 250 ) {
			gm.AlltimeBestResult = 0; // 10x version users can't have scores higher than 250
		}

		// Calculate alltimebest additional security values
		gm.abrut = Time.time;
		gm.abrs = PlayerControl.Calc(gm.AlltimeBestResult, gm.abrut);

		string pcc = PreviewLabs.PlayerPrefs.GetString("PCC", "");
		if( !string.IsNullOrEmpty (pcc) ) {
			gm.SetLoadedPlayerCountryCode(pcc);
		}
		else {
			// this shouldn't happen nowadays, because PCC is checked for every game start from game 
			// server even if user has scores, regardless of game status (game running or not). It really
			// is currently enough to store the country code only to players, to who has a score > 0 in server.
		}

		// superskill distances
		string skillString = PreviewLabs.PlayerPrefs.GetString("ST", "");
		if( !string.IsNullOrEmpty(skillString) )
		{
			// eg. item format: 2012-11-09:4.32242
			// Format is <date>:<distance>,{repeat}

			string[] skillList = skillString.Split(new char[]{','});
			foreach( string skillItem in skillList )
			{
				string[] info = skillItem.Split(new char[]{':'});
				if( info.Length != 2 ) {
					Debug.LogError("SaveLoad:LoadV2 - could not parse entry '" + skillItem + "', didn't get 2 values");
				}
				else {
					string dateString = info[0];
					string distanceString = info[1];
					float distance = 0.0f;
					if( !float.TryParse(distanceString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out distance) )
					{
						Debug.LogError("SaveLoad::LoadV2 - could not parse float from " + distanceString);
					}
					else
					{
						// cheatprotection
						if( distance <= 450 ) {
							gm.superSkillDistances[dateString] = distance;
						}
						else {
							// cheated score
							gm.superSkillDistances[dateString] = 0.0f;
						}

						// Set up cheat protection, history recorded with 
						gm.ssduts[dateString] = Time.time;
						// Calc uses the stored, possibly zeroed, value so that ssds matches
						// superSkillDistances.
						gm.ssds[dateString] = PlayerControl.Calc(gm.superSkillDistances[dateString], gm.ssduts[dateString]);

						// some additional checks
						if( dateString == gm.FormatAsDate(System.DateTime.Now) ) {
							// Just stored for throw script usage, cheat protection for todaybestresult
							// is done in GameManager class (static GetTodaysBestScore()).
							gm.todayString = dateString;
							gm.todaysBestResult = distance;
						
							// Set up cheat protection values
							gm.tbrut = Time.time;
							gm.tbrs = PlayerControl.Calc(gm.todaysBestResult, gm.tbrut);
							// alltimebestresult is cheat protected above
						}
					}
				}
			}
		}
		
		if( PreviewLabs.PlayerPrefs.HasKey("TB.x") ) {
			gm.throwButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("TB.x", 0.0f);
			gm.throwButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("TB.y", 0.0f);
			gm.leftStepButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("LB.x", 0.0f);
			gm.leftStepButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("LB.y", 0.0f);
			gm.rightStepButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("RB.x", 0.0f);
			gm.rightStepButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("RB.y", 0.0f);
		}
		if( PreviewLabs.PlayerPrefs.HasKey("BS") ) {
			gm.buttonScale = PreviewLabs.PlayerPrefs.GetFloat("BS", 1.0f);
		}

		// check checksum
		string sha1Source = "kipsakka" + (int)gm.AlltimeBestResult + "skiils" + skillString;
		string hash = sha1(sha1Source);
		string loadedHash = PreviewLabs.PlayerPrefs.GetString("CS");
		// A mismatch resets only the best result and the daily distances. Other loaded values,
		// ssduts, ssds and today's best stay as loaded.
		if( hash != loadedHash )
		{
			Debug.LogError("SaveLoad::LoadV2 - wrong checksum in saved game, resetting scores");
			gm.AlltimeBestResult = 0;
			gm.superSkillDistances.Clear();

			return false; // errornous code, couldn't load safely
		}
		else {
			return true; // all loaded and everything is ok
		}
	}

	/// <summary>
	/// Layout 3 applies no value caps and relies on the checksum alone.
	/// </summary>
	static bool LoadV3()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		
		gm.askRating = PreviewLabs.PlayerPrefs.GetInt("AR", 1) == 1 ? true : false;
		gm.gameStartCount = PreviewLabs.PlayerPrefs.GetInt("GSC", 0)+1;
		gm.PlayerId = PreviewLabs.PlayerPrefs.GetString("PID", "Me");
		gm.PlayerName = PreviewLabs.PlayerPrefs.GetString("PNAME", "Me");
		gm.AlltimeBestResult = PreviewLabs.PlayerPrefs.GetFloat("ATBEST", 0.0f);

		// Calculate alltimebest additional security values
		gm.abrut = Time.time;
		gm.abrs = PlayerControl.Calc(gm.AlltimeBestResult, gm.abrut);

		string pcc = PreviewLabs.PlayerPrefs.GetString("PCC", "");
		if( !string.IsNullOrEmpty (pcc) ) {
			gm.SetLoadedPlayerCountryCode(pcc);
		}
		else {
			// this shouldn't happen nowadays, because PCC is checked for every game start from game 
			// server even if user has scores, regardless of game status (game running or not). It really
			// is currently enough to store the country code only to players, to who has a score > 0 in server.
		}

		// superskill distances
		string skillString = PreviewLabs.PlayerPrefs.GetString("ST", "");
		if( !string.IsNullOrEmpty(skillString) )
		{
			// eg. item format: 2012-11-09:4.32242
			// Format is <date>:<distance>,{repeat}

			string[] skillList = skillString.Split(new char[]{','});
			foreach( string skillItem in skillList )
			{
				string[] info = skillItem.Split(new char[]{':'});
				if( info.Length != 2 ) {
					Debug.LogError("SaveLoad:LoadV3 - could not parse entry '" + skillItem + "', didn't get 2 values");
				}
				else {
					string dateString = info[0];
					string distanceString = info[1];
					float distance = 0.0f;
					if( !float.TryParse(distanceString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out distance) )
					{
						Debug.LogError("SaveLoad::LoadV3 - could not parse float from " + distanceString);
					}
					else
					{

						// Try to store them all - if this would been not ok then our checksum would not
						// have been right (otherwise app was edited by cheater). Only dates that are
						// saved can be active - all the other dates are old and not playable again.
						gm.superSkillDistances[dateString] = distance;

						// Set up cheat protection, history recorded with 
						gm.ssduts[dateString] = Time.time;
						gm.ssds[dateString] = PlayerControl.Calc(distance, gm.ssduts[dateString]);

						// some additional checks
						if( dateString == gm.FormatAsDate(System.DateTime.Now) ) {
							// Just stored for throw script usage, cheat protection for todaybestresult
							// is done in GameManager class (static GetTodaysBestScore()).
							gm.todayString = dateString;
							gm.todaysBestResult = distance;
						
							// Set up cheat protection values
							gm.tbrut = Time.time;
							gm.tbrs = PlayerControl.Calc(gm.todaysBestResult, gm.tbrut);
							// alltimebestresult is cheat protected above
						}
					}
				}
			}
		}
		
		if( PreviewLabs.PlayerPrefs.HasKey("TB.x") ) {
			gm.throwButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("TB.x", 0.0f);
			gm.throwButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("TB.y", 0.0f);
			gm.leftStepButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("LB.x", 0.0f);
			gm.leftStepButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("LB.y", 0.0f);
			gm.rightStepButtonPos.x = PreviewLabs.PlayerPrefs.GetFloat("RB.x", 0.0f);
			gm.rightStepButtonPos.y = PreviewLabs.PlayerPrefs.GetFloat("RB.y", 0.0f);
		}
		if( PreviewLabs.PlayerPrefs.HasKey("BS") ) {
			gm.buttonScale = PreviewLabs.PlayerPrefs.GetFloat("BS", 1.0f);
		}
		
		// check checksum
		string sha1Source = "kipsakka" + (int)gm.AlltimeBestResult + "skiils" + skillString;
		string hash = sha1(sha1Source);
		string loadedHash = PreviewLabs.PlayerPrefs.GetString("CS");
		if( hash != loadedHash )
		{
			Debug.LogError("SaveLoad::LoadV3 - wrong checksum in saved game, resetting scores");
			gm.AlltimeBestResult = 0;
			gm.superSkillDistances.Clear();

			return false; // errornous code, couldn't load safely
		}
		else {
			return true; // all loaded and everything is ok
		}
	}


	public static string sha1(string source)
	{
		// ASCII encoding turns any non-ASCII character into '?'. The source must match byte for
		// byte between save and load.
		ASCIIEncoding enc = new ASCIIEncoding();
		
		byte[] hashBytes;
		using( SHA1 sha1 = new SHA1CryptoServiceProvider() ) {
			hashBytes = sha1.ComputeHash( enc.GetBytes(source) );
		}
		
		StringBuilder hashStr = new StringBuilder();
		foreach (byte b in hashBytes)
		{
			// "x2" gives two lowercase hex digits per byte, so 20 bytes become 40 characters. The
			// loaders compare the hashes case-sensitively.
			hashStr.AppendFormat( "{0:x2}", b );
		}
		// hash is formed
		return hashStr.ToString();
	}

	public static bool IsSaveInProgress() {
		return PreviewLabs.PlayerPrefs.IsSaveInProgress();
	}

	public static void WaitForSaveToFinish() {
		PreviewLabs.PlayerPrefs.WaitForSaveToFinish();
	}
}
