using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using UnityEngine.UI;


/// <summary>
/// Serializable so it can be written whole to the save file; any renamed or removed field changes
/// that stored form.
/// </summary>
[System.Serializable]
class PersistentGameData{
    public bool musicEnabled;
    public bool soundEnabled;
    public bool fastAnimations;
    public bool maxZoomEnabled;
    public int zoomLevel;
    public int levelPage;
    public int levelIndex;
    public int levelCount;
    /// <summary>
    /// Indexed by level number, so these arrays should hold levelCount entries.
    /// </summary>
    public bool[] levelPurchased;
    public bool[] levelAvailable;
    public bool[] levelCompleted;
    public bool[] achiCompleted;
    public bool[] purchasedLevelPack;
    public int stepsTaken;
}

/// <summary>
/// Serializable for saving; counters are plain ints that only grow as levels start or finish.
/// </summary>
[System.Serializable]
class PersistentGameStats {
    public string guid;
    public int freeNormalCompleted;	//Completed levels
    public int freeHardCompleted;
    public int freeInsaneCompleted;
    public int freeNormalStarted;	//Started levels, completed or not
    public int freeHardStarted;
    public int freeInsaneStarted;
    public int premiumNormalStarted;
    public int premiumHardStarted;
    public int premiumInsaneStarted;
    public int premiumNormalCompleted;
    public int premiumHardCompleted;
    public int premiumInsaneCompleted;
    /// <summary>
    /// Ints rather than bools, one slot per story level.
    /// </summary>
    public int[] storyStarted;	//True/false array of which story levels are started.
    public int[] storyCompleted;	//True/false array of which story levels are completed.
    public int variousValue1; //Various stats without specific value
    public int variousValue2;
    public int variousValue3;
    public int variousValue4;
}
