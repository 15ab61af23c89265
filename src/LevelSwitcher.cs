/*
 * Fills the story level menu from GameState. The current page selects 20 level numbers, and each
 * window slot is shown or hidden, locked or unlocked, given its trophy image and labelled with its
 * number. Pages 4 to 17 belong to paid packs in pairs, and the shop panel shows on the pages of a
 * pack not yet purchased. The arrow handlers move the page in GameState and redraw, and a window
 * click stores the chosen level and leaves daily mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSwitcher : MonoBehaviour {

	public GameObject visitShopPanel;
	public Text gameProgressText;
	public Text gamePodiumText;
	public GameObject[] levelWindows = new GameObject[20];
		
	void Start () {
		UpdateLevelWindows();

		if (gameProgressText != null) {
			// Story progress is divided by 2.2 and capped at 100, e.g. 110 shows 50% and 250 shows
			// 100%.
			int allProgress = (int)(GameState.gstate.GetAllStoryProgress() / 2.2f);
			if (allProgress > 100) {
				allProgress = 100;
			}
			gameProgressText.text = string.Format("{0}% completed", allProgress);
		}
		
		if (gamePodiumText != null) {
			int podium = GameState.gstate.GetPodiumPercent();
			if (podium > 100) {
				podium = 100;
			}
			gamePodiumText.text = string.Format("top {0}%", podium);
		}
	}
	
	public void UpdateLevelWindows() {

		// Get current page
		int page = GameState.gstate.GetCurrentLevelPage();

		// Shop message?
		bool visitShop = false;
		// The pack index is (page - 4) / 2: pages 4-5 use pack 0, up to pages 16-17 with pack 6;
		// other pages never show the panel.
		if (page == 4 || page == 5) {
			if (!GameState.gstate.IsLevelPackPurchased(0)) {
				visitShop = true;
			}
		} else 
		if (page == 6 || page == 7) {
			if (!GameState.gstate.IsLevelPackPurchased(1)) {
				visitShop = true;
			}
		} else 
		if (page == 8 || page == 9) {
			if (!GameState.gstate.IsLevelPackPurchased(2)) {
				visitShop = true;
			}
		} else 
		if (page == 10 || page == 11) {
			if (!GameState.gstate.IsLevelPackPurchased(3)) {
				visitShop = true;
			}
		} else 
		if (page == 12 || page == 13) {
			if (!GameState.gstate.IsLevelPackPurchased(4)) {
				visitShop = true;
			}
		} else 
		if (page == 14 || page == 15) {
			if (!GameState.gstate.IsLevelPackPurchased(5)) {
				visitShop = true;
			}
		} else 
		if (page == 16 || page == 17) {
			if (!GameState.gstate.IsLevelPackPurchased(6)) {
				visitShop = true;
			}
		}

		visitShopPanel.SetActive(visitShop);


		
		// Page 1 starts at level 1 and page 3 at level 41.
		int levelIndex = ((page - 1) * 20) + 1;
		
		for (int i = 0; i < 20; i++) {
			
			// set window active only if that level exist
			if (levelWindows[i] != null) {
				
				if (GameState.gstate.DoesLevelExist(levelIndex + i)) {
					levelWindows[i].SetActive(true);
				} else {
					levelWindows[i].SetActive(false);
					continue;
				}
				
				// set interactions
				var b = levelWindows[i].GetComponent<Button>();
				if (b != null) {
					
					// locking
					if (GameState.gstate.IsLevelPlayable(levelIndex + i)) {
						b.interactable = true;
					} else {
						b.interactable = false;
					}
					
					// set trophies
					var comps = b.GetComponentsInChildren<Image>(true);
					for (int j = 0; j < comps.Length; j++) {
						// Only images tagged level_completed are toggled, including children that
						// are inactive.
						if (comps[j].tag == "level_completed") {
							if (GameState.gstate.IsLevelCompleted(levelIndex + i)) {
								comps[j].enabled = true;
							} else {
								comps[j].enabled = false;
							}
						}
					}
				}
				
				// set text
				var t = levelWindows[i].GetComponentInChildren<Text>(true);
				if (t != null) {
					t.text = (levelIndex + i).ToString();
				}
			}
		}
	}
	
	public void LevelMenuRight() {
		SoundEffectsScript.instance.PlayButtonClickSound();
		GameState.gstate.NextLevelPage();
		UpdateLevelWindows();
	}
	
	public void LevelMenuLeft() {		
		SoundEffectsScript.instance.PlayButtonClickSound();
		GameState.gstate.PreviousLevelPage();
		UpdateLevelWindows();
	}
	
	public void LevelWindowClick(int index) {
		SoundEffectsScript.instance.PlayButtonClickSound();
		int page = GameState.gstate.GetCurrentLevelPage();
		// The level number is (page - 1) * 20 + index, e.g. page 2 and index 1 give level 21,
		// which matches the label on the first window of that page.
		int levelIndex =  (page - 1) * 20;

		GameState.gstate.SetCurrentLevel(levelIndex + index);
		// Clears daily mode, so the game world and the back button treat this as a story level.
		GameState.gstate.DeactivateDailyLevel();
	}
}
