// Stand-in of the Unity engine for running the game's scripts without the engine: UI components (nothing is drawn).
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Image : Behaviour
    {
    }
}
