/*
 * Button handlers that play the click sound and switch scenes, plus Escape key handling for the
 * menus. The daily levels open only after story level 5 is completed. Leaving the game world
 * returns to the daily or the story menu, depending on which mode GameState marks as active.
 * Escape quits from the main menu and returns to it from the listed menus; other scenes ignore it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class MenuNavigator : MonoBehaviour {  

	public void LevelMenuPlay() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("GameWorld");
	}
	
	public void LevelMenuBack() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void LevelMenuShop() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("ShopMenu");
	}

	public void MainMenuPlay() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("LevelMenu");
	}

	public void MainMenuShop() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("ShopMenu");
	}

	public void MainMenuSettings() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("SettingsMenu");
	}

	public void MainMenuAchi() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("AchiMenu");
	}

	public void MainMenuAbout() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("AboutMenu");
	}

	public void MainMenuDaily() {
		// Without level 5 completed, a press does nothing, not even the click sound.
		if (GameState.gstate.IsLevelCompleted(5)) {
			SoundEffectsScript.instance.PlayButtonClickSound();
			SceneManager.LoadScene("DailyMenu");
		}
	}

	public void MainMenuSocial() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SocialSharer.ShareText();
	}

	public void MainMenuQuit() {
		Application.Quit();
	}
	
	public void GameWorldToMenu() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		// Daily mode is set by ActivateDailyLevel and cleared by a level window click.
		if (GameState.gstate.IsDailyLevelActive()) {
			SceneManager.LoadScene("DailyMenu");
		} else {
			SceneManager.LoadScene("LevelMenu");
		} 
	}


	public void GameWorldToShop() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("ShopMenu");
	}

	public void ShopMenuBack() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void SettingsMenuBack() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void AchiMenuBack() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void AboutMenuBack() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void HelpMenuBack() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void DailyMenuBack() {
		StopCoroutine("DownloadLevel");
		SoundEffectsScript.instance.PlayButtonClickSound();
		SceneManager.LoadScene("MainMenu");
	}

	public void MainMenuRate() {
		try {
			// Show we gave some love...
			GameState.gstate.RateRequestShown(true);
			
			Application.OpenURL("market://details?id=cz.fentalor.escapethecube");
		} catch (Exception e) {
			Debug.Log("GoToPlayStore error: " + e.Message);
		}
	}

	void Update() {
		// GetKeyUp fires once per release; on Android the back button is reported as Escape.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			Scene scene = SceneManager.GetActiveScene();
			if (scene.name.Equals("MainMenu")) {
				// Quit game
				Application.Quit();
			} else 
			if (scene.name.Equals("LevelMenu") || 
					scene.name.Equals("SettingsMenu") ||
					scene.name.Equals("HelpMenu") ||
					scene.name.Equals("AchiMenu") ||
					scene.name.Equals("AboutMenu") ||
					scene.name.Equals("DailyMenu")||
					scene.name.Equals("ShopMenu")) {
				// back to main menu
				SceneManager.LoadScene("MainMenu");
			}
		}
	}
}
