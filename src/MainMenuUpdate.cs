/*
 * Sets up the main menu from GameState and keeps calling the backend until this session's stats
 * have been sent, then shows the message, sale and new-version indicators from the reply. Start
 * enables the challenge button once level 5 is completed and schedules CheckNewVersion every half
 * second. The repeat stops only after SendStats has marked the session as sent.
 */
using UnityEngine;
using System;

using UnityEngine.UI;

public class MainMenuUpdate : MonoBehaviour {

    public Button challengeButton;
    public GameObject challengeWarning;

	public Text versionText;
	public GameObject versionNewIndicator;

    public GameObject saleIndicator;

    public Text motdText; 

    void Start() {
        if (GameState.gstate != null) {
            bool levelEnabled = GameState.gstate.IsLevelCompleted(5);
            if (challengeButton != null) {
                challengeButton.interactable = levelEnabled;
            }

            if (challengeWarning != null) {
                if (levelEnabled) {
                    challengeWarning.SetActive(false);
                }
            }

            // Show sale indicator
            if (saleIndicator != null) {
                saleIndicator.SetActive(GameState.gstate.IsSpecialOfferAvailable());
            }
        }

        motdText.text = string.Empty;
        versionText.text = "version " + GameState.appVersionString;
		
		InvokeRepeating("CheckNewVersion", 0.01f, 0.5f);
    }
	
	private void CheckNewVersion() {
		// Update data from backend
		if (!GameState.sessionStatsSent) {
			// Each tick may start SendStats again; its running flag makes the extra starts return
			// at once.
			StartCoroutine(LevelDownloader.SendStats(StatsReason.LOGIN));
		} else {

			// Show motd
			string motd = GameState.gstate.GetMotd();
			if (!string.IsNullOrEmpty(motd)) {
				motdText.text = motd;
			}

			// Show sale indicator
			if (saleIndicator != null) {
				saleIndicator.SetActive(GameState.gstate.IsGlobalSaleAvailable() || GameState.gstate.IsSpecialOfferAvailable());
			}

			// New version available?
			versionNewIndicator.SetActive(GameState.gstate.IsNewVersionAvailable());

			CancelInvoke();
		}
	}

    public void GoToPlayStorePage() {
        try {
            Application.OpenURL("market://details?id=cz.fentalor.escapethecube");
        } catch (Exception e) {
            Debug.Log("GoToPlayStore error: " + e.Message);
        }
    }
}
