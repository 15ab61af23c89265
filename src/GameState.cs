/*
 * Keeps the game's persistent state in one long-lived MonoBehaviour singleton. It holds player
 * progress and settings in a PersistentGameData object, counters and four reused integer slots in
 * a PersistentGameStats object, and backend values parsed from JSON. Awake registers the first
 * instance and calls InitializeGameData. That method loads both save files, builds defaults for
 * whichever one failed to load, reopens levels 0 to 60, and fills backend defaults before any
 * server data arrives. Most methods that change progress, purchases or settings call SaveGameData
 * right away, and pausing or quitting saves as well. Daily level data lives only in memory, and
 * most methods assume initialization has already run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

/// <summary>
/// Only the first instance survives; any later instance removes itself in Awake, and other code
/// reaches the live one through gstate.
/// </summary>
public class GameState : MonoBehaviour {
	// singleton
	public static GameState gstate;

	// application version
    public static readonly string appVersionString = "1.57";
    /// <summary>
    /// Compared against the backend version in IsNewVersionAvailable, while the string form goes
    /// into the stats string as ver; keep the two equal.
    /// </summary>
    public static readonly float appVersionValue = 1.57f;

    // backend version
    public static string backendVersionString = String.Empty;

	// own data
	private PersistentGameData gdata;
	/// <summary>
	/// Saved to sts.dat while gdata goes to pgd.dat. Its generic slots are used as follows:
	/// variousValue1 is the support purchase total, variousValue2 the player skin, variousValue3
	/// the rate request state, and variousValue4 the camera top-down flag.
	/// </summary>
	private PersistentGameStats gstats;

    // backend information
    private BackendInfo bkndInfo;

    // used to flag that stats are sent (non-application level)
    public static bool sessionStatsSent = false;

	// level pack count
	private readonly int levelPackCount = 7;

    // daily level information
    private bool dailyLvlActive;
    /// <summary>
    /// Keyed by daily type and never written to disk, so it starts empty on every launch; the
    /// setter overwrites an existing entry instead of adding a duplicate.
    /// </summary>
    private Dictionary<DailyLevelType,String> dailyLvlData = new Dictionary<DailyLevelType,String>();
    /// <summary>
    /// Day of year when free daily data was last stored; one value is shared by all free types.
    /// </summary>
    private int dailyLvlDayNumber;
    /// <summary>
    /// Chosen by ActivateDailyLevel and read by every GetCurrent method; DeactivateDailyLevel
    /// leaves it unchanged.
    /// </summary>
    private DailyLevelType dailyLvlType;

    // special offer information
    private static int specialOfferRoll = -1;

    // =============================================================================
    // backend actions
    // =============================================================================
    public void UpdateBackendInfo(String json) {
        // Any parse exception is logged and swallowed, so the previous bkndInfo, which holds the
        // defaults after initialization, stays in use.
        try {
            // overwrite if already available
            if(bkndInfo != null) {
                // Unity's overwrite parse only sets the fields present in the JSON, so any value
                // the server omits keeps its earlier or default value.
                JsonUtility.FromJsonOverwrite(json, bkndInfo);

                if(bkndInfo != null) {
                    // Pushes the pool sizes into LevelDownloader's static fields so downloads use
                    // the latest server values.
                    LevelDownloader.premiumNormalPoolSize = bkndInfo.normal_size;
                    LevelDownloader.premiumHardPoolSize = bkndInfo.hard_size;
                    LevelDownloader.premiumInsanePoolSize = bkndInfo.insane_size;
                }
            } else {
                // Only reached before InitializeGameData has built the default object, for example
                // when backend JSON arrives before Awake.
                bkndInfo = JsonUtility.FromJson<BackendInfo> (json);
                
                if(bkndInfo != null) {
                    LevelDownloader.premiumNormalPoolSize = bkndInfo.normal_size;
                    LevelDownloader.premiumHardPoolSize = bkndInfo.hard_size;
                    LevelDownloader.premiumInsanePoolSize = bkndInfo.insane_size;
                }
            }
        } catch (Exception e) {
            Debug.Log(String.Format("Error while updating backend info: {0}", e.Message));
        }
    }

    public bool IsNewVersionAvailable() {
        bool result = false;

        // A plain float comparison; for example, a backend version of 1.6 against 1.57 returns
        // true. The defaults set the same version as the app, so the result is false until the
        // server sends a higher one.
        if(bkndInfo != null && bkndInfo.version > appVersionValue) {
            result = true;
        }

        return result;
    }

    public bool CanShowRateRequest() {
        bool result = false;

        // variousValue3 is 0 until the request has been answered, then 1 if declined or 2 if
        // accepted.
        if(gstats != null && gstats.variousValue3 == 0) {
            result = true;
        }

        return result;
    }

    public void RateRequestShown(bool accepted) {
        if(gstats != null) {
            // Only the first answer is recorded and saved; later calls change nothing and do not
            // save.
            if(gstats.variousValue3 == 0) {
                if(accepted) {
                    gstats.variousValue3 = 2;
                } else {
                    gstats.variousValue3 = 1;
                }

                SaveGameData();
            }
        }
    }

    public String GetMotd() {
        if(bkndInfo != null) {
            // The message is returned only when show_motd is exactly 1; any other value gives an
            // empty string.
            if(bkndInfo.show_motd == 1) {
                return bkndInfo.motd;
            }
        }

        return String.Empty;
    }

    public bool IsGlobalSaleAvailable() {
        bool result = false;

        if(bkndInfo != null) {
            // Only the exact value 1 counts as an active sale.
            if(bkndInfo.global_sale == 1) {
                result = true;
            }
        }

        return result;
    }

    public bool IsRandomInsaneFree() {
        bool result = false;

        if(bkndInfo != null) {
            // Any positive value counts as free.
            if(bkndInfo.insane_free > 0) {
                result = true;
            }
        }

        return result;
    }

    public int GetPodiumPercent() {
        // Progress is the number of completed level flags, as computed by GetAllStoryProgress.
        int progress = GetAllStoryProgress();

        if(bkndInfo == null) {
            // These fallback thresholds match the defaults that InitializeGameData writes into
            // bkndInfo. Each comparison is strict: 57 completed levels pass 55 and return 10,
            // exactly 55 returns 20, and 10 or fewer falls through to 99.
            if(progress > 100) return 1;
            else if(progress > 60) return 5;
            else if(progress > 55) return 10;
            else if(progress > 50) return 20;
            else if(progress > 45) return 30;
            else if(progress > 40) return 40;
            else if(progress > 35) return 50;
            else if(progress > 30) return 60;
            else if(progress > 25) return 70;
            else if(progress > 20) return 80;
            else if(progress > 10) return 90;
        } else {
            // Checked from top1 downwards, so the first threshold that progress exceeds decides
            // the result; this only works if the server sends thresholds that fall from top1 to
            // top90.
            if(progress > bkndInfo.top1) return 1;
            else if(progress > bkndInfo.top5) return 5;
            else if(progress > bkndInfo.top10) return 10;
            else if(progress > bkndInfo.top20) return 20;
            else if(progress > bkndInfo.top30) return 30;
            else if(progress > bkndInfo.top40) return 40;
            else if(progress > bkndInfo.top50) return 50;
            else if(progress > bkndInfo.top60) return 60;
            else if(progress > bkndInfo.top70) return 70;
            else if(progress > bkndInfo.top80) return 80;
            else if(progress > bkndInfo.top90) return 90;
        }

        // Returned when progress exceeds no threshold at all.
        return 99;
    }

    // =============================================================================
    // achievement functions
    // =============================================================================
    public AchievementName AchiAddSteps(int amount) {
        // Adds to the running step total, which is saved with gdata, and returns at most one
        // achievement for the caller to award.
        gdata.stepsTaken += amount;

        // Only the highest band reached is checked. For example, at 150 steps with the 100-step
        // achievement already done, the result is ACHI_LAST even if the 10-step one is still open.
        // Above 1100 steps nothing is returned at all.
        if(gdata.stepsTaken > 1100) return AchievementName.ACHI_LAST;
        else if(gdata.stepsTaken >= 1000) { if(!AchiIsCompleted(AchievementName.ACHI_DO_1000_STEPS)) return AchievementName.ACHI_DO_1000_STEPS; }
        else if(gdata.stepsTaken >= 100) { if(!AchiIsCompleted(AchievementName.ACHI_DO_100_STEPS)) return AchievementName.ACHI_DO_100_STEPS; }
        else if(gdata.stepsTaken >= 10) { if(!AchiIsCompleted(AchievementName.ACHI_DO_10_STEPS)) return AchievementName.ACHI_DO_10_STEPS; }

        // ACHI_LAST is the value that means nothing to award.
        return AchievementName.ACHI_LAST;
    }

    public bool AchiComplete(AchievementName name) {
        // The enum value is used directly as the array index, with no bounds check.
        uint id = (uint) name;
        bool wasCompleted = gdata.achiCompleted[id];
        // The flag is set every time, so repeated calls are harmless; this method does not save.
        gdata.achiCompleted[id] = true;

        // play sound only if first time completed
        if(!wasCompleted) {
            SoundEffectsScript.instance.PlayAchievementEarnedSound();
        }

        // Returns the earlier state, so true means the achievement was already earned and no sound
        // played.
        return wasCompleted;
    }

    public bool AchiIsCompleted(AchievementName name) {
        // Unchecked index; the name must be below ACHI_LAST and within the array built from
        // Achievements.GetAchievementCount.
        return gdata.achiCompleted[(uint) name];
    }

    /// <summary>
    /// Checked overload for ids from outside. Ids of ACHI_LAST or more read as not completed instead
    /// of indexing the array.
    /// </summary>
    public bool AchiIsCompleted(uint id) {
        if(id < (uint) AchievementName.ACHI_LAST) {
            return gdata.achiCompleted[id];
        } else {
            return false;
        }
    }

    // =============================================================================
    // level navigation functions
    // =============================================================================
    public int GetCurrentLevelPage() {
        // Kept between 1 and 11 by NextLevelPage and PreviousLevelPage; it starts at 1 for new
        // data.
        return gdata.levelPage;
    }
    
    public void NextLevelPage() {
        // At page 11 further calls do nothing, and likewise at page 1 for PreviousLevelPage.
        if(gdata.levelPage < 11) {
            gdata.levelPage++;
        }
    }
    
    public void PreviousLevelPage() {
        if(gdata.levelPage > 1) {
            gdata.levelPage--;
        }
    }

    public void SetCurrentLevel(int index) {
        // Any level that is out of range or not both purchased and available falls back to level 1
        // rather than being refused.
        if (IsLevelPlayable(index)) {
            gdata.levelIndex = index;
        } else {
            gdata.levelIndex = 1;
        }
    }

    public int GetCurrentLevel() {
        return gdata.levelIndex;
    }
    
    public int GetLevelCount() {
        return gdata.levelCount;
    }

    public void StartCurrentLevel() {
        if(gdata != null && gdata.levelCompleted != null && gstats != null) {
            // Increments the start counter for the current level only; nothing is saved until a
            // later save call.
            gstats.storyStarted[gdata.levelIndex]++;
        }
    }
    
    public void CompleteCurrentLevel() {
        if(gdata != null && gdata.levelCompleted != null) {
            // not crashing and burning
            if(gstats != null) {
                // The completion counter rises on every completion, including repeats of the same
                // level.
                gstats.storyCompleted[gdata.levelIndex]++;
            }

            // Guards the array write; an index at or past the array length skips the flag, the
            // unlock and the save.
            if(gdata.levelIndex < gdata.levelCompleted.Length) {
                gdata.levelCompleted[gdata.levelIndex] = true;

                // make next two levels available
                if(gdata.levelIndex + 1 < gdata.levelCount) {
                    gdata.levelAvailable[gdata.levelIndex + 1] = true;
                }
                if(gdata.levelIndex + 2 < gdata.levelCount) {
                    gdata.levelAvailable[gdata.levelIndex + 2] = true;
                }
                
                // Saves only on this path, so stats counted for an out-of-range index wait for a
                // later save.
                SaveGameData();
            }
        }
    }

    public void StartDailyLevel(DailyLevelType type) {
        if(gstats != null) {
            // Types outside the six listed cases are not counted, and nothing is saved here;
            // CompleteDailyLevel or pause and quit write it later.
            switch(type) {
                case DailyLevelType.DAILY_FREE_NORMAL: 
                    gstats.freeNormalStarted ++;
                    break;
                case DailyLevelType.DAILY_FREE_HARD:
                    gstats.freeHardStarted ++;
                    break;
                case DailyLevelType.DAILY_FREE_INSANE:
                    gstats.freeInsaneStarted ++;
                    break;
                case DailyLevelType.DAILY_PREMIUM_NORMAL:
                    gstats.premiumNormalStarted ++;
                    break;
                case DailyLevelType.DAILY_PREMIUM_HARD:
                    gstats.premiumHardStarted ++;
                    break;
                case DailyLevelType.DAILY_PREMIUM_INSANE:
                    gstats.premiumInsaneStarted ++;
                    break;
            }
        }
    }

    public void CompleteDailyLevel(DailyLevelType type) {
        if(gstats != null) {
            switch(type) {
                case DailyLevelType.DAILY_FREE_NORMAL: 
                    gstats.freeNormalCompleted ++;
                    break;
                case DailyLevelType.DAILY_FREE_HARD:
                    gstats.freeHardCompleted ++;
                    break;
                case DailyLevelType.DAILY_FREE_INSANE:
                    gstats.freeInsaneCompleted ++;
                    break;
                case DailyLevelType.DAILY_PREMIUM_NORMAL:
                    gstats.premiumNormalCompleted ++;
                    break;
                case DailyLevelType.DAILY_PREMIUM_HARD:
                    gstats.premiumHardCompleted ++;
                    break;
                case DailyLevelType.DAILY_PREMIUM_INSANE:
                    gstats.premiumInsaneCompleted ++;
                    break;
            }

            // Saves even when the type matched no case.
            SaveGameData();
        }
    }

    public void AdvanceToNextLevel() {
        if (gdata != null) {
            int nextLevel = gdata.levelIndex + 1;
            // Moves forward only when the next level exists, is purchased and is available;
            // otherwise the current index stays unchanged without any signal to the caller.
            if (nextLevel < gdata.levelCount) {
                if (gdata.levelPurchased[nextLevel] && gdata.levelAvailable[nextLevel]) {
                    gdata.levelIndex = nextLevel;
                }
            }
        }
    }

    public bool IsNextLevelPlayable() {
        if (gdata != null) {
            int nextLevel = gdata.levelIndex + 1;
            if (nextLevel < gdata.levelCount) {
                // Uses the same rule as IsLevelPlayable, applied to the level after the current
                // one.
                return gdata.levelPurchased[nextLevel] && gdata.levelAvailable[nextLevel];
            }
        }

        return false;
    }

    public bool IsLevelCompleted(int levelIndex) {
        // Only the upper bound is checked here.
        if (gdata != null && levelIndex < gdata.levelCount) {
            return gdata.levelCompleted[levelIndex];
        }

        return false;
    }

    public bool IsLevelPlayable(int levelIndex) {
        if (gdata != null && levelIndex < gdata.levelCount) {
            return gdata.levelPurchased[levelIndex] && gdata.levelAvailable[levelIndex];
        }

        return false;
    }

    public bool DoesLevelExist(int levelIndex) {
        if (gdata != null) {
            // True for any index below levelCount, whether the level is purchased or not.
            return levelIndex < gdata.levelCount;
        }

        return false;
    }

    public void EnableAllLevels() {
        // Sets both flags for every level but leaves completion flags alone, and does not save.
        for (int i = 0; i < gdata.levelCount; i++) {
            gdata.levelAvailable[i] = true;
            gdata.levelPurchased[i] = true;
        }
    }

    // =============================================================================
    // setting functions
    // =============================================================================
    public bool IsMusicEnabled() {
        return gdata.musicEnabled;
    }

    public void SetMusicEnabled(bool status) {
        // Saves only when the value actually changes; the sound and fast-animation setters below
        // follow the same pattern.
        if(gdata.musicEnabled != status) {
            gdata.musicEnabled = status;
            SaveGameData();
        }
    }

    public bool IsSoundEnabled() {
        return gdata.soundEnabled;
    }

    public void SetSoundEnabled(bool status) {
        if(gdata.soundEnabled != status) {
            gdata.soundEnabled = status;
            SaveGameData();
        }
    }

    public bool IsFastAnimationsEnabled() {
        return gdata.fastAnimations;
    }

    public void SetFastAnimationsEnabled(bool status) {
        if(gdata.fastAnimations != status) {
            gdata.fastAnimations = status;
            SaveGameData();
        }
    }

    public int GetZoomLevel() {
        return gdata.zoomLevel;
    }

    public void SetZoomLevel(int level) {
        // Unlike the other settings, the new zoom level is not saved here; it is written by the
        // next save call.
        gdata.zoomLevel = level;
    }

    public bool IsCameraTopDown() {
        // Stored in the stats object as 1 for top-down and 0 otherwise; the setter below does not
        // save.
        return (gstats.variousValue4 == 1);
    }

    public void SetCameraTopDown(bool value) {
        if(value) {
            gstats.variousValue4 = 1;
        } else {
            gstats.variousValue4 = 0;
        }
    }

    // =============================================================================
    // game data functions
    // =============================================================================
    public void InitializeGameData() {
        // try to load
        LoadGameData();

        // Records whether either object was built fresh, so that one save at the end covers both
        // files.
        bool bNewDataCreated = false;

        // if still null, create everything fresh, and save it
        if(gdata == null) {
            bNewDataCreated = true;

            gdata = new PersistentGameData();
            
            // store level count for easy access
            gdata.levelIndex = 1;
            // The first 61 default slots (0 to 60) plus seven packs of 40 levels (61 to 340) give
            // 341 slots.
            gdata.levelCount = 341;
            
            // create the array of level enablers
            gdata.levelAvailable = new bool[gdata.levelCount];
            gdata.levelPurchased = new bool[gdata.levelCount];
            gdata.levelCompleted = new bool[gdata.levelCount];
            
            // purchase and level packs
            gdata.purchasedLevelPack = new bool[levelPackCount];
            for (int i = 0; i < levelPackCount; i++) {
                gdata.purchasedLevelPack[i] = false;
            }
            
            // initially, make all levels unavailable
            for (int i = 0; i < gdata.levelCount; i++) {
                // New bool arrays are already false, so this loop only states the starting state
                // explicitly.
                gdata.levelAvailable[i] = false;
                gdata.levelPurchased[i] = false;
                gdata.levelCompleted[i] = false;
            }
            
            // unless, it's a default level... which is level 1 - 60
            for (int i = 0; i < 61; i++) {
                gdata.levelPurchased[i] = true;
                gdata.levelAvailable[i] = true;
            }

            // make first three levels available from the get go
            gdata.levelAvailable[0] = true;
            // Already set by the loop above; repeats the rule that the first levels are open from
            // the start.
            gdata.levelAvailable[1] = true;
            gdata.levelAvailable[2] = true;
            
            // achievements
            gdata.achiCompleted = new bool[Achievements.GetAchievementCount()];
            for (int i = 0; i < gdata.achiCompleted.Length; i++) {
                gdata.achiCompleted[i] = false;
            }
            
            // other boring stuff
            gdata.levelPage = 1;
            gdata.musicEnabled = true;
            gdata.soundEnabled = true;
            gdata.fastAnimations = true;
            gdata.maxZoomEnabled = false;
            gdata.zoomLevel = 0;

            // any steps taken
            gdata.stepsTaken = 0;
        }

        // Reached when sts.dat failed to load, even if pgd.dat loaded, so stats are rebuilt on top
        // of the existing progress.
        if(gstats == null) {
            bNewDataCreated = true;

            gstats = new PersistentGameStats();

            // uuid for backend comparison
            gstats.guid = Guid.NewGuid().ToString();
            Debug.Log("Generated guid: " + gstats.guid);
            
            // daily stats
            gstats.freeNormalStarted = 0;
            gstats.freeHardStarted = 0;
            gstats.freeInsaneStarted = 0;
            
            gstats.freeNormalCompleted = 0;
            gstats.freeHardCompleted = 0;
            gstats.freeInsaneCompleted = 0;
            
            gstats.premiumNormalStarted = 0;
            gstats.premiumHardStarted = 0;
            gstats.premiumInsaneStarted = 0;
            
            gstats.premiumNormalCompleted = 0;
            gstats.premiumHardCompleted = 0;
            gstats.premiumInsaneCompleted = 0;
            
            // story stats
            gstats.storyStarted = new int[gdata.levelCount];
            gstats.storyCompleted = new int[gdata.levelCount];
            
            for (int i = 0; i < gdata.levelCount; i++) {
                // Levels already completed in loaded data are counted as one start and one
                // completion, so story totals are not zero when only the stats file was rebuilt.
                if(gdata.levelCompleted[i]) {
                    gstats.storyStarted[i] = 1;
                    gstats.storyCompleted[i] = 1;
                } else {
                    gstats.storyStarted[i] = 0;
                    gstats.storyCompleted[i] = 0;
                }
            }
            
            gstats.variousValue1 = 0;
            gstats.variousValue2 = 0;
            gstats.variousValue3 = 0;
            gstats.variousValue4 = 0;
        }

        // make sure the updates do work
        for (int i = 0; i < 61; i++) {
            gdata.levelPurchased[i] = true;
            gdata.levelAvailable[i] = true;
        }
        
        // set other stuff
        if(bkndInfo == null) {
            // These defaults stay in use until UpdateBackendInfo receives server data. The version
            // equals the app's, so no update is reported, and the thresholds mirror the fallback
            // branch of GetPodiumPercent.
            bkndInfo = new BackendInfo();
            bkndInfo.version = GameState.appVersionValue;
            bkndInfo.motd = String.Empty;
            bkndInfo.show_motd = 0;
            bkndInfo.global_sale = 0;
            bkndInfo.insane_free = 0;
            bkndInfo.normal_size = 50000;
            bkndInfo.hard_size = 100000;
            bkndInfo.insane_size = 1100;
            bkndInfo.top90 = 10;
            bkndInfo.top80 = 20;
            bkndInfo.top70 = 25;
            bkndInfo.top60 = 30;
            bkndInfo.top50 = 35;
            bkndInfo.top40 = 40;
            bkndInfo.top30 = 45;
            bkndInfo.top20 = 50;
            bkndInfo.top10 = 55;
            bkndInfo.top5 = 60;
            bkndInfo.top1 = 100;
        }

        // save all
        if(bNewDataCreated) {
            // A session that only loaded existing data writes nothing here.
            SaveGameData();
        }
    }

    public void SaveGameData() {
        // The two files are written in separate try blocks, so a failure on pgd.dat does not stop
        // sts.dat from being written.
        FileStream stream = null;
        try {
            BinaryFormatter formatter = new BinaryFormatter(); 
            // File.Create truncates any existing file before the null check, so a null object
            // leaves an empty file behind.
            stream = File.Create(Application.persistentDataPath + "/pgd.dat");
            if(gdata != null) {
                formatter.Serialize(stream, gdata);
            }
        } catch (Exception e) {
            Debug.Log("Failed to save persistent game data: " + e.Message);
        } finally {
            // Closing in finally releases the file handle even when serialization throws.
            if(stream != null) {
                stream.Close();
            }
        }
        
        stream = null;
        try {
            BinaryFormatter formatter = new BinaryFormatter (); 
            stream = File.Create(Application.persistentDataPath + "/sts.dat");
            if(gstats != null) {
                formatter.Serialize(stream, gstats);
            }
        } catch (Exception e) {
            Debug.Log("Failed to save persistent game stats: " + e.Message);
        } finally {
            if(stream != null) {
                stream.Close();
            }
        }
    }

    public void LoadGameData() {
        // A missing or unreadable file, as on first launch, is only logged; the field then keeps
        // its previous value, null at startup, and InitializeGameData builds defaults.
        FileStream file = null;
        try {
            BinaryFormatter formatter = new BinaryFormatter();
            // The binder limits which types the formatter may create from the file; see
            // SaveDataBinder.
            formatter.Binder = new SaveDataBinder();
            file = File.Open(Application.persistentDataPath + "/pgd.dat", FileMode.Open);
            // A file holding another type makes the cast throw, which the catch below logs.
            gdata = (PersistentGameData) formatter.Deserialize(file);
        } catch (Exception e) {
            Debug.Log("Failed to load persistent game data: " + e.Message);
        } finally {
            if(file != null) {
                file.Close();
            }
        }

        file = null;
        try {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveDataBinder();
            file = File.Open(Application.persistentDataPath + "/sts.dat", FileMode.Open);
            gstats = (PersistentGameStats) formatter.Deserialize(file);
        } catch (Exception e) {
            Debug.Log("Failed to load persistent game stats: " + e.Message);
        } finally {
            if(file != null) {
                file.Close();
            }
        }
    }

    // only the game's own types and plain values may be read from save files
    private sealed class SaveDataBinder : SerializationBinder {
        /// <summary>
        /// Types from the game's own assembly are matched by simple name, so a change of assembly
        /// version still loads. For other assemblies, only primitives, strings and arrays of them
        /// pass; for example, an int array is accepted but a generic List is refused. A new
        /// persistent field of any other framework type would make loading fail.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) {
            Assembly gameAssembly = typeof(GameState).Assembly;
            Type type = null;

            if(new AssemblyName(assemblyName).Name == gameAssembly.GetName().Name) {
                type = gameAssembly.GetType(typeName);
            } else {
                Type candidate = Type.GetType(typeName + ", " + assemblyName, false);
                // For array types the element type is checked, so bool arrays and int arrays
                // qualify through bool and int.
                Type element = (candidate != null && candidate.IsArray) ? candidate.GetElementType() : candidate;
                if(element != null && (element.IsPrimitive || element == typeof(string))) {
                    type = candidate;
                }
            }

            if(type == null) {
                // The exception stops Deserialize; LoadGameData catches it, so that file is
                // treated like a missing one.
                throw new SerializationException("Unexpected type in save data: " + typeName);
            }

            return type;
        }
    }

    // =============================================================================
    // level pack functions
    // =============================================================================
    private void MarkLevelsPurchased(int packId) {
        // Ids of seven or more return at once; other ids without a case fall to the default branch
        // and change nothing.
        if(packId >= levelPackCount) {
            return;
        }

        // Pack n covers levels 61 + 40n through 100 + 40n; for example, pack 2 opens 141 to 180.
        // The pack's first two levels are then set available again, which the loop has already
        // done.
        switch(packId) {
            case 0:
                for (int i = 61; i < 101; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[61] = true;
                gdata.levelAvailable[62] = true;
                break;
            case 1:
                for (int i = 101; i < 141; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[101] = true;
                gdata.levelAvailable[102] = true;
                break;
            case 2:
                for (int i = 141; i < 181; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[141] = true;
                gdata.levelAvailable[142] = true;
                break;
            case 3:
                for (int i = 181; i < 221; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[181] = true;
                gdata.levelAvailable[182] = true;
                break;
            case 4:
                for (int i = 221; i < 261; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[221] = true;
                gdata.levelAvailable[222] = true;
                break;
            case 5:
                for (int i = 261; i < 301; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[261] = true;
                gdata.levelAvailable[262] = true;
                break;
            case 6:
                for (int i = 301; i < 341; i++) {
                    gdata.levelPurchased[i] = true;
                    gdata.levelAvailable[i] = true;
                }
                gdata.levelAvailable[301] = true;
                gdata.levelAvailable[302] = true;
                break;
            default:
                break;
        }
    }

    private void MarkLevelsRevoked(int packId) {
        if(packId >= levelPackCount) {
            return;
        }
        
        switch(packId) {
            case 0:
                // Revoking clears completion as well, so progress inside the pack is lost; story
                // stats counters are not touched.
                for (int i = 61; i < 101; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            case 1:
                for (int i = 101; i < 141; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            case 2:
                for (int i = 141; i < 181; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            case 3:
                for (int i = 181; i < 221; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            case 4:
                for (int i = 221; i < 261; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            case 5:
                for (int i = 261; i < 301; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            case 6:
                for (int i = 301; i < 341; i++) {
                    gdata.levelCompleted[i] = false;
                    gdata.levelPurchased[i] = false;
                    gdata.levelAvailable[i] = false;
                }
                break;
            default:
                break;
        }
    }
    
    public void PurchaseSupport(int amount) {
        // Values of zero or below are replaced rather than added to. For example, a balance of 0
        // followed by a purchase of 5 gives 5, and a further purchase of 3 gives 8.
        if(gstats.variousValue1 <= 0) {
            gstats.variousValue1 = amount;
        } else {
            gstats.variousValue1 += amount;
        }

        SaveGameData();
    }

    public bool IsSupportPurchased() {
        return (gstats.variousValue1 > 0);
    }

    public int GetSupportPurchasedCount() {
        return gstats.variousValue1;
    }
    
    public void PurchaseLevelPack(int id) {
        // The bound check covers only the upper end.
        if(id >= levelPackCount) {
            return;
        }
        
        // Sets the pack flag, opens its levels, then saves everything in that order.
        gdata.purchasedLevelPack[id] = true;
        MarkLevelsPurchased(id);

        SaveGameData();
    }
    
    public void RevokeLevelPack(int id) {
        if(id >= levelPackCount) {
            return;
        }
        
        gdata.purchasedLevelPack[id] = false;
        MarkLevelsRevoked(id);

        SaveGameData();
    }

    public bool IsLevelPackPurchased(int id) {
        if(id >= levelPackCount) {
            return false;
        }

        return gdata.purchasedLevelPack[id];
    }

    public bool IsAnyLevelPackPurchased() {
        for (int i = 0; i < levelPackCount; i++) {
            if(gdata.purchasedLevelPack[i]) {
                return true;
            }
        }

        return false;
    }

    public bool IsAnythingPurchased() {
        return (IsAnyLevelPackPurchased() || IsSupportPurchased());
    }

    public int GetLevelPackPurchasedCount() {
        int counter = 0;

        for (int i = 0; i < levelPackCount; i++) {
            if(gdata.purchasedLevelPack[i]) {
                counter++;
            }
        }

        return counter;
    }

    // =============================================================================
    // daily level functions
    // =============================================================================
    public void ActivateDailyLevel(DailyLevelType type) {
        // Only sets in-memory state; all the GetCurrent methods read the type chosen here.
        dailyLvlActive = true;
        dailyLvlType = type;
    }

    public void DeactivateDailyLevel() {
        dailyLvlActive = false;
    }

    public bool IsDailyLevelActive() {
        return dailyLvlActive;
    }

    public void SetDailyLevelData(DailyLevelType type, String data) {
        // Overwrites any earlier entry for the type; free types also record today's date.
        dailyLvlData[type] = data;

        if(!IsDailyLevelPremium(type)) {
            // Uses the local day of year, and one stamp serves all free types, so storing any free
            // type renews the date for every free type held.
            dailyLvlDayNumber = DateTime.Now.DayOfYear;
        }
    }

    public String GetDailyLevelData(DailyLevelType type) {
        if(dailyLvlData.ContainsKey(type)) {
            return dailyLvlData[type];
        }

        return String.Empty;
    }

    public String GetCurrentDailyLevelData() {
        if(dailyLvlData.ContainsKey(dailyLvlType)) {
            return dailyLvlData[dailyLvlType];
        }

        return String.Empty;
    }

    public DailyLevelType GetCurrentDailyLevelType() {
        return dailyLvlType;
    }

    public String GetCurrentDailyLevelPath() {
        return GetDailyLevelPath(dailyLvlType);
    }

    /// <summary>
    /// Maps each type to its path name; any value outside the six listed falls back to
    /// premium_normal.
    /// </summary>
    public String GetDailyLevelPath(DailyLevelType type) {
        switch(type) {
            case DailyLevelType.DAILY_FREE_NORMAL: 
                return "free_normal";
            case DailyLevelType.DAILY_FREE_HARD:
                return "free_hard";
            case DailyLevelType.DAILY_FREE_INSANE:
                return "free_insane";
            case DailyLevelType.DAILY_PREMIUM_NORMAL:
                return "premium_normal";
            case DailyLevelType.DAILY_PREMIUM_HARD:
                return "premium_hard";
            case DailyLevelType.DAILY_PREMIUM_INSANE:
                return "premium_insane";
            default:
                return "premium_normal";
        }
    }

    public String GetCurrentDailyLevelName() {
        // Free and premium types share the same display names; unknown values show as Normal.
        switch(dailyLvlType) {
            case DailyLevelType.DAILY_FREE_NORMAL: 
                return "Normal";
            case DailyLevelType.DAILY_FREE_HARD:
                return "Hard";
            case DailyLevelType.DAILY_FREE_INSANE:
                return "Insane";
            case DailyLevelType.DAILY_PREMIUM_NORMAL:
                return "Normal";
            case DailyLevelType.DAILY_PREMIUM_HARD:
                return "Hard";
            case DailyLevelType.DAILY_PREMIUM_INSANE:
                return "Insane";
            default:
                return "Normal";
        }
    }

    public bool HasDailyLevelData(DailyLevelType type) {
        // Premium data is never reported as held, so callers always fetch it again.
        if(IsDailyLevelPremium(type)) {
            return false;
        }

        if(dailyLvlData.ContainsKey(type)) {
            // True only when the stored stamp equals today's day of year; for example, data stored
            // on day 40 and checked on day 41 gives -1, which is false.
            int dayDifference = dailyLvlDayNumber - DateTime.Now.DayOfYear;
            if(dayDifference == 0) {
                return true;
            }
        }

        return false;
    }

    public bool IsDailyLevelPremium(DailyLevelType type) {
        return (type == DailyLevelType.DAILY_PREMIUM_NORMAL || type == DailyLevelType.DAILY_PREMIUM_HARD || type == DailyLevelType.DAILY_PREMIUM_INSANE);
    }

    public bool IsCurrentDailyLevelPremium() {
        return IsDailyLevelPremium(dailyLvlType);
    }

    // =============================================================================
    // stats functions
    // =============================================================================
    public int GetAllDailyStarted() {
        if(gstats == null) {
            return 0;
        }

        // The sum of all six start counters, free and premium alike; it is 0 when no stats object
        // exists.
        return (gstats.freeNormalStarted + gstats.freeHardStarted + gstats.freeInsaneStarted + gstats.premiumNormalStarted + gstats.premiumHardStarted + gstats.premiumInsaneStarted);
    }

    public int GetAllDailyCompleted() {
        if(gstats == null) {
            return 0;
        }

        return (gstats.freeNormalCompleted + gstats.freeHardCompleted + gstats.freeInsaneCompleted + gstats.premiumNormalCompleted + gstats.premiumHardCompleted + gstats.premiumInsaneCompleted);
    }

    public int GetDailyCompleted(DailyLevelType type) {
        // Maps a type to its completion counter; unknown types return 0.
        switch(type) {
            case DailyLevelType.DAILY_FREE_NORMAL: 
                return gstats.freeNormalCompleted;
            case DailyLevelType.DAILY_FREE_HARD:
                return gstats.freeHardCompleted;
            case DailyLevelType.DAILY_FREE_INSANE:
                return gstats.freeInsaneCompleted;
            case DailyLevelType.DAILY_PREMIUM_NORMAL:
                return gstats.premiumNormalCompleted;
            case DailyLevelType.DAILY_PREMIUM_HARD:
                return gstats.premiumHardCompleted;
            case DailyLevelType.DAILY_PREMIUM_INSANE:
                return gstats.premiumInsaneCompleted;
            default:
                return 0;
        }
    }

    public int GetAllStoryStarted() {
        int total = 0;

        if(gstats == null) {
            return total;
        }

        // Adds up the per-level start counters over every index.
        for (int i = 0; i < gstats.storyStarted.Length; i++) {
            total += gstats.storyStarted[i];
        }

        return total;
    }
    
    public int GetAllStoryCompleted() {
        int total = 0;
        
        if(gstats == null) {
            return total;
        }
        
        for (int i = 0; i < gstats.storyCompleted.Length; i++) {
            total += gstats.storyCompleted[i];
        }
        
        return total;
    }

    public int GetAllStoryProgress() {
        int total = 0;

        if(gstats == null) {
            return total;
        }

        // Counts completion flags in gdata rather than the stats counters, so repeated completions
        // of one level add nothing; this is the value used by podium ranking and the special
        // offer.
        for (int i = 0; i < gdata.levelCompleted.Length; i++) {
            if(gdata.levelCompleted[i]) {
                total++;
            }
        }

        return total;
    }

    public String GetStatsString(StatsReason reason) {
        // Builds a query string; ver, lng and rsn are always present, and the other fields appear
        // only when the matching object exists.
        String stats = "ver=" + appVersionString + "&lng=" + Application.systemLanguage.ToString().ToLowerInvariant();
        
        switch(reason) {
            case StatsReason.LOGIN:
                stats = stats + "&rsn=login";
                break;
            case StatsReason.STORY_PROGRESS:
                stats = stats + "&rsn=story";
                break;
            case StatsReason.DAILY_PROGRESS:
                stats = stats + "&rsn=daily";
                break;
            case StatsReason.SPECIAL_OFFER_CLICKED:
                stats = stats + "&rsn=offer";
                break;
            case StatsReason.OTHER:
            default:
                stats = stats + "&rsn=other";
                break;
        }

        if(gstats != null) {
            stats = stats + "&guid=" + gstats.guid;

            stats = stats + "&dls=" + GetAllDailyStarted();
            stats = stats + "&dlc=" + GetAllDailyCompleted();
            
            stats = stats + "&sls=" + GetAllStoryStarted();
            stats = stats + "&slc=" + GetAllStoryCompleted();
            
            stats = stats + "&slp=" + GetAllStoryProgress();

            stats = stats + "&lpp=" + GetLevelPackPurchasedCount();

            stats = stats + "&spp=" + GetSupportPurchasedCount();

            stats = stats + "&rtn=" + gstats.variousValue3.ToString();

            // Packs the camera flag and zoom into one number: the top-down flag plus 10 times
            // (zoom + 1). For example, zoom 0 with a top-down camera gives 11, and zoom 2 with the
            // normal camera gives 30.
            int camZoom = gstats.variousValue4 + (10 * (GetZoomLevel() + 1));
            stats = stats + "&cam=" + camZoom.ToString();
        }

        if(gdata != null) {
            stats = stats + "&steps=" + gdata.stepsTaken;
        }
        
        return stats;
    }

    // =============================================================================
    // player data functions
    // =============================================================================
    public int GetPlayerSkin() {
        if(gstats == null) {
            return 0;
        }
        
        // The skin is kept in variousValue2 and defaults to 0; SetPlayerSkin below does not save.
        return gstats.variousValue2;
    }

    public void SetPlayerSkin(int skin) {
        if(gstats != null) {
            gstats.variousValue2 = skin;
        }
    }

    // =============================================================================
    // special offer functions
    // =============================================================================
    public bool IsSpecialOfferAvailable() {
        if(gdata == null || gstats == null) {
            return false;
        }

        // The offer needs at least 55 completed levels and neither of the first two packs bought.
        if(GetAllStoryProgress() >= 55 && !IsLevelPackPurchased(0) && !IsLevelPackPurchased(1)) {
            if(specialOfferRoll < 0) {
                // Random.Range with integer bounds excludes the upper value, giving 0 to 99; the
                // roll is static, so it is made once per run and stays the same.
                specialOfferRoll = UnityEngine.Random.Range(0, 100);
            }
            
            // Rolls from 70 to 99 show the offer, a 30 percent chance per run.
            if(specialOfferRoll >= 70) {
                Debug.Log("Special Offer active!");
                return true;
            }
        }

        return false;
    }

    // =============================================================================
    // monobehaviour functions
    // =============================================================================
	void Awake() {
		// case: first object
		if (gstate == null) {
			// Keeps this object alive across scene loads so that the singleton persists.
			DontDestroyOnLoad (this);
			gstate = this;
		}

		// case: not first object
		else if (gstate != this) {
			// Removes only this component, not its GameObject.
			Destroy (this);
		}

        // Runs for every instance, including a duplicate just scheduled for destruction, which
        // loads its own copy of the files.
        InitializeGameData();
	}

    void OnApplicationQuit() {
        SaveGameData();
    }

    void OnApplicationPause(bool pauseStatus) {
        // Saves when the app goes to the background, not when it resumes.
        if(pauseStatus) {
            SaveGameData();
        }
    }
}
