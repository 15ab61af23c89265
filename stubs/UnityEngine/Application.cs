// Stand-in of the Unity engine for running the game's scripts without the engine: application, log, scenes, analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage { English }

    public static class Application
    {
        static string dataPath;

        // Settable by the host and the tests; by default a folder under the user's home. Created on use.
        public static string persistentDataPath
        {
            get
            {
                string path = dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "puzzle-game");
                Directory.CreateDirectory(path);
                return path;
            }
            set => dataPath = value;
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void OpenURL(string url) => Engine.Print("[url] " + url);

        // Sends OnApplicationQuit and marks that the app quit (Engine.HasQuit): the host ends.
        public static void Quit() => Engine.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print("[log] " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    // The load takes effect at the end of the frame (Engine.Frame).
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;

        public static Scene GetActiveScene() => new Scene(Engine.sceneName);
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) => Engine.Print("[analytics] " + customEventName);

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
            => Engine.Print("[analytics] " + customEventName + " {" + string.Join(",", eventData.Select(p => p.Key + "=" + p.Value)) + "}");
    }
}
