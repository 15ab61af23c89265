// Stand-in of the Facebook SDK for running the game's scripts without the SDK: nothing is sent anywhere.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        static FB() { Engine.Cleared += () => IsInitialized = false; }

        public static bool IsInitialized { get; private set; }

        // The game's InitDelegate lives in the game's own assembly, so the callback is taken as an Action.
        public static void Init(Action onInitComplete)
        {
            Engine.Print("[facebook] init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Engine.Print("[facebook] activate app");
    }

    public interface IFacebook { }

    public interface IFacebookCallbackHandler { }

    public sealed class AccessToken { }
}
