/*
 * Gets the text of a daily level into the game state and starts play. A menu button calls one of
 * the PlayDaily wrappers. Insane premium play needs a purchase or the free flag; after that,
 * stored data is activated at once, or the premium buttons are disabled and the DownloadLevel
 * coroutine runs. The coroutine requests a base64 level from the source server, decodes it to
 * UTF-8 text, hands it to GameState and loads the GameWorld scene. When offline it falls back to
 * bundled caches of base64 levels, loaded once per difficulty into static fields. SendStats is a
 * static coroutine that submits stats and passes the reply back to GameState, with a static flag
 * so only one submission runs at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Text;
using System;
using System.Security.Cryptography;
using UnityEngine.UI;

public class LevelDownloader : MonoBehaviour {

	// The LEVEL_SERVER setting points the game at another server, such as a local stand-in.
	public static readonly string server = Environment.GetEnvironmentVariable("LEVEL_SERVER") ?? "https://cdn.levels.example";
	/// <summary>
	/// Base for level requests; DownloadLevel appends the level type path, the level name and the
	/// stats string as the query.
	/// </summary>
	public static readonly string sourceServer = server + "/cbscp0x";
	/// <summary>
	/// Stats submissions go to this endpoint with the stats string as the whole query.
	/// </summary>
	public static readonly string statsServer = server + "/home2";

	/// <summary>
	/// Exclusive upper bounds for the random premium level numbers; the int Random.Range never
	/// returns its maximum, so normal picks 0 to 49999.
	/// </summary>
	public static int premiumNormalPoolSize = 50000;
	public static int premiumHardPoolSize = 100000;
	public static int premiumInsanePoolSize = 1100;

	public Text premiumNormalValue;
	public Text premiumHardValue;
	public Text premiumInsaneValue;

	public GameObject messagePanel;
	public Text messagePanelText;
	public Text progressText;
	public Button[] premiumButtons;

	/// <summary>
	/// Shape of the bundled cache JSON; JsonUtility needs the Serializable mark and a public field
	/// named levels holding base64 level strings.
	/// </summary>
	[Serializable]
	private class LevelCache {
		public string[] levels;
	}

	/// <summary>
	/// Each cache is loaded on the first offline request for its difficulty and then kept for the
	/// rest of the process; a failed load leaves it null, so the next call tries again.
	/// </summary>
	private static LevelCache normalCache = null;
	private static LevelCache hardCache = null;
	private static LevelCache insaneCache = null;
	
	/// <summary>
	/// Shared by every SendStats run; set before the request and cleared when the request can't be
	/// created or after the reply is handled.
	/// </summary>
	private static bool statsSenderRunning = false;

	/// <summary>
	/// Locks the premium buttons while a download runs, so no second download starts from them; a
	/// null array is allowed.
	/// </summary>
	private void DisableButtons() {
		if (premiumButtons != null) {
			foreach(Button b in premiumButtons) {
				b.interactable = false;
			}
		}
	}

	private void EnableButtons() {
		if (premiumButtons != null) {
			foreach(Button b in premiumButtons) {
				b.interactable = true;
			}
		}
	}

	// True if daily premium level was correctly initalized from cache, false otherwise
	public static bool GetDailyLevelFromCache(DailyLevelType type) {

		// Each premium difficulty takes the same steps: load the resource once, pick a random
		// entry, base64-decode it to UTF-8 text and store it in GameState. Any failure is logged
		// and returns false, and free types have no cache, so they always get false.
		if (type == DailyLevelType.DAILY_PREMIUM_NORMAL) {
			if (normalCache == null) {
				try {
					// Load the cache file
					TextAsset cacheFile = Resources.Load<TextAsset>("Levels/normalcache");
					if (cacheFile == null) {
						Debug.Log("Premium Normal Cache file not found");
						return false;
					}
					// Deserialize from string
					normalCache = JsonUtility.FromJson<LevelCache>(cacheFile.text);
					if (normalCache == null) {
						Debug.Log("Premium Normal Cache file failed to deserialize");
						return false;
					}
				} catch (Exception e) {
					Debug.Log(string.Format("Premium Normal Cache error: {0}", e.Message));
					return false;
				}
			}

			try {
				// Pick random level and decode it form string
				string base64_data = normalCache.levels[UnityEngine.Random.Range(0, normalCache.levels.Length)];
				string download_data = Encoding.UTF8.GetString(Convert.FromBase64String(base64_data));
				// Write down the download to the game state
				GameState.gstate.SetDailyLevelData(type, download_data);
			} catch (Exception e) {
				Debug.Log(string.Format("Premium Normal Cache error: {0}", e.Message));
				return false;
			}

			return true;

		} else if (type == DailyLevelType.DAILY_PREMIUM_HARD) {
			if (hardCache == null) {
				try {
					// Load the cache file
					TextAsset cacheFile = Resources.Load<TextAsset>("Levels/hardcache");
					if (cacheFile == null) {
						Debug.Log("Premium Hard Cache file not found");
						return false;
					}
					// Deserialize from string
					hardCache = JsonUtility.FromJson<LevelCache>(cacheFile.text);
					if (hardCache == null) {
						Debug.Log("Premium Hard Cache file failed to deserialize");
						return false;
					}

				} catch (Exception e) {
					Debug.Log(string.Format("Premium Hard Cache error: {0}", e.Message));
					return false;
				}
			}

			try {
				// Pick random level and decode it form string
				string base64_data = hardCache.levels[UnityEngine.Random.Range(0, hardCache.levels.Length)];
				string download_data = Encoding.UTF8.GetString(Convert.FromBase64String(base64_data));
				// Write down the download to the game state
				GameState.gstate.SetDailyLevelData(type, download_data);
			} catch (Exception e) {
				Debug.Log(string.Format("Premium Hard Cache error: {0}", e.Message));
				return false;
			}

			return true;
			
		} else if (type == DailyLevelType.DAILY_PREMIUM_INSANE) {
			if (insaneCache == null) {
				try {
					// Load the cache file
					TextAsset cacheFile = Resources.Load<TextAsset>("Levels/insanecache");
					if (cacheFile == null) {
						Debug.Log("Premium Insane Cache file not found");
						return false;
					}
					// Deserialize from string
					insaneCache = JsonUtility.FromJson<LevelCache>(cacheFile.text);
					if (insaneCache == null) {
						Debug.Log("Premium Insane Cache file failed to deserialize");
						return false;
					}
				
				} catch (Exception e) {
					Debug.Log(string.Format("Premium Insane Cache error: {0}", e.Message));
					return false;
				}
			}

			try {
				// Pick random level and decode it form string
				string base64_data = insaneCache.levels[UnityEngine.Random.Range(0, insaneCache.levels.Length)];
				string download_data = Encoding.UTF8.GetString(Convert.FromBase64String(base64_data));
				// Write down the download to the game state
				GameState.gstate.SetDailyLevelData(type, download_data);
			} catch (Exception e) {
				Debug.Log(string.Format("Premium Insane Cache error: {0}", e.Message));
				return false;
			}

			return true;
		}

		// unknown type, return
		return false;
	}

	/// <summary>
	/// Started by PlayDaily with the buttons already disabled; each exit re-enables them except the
	/// offline cache path, which loads the GameWorld scene directly.
	/// </summary>
	private IEnumerator DownloadLevel(DailyLevelType type) {

		// check if we can connect to the internet
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			// attempt to get level from cache
			if (GetDailyLevelFromCache(type)) {
				// activate level in the game state machine...
				GameState.gstate.ActivateDailyLevel(type); 
				// Load game world
				SceneManager.LoadScene("GameWorld");
				yield break;
			}

			// failed to read it from the cache...
			
			progressText.text = "Error: no internet connection";
			// Reached only when offline and the cache gave no level, which is always the case for
			// free types.
			EnableButtons();
			yield break;
		}

		// Set on any failure, so the final step chooses between activating the level and showing
		// the error.
		bool download_failure = false;
		string download_data = String.Empty;

		// lets download..
		progressText.text = "Downloading...";
		
		// Resolve paths according to the type
		string level_type = GameState.gstate.GetDailyLevelPath(type);
		Debug.Log("Daily level type: " + level_type);
		// Default name, overwritten by every branch of the switch below.
		string level_name = "00000001";
		
		switch(type) {
		case DailyLevelType.DAILY_PREMIUM_NORMAL : {
			// D8 zero-pads the random number to eight digits, e.g. 4217 becomes 00004217.
			level_name = string.Format("{0:D8}", UnityEngine.Random.Range(0, premiumNormalPoolSize));
			break;
		}
		case DailyLevelType.DAILY_PREMIUM_HARD : {
			level_name = string.Format("{0:D8}", UnityEngine.Random.Range(0, premiumHardPoolSize));
			break;
		}
		case DailyLevelType.DAILY_PREMIUM_INSANE : {
			level_name = string.Format("{0:D8}", UnityEngine.Random.Range(0, premiumInsanePoolSize));
			break;
		}
		case DailyLevelType.DAILY_FREE_NORMAL : 
		case DailyLevelType.DAILY_FREE_HARD : 
		case DailyLevelType.DAILY_FREE_INSANE : 
		default : {
			// Free levels are named by the local day of the year, e.g. 1 February gives 32 and the
			// name 00000032, so the name changes once per day.
			level_name = string.Format("{0:D8}", DateTime.Now.DayOfYear);
			break;
		}
		}
		Debug.Log("Daily level name: " + level_name);
		
		// Request the daily level
		WWW level_download = null;

		// The stats are carried as the query string of the level request.
		string stats_string = GameState.gstate.GetStatsString(StatsReason.DAILY_PROGRESS);
		try {
			// WWW starts the request when it is constructed; the catch covers a constructor
			// failure.
			level_download = new WWW(sourceServer + "/" + level_type + "/" + level_name + "?" + stats_string);
		} catch (Exception) {
			progressText.text = "Error: level download failed, try again later"; 
			download_failure = true; 
			// Enable back buttons
			EnableButtons();
			yield break;
		}
		
		if (level_download == null) {
			progressText.text = "Error: level download failed, try again later"; 
			download_failure = true; 
			// Enable back buttons
			EnableButtons();
			yield break;
		}
		
		// Polls every quarter second; progress runs from 0 to 1, so 0.5 is shown as 50% done.
		while(!level_download.isDone) {
			progressText.text = "Downloading... " + (level_download.progress * 100).ToString() + "% done";
			yield return new WaitForSeconds(0.25f);
		}
		
		// An empty body or any error text counts as a failure; a good body is expected to be
		// base64.
		if (string.IsNullOrEmpty(level_download.text) || !string.IsNullOrEmpty(level_download.error)) {
			progressText.text = "Error: level download failed, try again later"; 
			download_failure = true; 
			// Enable back buttons
			EnableButtons();
			yield break;
		}
		
		// A body that isn't valid base64 throws a FormatException and is handled like a failed
		// download.
		try {
			// Decode from base64 string
			download_data = Encoding.UTF8.GetString(Convert.FromBase64String(level_download.text));
			// Write down the download to the game state
			GameState.gstate.SetDailyLevelData(type, download_data);
		} catch (Exception) {
			progressText.text = "Error: level download failed, try again later";
			download_failure = true;
		}
		
		// The buttons come back on both outcomes; on success the scene change follows at once.
		EnableButtons();
		
		if (!download_failure) {
			// Activate daily level...
			GameState.gstate.ActivateDailyLevel(type);
			// display the level
			SceneManager.LoadScene("GameWorld");
		
		} else {
			progressText.text = "Error: level download failed, try again later";
		}
	}

	/// <summary>
	/// Started by MainMenuUpdate through StartCoroutine; returns at once when offline or while
	/// another submission is running.
	/// </summary>
	public static IEnumerator SendStats(StatsReason reason) {

		if (Application.internetReachability == NetworkReachability.NotReachable || statsSenderRunning) {
			yield break;
		}

		statsSenderRunning = true;
		
		string stats_string = GameState.gstate.GetStatsString(reason);
		
		WWW stats_submit = null;
		try {
			// Submit the game stats...
			stats_submit = new WWW(statsServer + "?" + stats_string);
		} catch (Exception) {
			statsSenderRunning = false;
			yield break;
		}
		
		if (stats_submit == null) {
			statsSenderRunning = false;
			yield break;
		}
		
		// mark stats sent for curent section
		GameState.sessionStatsSent = true;	
				
		// sessionStatsSent was set above, before the reply arrives, so MainMenuUpdate stops
		// resending while this waits, and a request that fails later still counts as sent.
		while(!stats_submit.isDone) {
			yield return new WaitForSeconds(0.1f);
		}
		
		// Update data from backend
		if (!String.IsNullOrEmpty(stats_submit.text)) {
			// The reply body is passed to GameState as it is; an empty body leaves the backend
			// info untouched.
			GameState.gstate.UpdateBackendInfo(stats_submit.text);
		}

		statsSenderRunning = false;
	}

	/// <summary>
	/// Shows the shared message panel, which CloseMessage hides again.
	/// </summary>
	private void ShowMessage(string message) {
		messagePanelText.text = message;
		messagePanel.SetActive(true);
	}

	public void ShopMessage() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		// to shop...
		SceneManager.LoadScene("ShopMenu");
	}

	public void CloseMessage() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		messagePanel.SetActive(false);
	}

	/// <summary>
	/// Single path for the six button handlers below: insane premium is refused without a purchase
	/// or the free flag, stored data is played at once, and otherwise a download starts.
	/// </summary>
	private void PlayDaily(DailyLevelType type) {
		SoundEffectsScript.instance.PlayButtonClickSound();

		if (type == DailyLevelType.DAILY_PREMIUM_INSANE) {
			// test for "random insane"... the premium pack content is not available for free anymore
			if (!GameState.gstate.IsAnythingPurchased() && !GameState.gstate.IsRandomInsaneFree()) {
				ShowMessage("unlock insane levels with any purchase!\nnormal and hard are available for free.");
				return;
			}
		}

		// check if already downloaded
		if (!GameState.gstate.HasDailyLevelData(type)) {
			// download first
			DisableButtons();
			// The buttons stay disabled until DownloadLevel finishes or fails.
			StartCoroutine(DownloadLevel(type));
		} else {
			// activate level in the game state machine...
			GameState.gstate.ActivateDailyLevel(type);
			// Load game world
			SceneManager.LoadScene("GameWorld");
		}
	}

	public void PlayDailyFreeNormal() {
		PlayDaily(DailyLevelType.DAILY_FREE_NORMAL);
	}

	public void PlayDailyFreeHard() {
		PlayDaily(DailyLevelType.DAILY_FREE_HARD);
	}

	public void PlayDailyFreeInsane() {
		PlayDaily(DailyLevelType.DAILY_FREE_INSANE);
	}

	public void PlayDailyPremiumNormal() {
		PlayDaily(DailyLevelType.DAILY_PREMIUM_NORMAL);
	}

	public void PlayDailyPremiumHard() {
		PlayDaily(DailyLevelType.DAILY_PREMIUM_HARD);
	}

	public void PlayDailyPremiumInsane() {
		PlayDaily(DailyLevelType.DAILY_PREMIUM_INSANE);
	}

	/// <summary>
	/// Short level fingerprint made from the MD5 of the UTF-8 bytes as lowercase hex.
	/// </summary>
	public static string GetLevelHashCode(string level_data) {
		UTF8Encoding utf8 = new UTF8Encoding();
		byte[] bdata = utf8.GetBytes(level_data);
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hdata = md5.ComputeHash(bdata);
		string result = string.Empty;
		for (int i = 0; i < hdata.Length; i++) {
			// Each byte becomes two hex digits, e.g. 0x0a gives 0a, so the string is 32 characters
			// long and the result is its first 8.
			result += Convert.ToString(hdata[i], 16).PadLeft(2, '0');
		}
		return result.PadLeft(32, '0').Substring(0, 8);
	}
	
    public void Start () {
		// Seeds Unity's random generator from the clock each time this menu starts; the cast keeps
		// only the low 32 bits of the ticks.
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

		// Shows the completed value that GameState keeps for each premium difficulty.
		premiumNormalValue.text = string.Format("{0}", GameState.gstate.GetDailyCompleted(DailyLevelType.DAILY_PREMIUM_NORMAL));
		premiumHardValue.text = string.Format("{0}", GameState.gstate.GetDailyCompleted(DailyLevelType.DAILY_PREMIUM_HARD));
		premiumInsaneValue.text = string.Format("{0}", GameState.gstate.GetDailyCompleted(DailyLevelType.DAILY_PREMIUM_INSANE));
		EnableButtons();
	}
}
