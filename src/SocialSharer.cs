using UnityEngine;

/// <summary>
/// Shares a text through the platform's share sheet: an ACTION_SEND text intent started through
/// a chooser from the current activity.
/// </summary>
public static class SocialSharer
{
	//Shares the game's title and store link
	public static void ShareText()
	{
		ShareText("Cubiscape", "https://play.google.com/store/apps/details?id=cz.fentalor.escapethecube&utm=gameshare");
	}

	public static void ShareText(string title, string text)
	{
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
		intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		intent.Call<AndroidJavaObject>("setType", "text/plain");
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), title);
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

		AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, title);
		activity.Call("startActivity", chooser);
	}
}
