/// <summary>
/// Names and count of the achievements listed in AchievementName.
/// </summary>
public static class Achievements
{
	//ACHI_LAST equals the count of the achievements before it
	public static int GetAchievementCount()
	{
		return (int)AchievementName.ACHI_LAST;
	}

	//A short title from the name: ACHI_DO_10_STEPS gives "Do 10 steps", ACHI_COMPLETE_LEVEL_11
	//gives "Complete level 11"
	public static string GetAchievementTitle(AchievementName name)
	{
		string title = name.ToString().Replace("ACHI_", "").Replace('_', ' ').ToLowerInvariant();
		return char.ToUpperInvariant(title[0]) + title.Substring(1);
	}
}
