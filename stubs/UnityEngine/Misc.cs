// Stand-in of the Unity engine for running the game's scripts without the engine: camera, renderer, animator, audio, Java calls.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int pixelHeight => Screen.height;

        // The first enabled camera on an active scene object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.objects)
                {
                    if (go.tag != "MainCamera" || !go.Live) continue;
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName) => Engine.Print("[anim] " + name + ": " + stateName);
    }

    public class Texture2D : Object
    {
    }

    public class AudioClip : Object
    {
        // A blank named clip (the host gives the game its sound effects this way).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    // Prints what would be heard: "[sound] clip", "[sound] stop clip", "[sound] pause clip".
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            Engine.Print("[sound] " + clip.name);
        }

        public void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            Engine.Print("[sound] stop " + clip.name);
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            Engine.Print("[sound] pause " + clip.name);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) Engine.Print("[sound] " + clip.name);
        }
    }

    // Java objects through the engine's Android bridge: each call is printed, e.g.
    // "[java] new android.content.Intent()", "[java] intent.putExtra("EXTRA_TEXT", "hi")".
    public class AndroidJavaObject
    {
        internal readonly string label;

        internal AndroidJavaObject(string label, bool _) { this.label = label; }

        public AndroidJavaObject(string className, params object[] args)
        {
            string simple = className.Substring(className.LastIndexOf('.') + 1);
            label = char.ToLowerInvariant(simple[0]) + simple.Substring(1);
            Engine.Print("[java] new " + className + "(" + Args(args) + ")");
        }

        internal static string Args(object[] args) => string.Join(", ", (args ?? new object[0]).Select(a =>
            a == null ? "null" : a is string s ? "\"" + s + "\"" : a is AndroidJavaObject o ? o.label : a.ToString()));

        // An object-typed result stands for a new Java object named after the method or field.
        internal static T Result<T>(string name) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name, true) : default;

        public void Call(string methodName, params object[] args) => Engine.Print("[java] " + label + "." + methodName + "(" + Args(args) + ")");

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return Result<T>(methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Engine.Print("[java] " + label + "." + methodName + "(" + Args(args) + ")");
            return Result<T>(methodName);
        }

        // Not printed (nothing happens); a string constant gives its field's name.
        public T GetStatic<T>(string fieldName) => typeof(T) == typeof(string) ? (T)(object)fieldName : Result<T>(fieldName);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
