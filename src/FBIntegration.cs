using UnityEngine;
using Facebook.Unity;

/// <summary> Facebook Integration Class </summary>
public class FBIntegration : MonoBehaviour
{
    /// <summary>
    /// The field is declared but never assigned.
    /// </summary>
    private static InitDelegate initCallback;
    /// <summary> Instance handle. </summary>
    public static FBIntegration instance;

    private bool isInitialized;

    /// <summary>
    /// Called when the script is being loaded.
    /// </summary>
    private void Awake()
    {
        // Only the first instance survives scene loads. Later copies remove this component and
        // return before any SDK call.
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
            return;
        }

        // The flag is set only in the Init callback. When the SDK was already initialized, pause
        // events stay ignored.
        isInitialized = false;

        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            // ActivateApp is sent only after Init has completed.
            FB.Init(() =>
            {
                isInitialized = true;
                FB.ActivateApp();
            });
        }
    }

    /// <summary>
    /// Called when the application is paused or unpaused.
    /// </summary>
    /// <param name="pauseStatus"> The pause status. </param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Resume events before Init has finished are dropped.
        if (!isInitialized)
        {
            return;
        }

        // Check the pauseStatus to see if we are in the foreground or background
        if (!pauseStatus)
        {
            //app resume
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(() =>
                {
                    FB.ActivateApp();
                });
            }
        }
    }
}
