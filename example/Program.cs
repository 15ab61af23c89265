// The host: starts the game as the engine would and hands it typed commands, one a line.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary> Game time run after each command. </summary>
    public const float CommandSeconds = 3f;

    /// <summary>
    /// Set by "touch" and cleared by "release"; while it is set, every frame that Frame runs
    /// reports a Stationary touch at finger, so a held finger lasts through the following waits.
    /// </summary>
    static bool fingerDown;
    /// <summary>
    /// Position of the last touch sent by Touch, including Ended ones; "release" ends the touch
    /// here, whatever numbers it is given.
    /// </summary>
    static Vector2 finger;

    public static void Main()
    {
        // The scene builders must be registered and MainMenu requested before any frame runs.
        Scenes.Start();
        // The first three seconds run before any input is read, so the menu has started and its
        // early timers have fired when the first command arrives.
        Engine.Run(CommandSeconds);
        string line;
        // HasQuit is tested before ReadLine, so no further line is read once the game or a "quit"
        // command has quit; end of input also ends the loop.
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            // "quit" is compared after trimming and never reaches Run, so it runs no game time.
            if (line.Trim() == "quit")
                Engine.Quit();
            else if (!Run(line))
                Engine.Print("unknown command: " + line);
        }
        // When input runs out without a quit, the behaviours still get OnApplicationQuit, exactly
        // once, because Engine.Quit ignores a second call.
        if (!Engine.HasQuit)
            Engine.Quit();
    }

    /// <summary> Runs one command and then 3 s of game time; false for a command it does not know. </summary>
    public static bool Run(string line)
    {
        // Only spaces separate words, and runs of them give no empty words; a tab stays inside a
        // word.
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // A blank line is a known command that does nothing and runs no game time.
        if (words.Length == 0)
            return true;
        // Every word after the command is parsed with the invariant culture, and one that does not
        // parse becomes 0: "tap a 5" taps at (0, 5).
        float[] numbers = words.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f).ToArray();
        switch (words[0])
        {
            // Began and Ended each take a frame of their own at the same point, then the usual
            // three seconds follow.
            case "tap":
                Touch(TouchPhase.Began, numbers[0], numbers[1]);
                Touch(TouchPhase.Ended, numbers[0], numbers[1]);
                break;
            // swipe x1 y1 x2 y2: Began at the first point, then Moved and Ended at the second, one
            // frame each.
            case "swipe":
                Touch(TouchPhase.Began, numbers[0], numbers[1]);
                Touch(TouchPhase.Moved, numbers[2], numbers[3]);
                Touch(TouchPhase.Ended, numbers[2], numbers[3]);
                break;
            case "touch":
                // fingerDown is set only after the Began frame, so the Stationary touches start
                // with the frames of the Advance that follows.
                Touch(TouchPhase.Began, numbers[0], numbers[1]);
                fingerDown = true;
                break;
            case "move":
                Touch(TouchPhase.Moved, numbers[0], numbers[1]);
                break;
            case "release":
                Touch(TouchPhase.Ended, finger.x, finger.y);
                fingerDown = false;
                break;
            // The key release is queued for one frame, and Frame (not Touch) runs that frame, so a
            // held finger stays Stationary during it.
            case "back":
                Engine.KeyUp(KeyCode.Escape);
                Frame();
                break;
            case "press":
                // Only the second word becomes the argument; any later words are ignored.
                if (!Press(words[1], words.Length > 2 ? words[2] : null))
                    Engine.Print("nothing active has " + words[1]);
                break;
            case "wait":
                // The command's own three seconds still follow: "wait 2" runs 120 + 180 = 300
                // frames.
                Advance(numbers[0]);
                break;
            case "pause":
                // This only sends OnApplicationPause to the behaviours; frames go on running,
                // including this command's three seconds.
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            case "offline":
                // Only the reachability value changes; scripts see it when they read it.
                Application.internetReachability = NetworkReachability.NotReachable;
                break;
            case "online":
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "show":
                Show();
                // Returning before Advance means printing the state spends no game time.
                return true;
            default:
                return false;
        }
        Advance(CommandSeconds);
        return true;
    }

    /// <summary>
    /// Exactly one frame is run with this single touch as the frame's input.
    /// </summary>
    static void Touch(TouchPhase phase, float x, float y)
    {
        Vector2 at = new Vector2(x, y);
        Engine.SetTouches(new Touch(phase, at));
        // finger follows every touch, including an Ended one, so a later "release" uses the end
        // point of a swipe.
        finger = at;
        Engine.Frame();
    }

    static void Frame()
    {
        if (fingerDown)
            Engine.SetTouches(new Touch(TouchPhase.Stationary, finger));
        Engine.Frame();
    }

    static void Advance(float seconds)
    {
        // The frame count is rounded from seconds * 60 and is not accumulated: 0.01 s gives 1
        // frame (0.6), 0.005 s gives none (0.3), and a negative time gives none; the loop also
        // stops as soon as the game quits.
        for (int i = 0; i < (int)Math.Round(seconds * 60f) && !Engine.HasQuit; i++)
            Frame();
    }

    /// <summary> The game's store is not here: nothing pressed in the host may buy. </summary>
    static readonly string[] Purchases = { "PurchaseLevelPack", "PurchaseSupport", "EnableAllLevels" };

    /// <summary> Calls public method NAME, as its button would, on the first active component that has it. </summary>
    public static bool Press(string name, string arg)
    {
        // A purchase name counts as handled, so the caller prints no "nothing active has" message.
        if (Purchases.Contains(name))
        {
            Engine.Print("nothing can be bought here: " + name);
            return true;
        }
        var objects = Engine.Objects().Where(o => o.activeInHierarchy);
        // Scene objects are tried before the kept ones, each group in creation order, so a scene
        // component wins over a kept one that has a method of the same name.
        foreach (GameObject go in objects.Where(o => !Scenes.Kept.Contains(o)).Concat(objects.Where(Scenes.Kept.Contains)))
        {
            // Children are listed and then filtered down to go itself, so only go's own components
            // are tried here; a child is tried when the loop reaches it as an object of its own.
            foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.gameObject == go))
            {
                // GetMethods gives only public methods, static ones included; the parameter count
                // must be 0 without an argument and 1 with one, methods that MonoBehaviour itself
                // declares never match, and among overloads the first match found wins.
                MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == name &&
                    x.DeclaringType != typeof(MonoBehaviour) && x.GetParameters().Length == (arg == null ? 0 : 1));
                // A disabled component is passed over even when it has the method, and the search
                // goes on.
                if (m == null || !c.enabled)
                    continue;
                try
                {
                    // The argument is converted to the parameter's type: "press SetLevel 3" passes
                    // the int 3. A word that cannot be converted throws here and is printed below
                    // like an exception from the method itself.
                    object[] args = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
                    m.Invoke(c, args);
                }
                catch (Exception e)
                {
                    // As the engine does with a button's handler: printed, and the host goes on.
                    Exception cause = e is TargetInvocationException ? e.InnerException : e;
                    Engine.Print("[exception] press " + name + ": " + cause.GetType().Name + ": " + cause.Message);
                }
                // The press ends at the first matching component, even when its call threw, so at
                // most one method is ever called.
                return true;
            }
        }
        return false;
    }

    /// <summary> The scene's name and each active object: name, position, text or button state. </summary>
    public static void Show()
    {
        Engine.Print("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        foreach (GameObject go in Engine.Objects().Where(o => o.activeInHierarchy))
        {
            string line = "  " + go.name;
            Vector3 p = go.transform.position;
            // The position is left out at the origin; otherwise it is printed with at most two
            // decimals, as in " (1.5, -2, 0)".
            if (p.x != 0 || p.y != 0 || p.z != 0)
                line += string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##}, {2:0.##})", p.x, p.y, p.z);
            Text text = go.GetComponent<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
                line += " \"" + text.text.Replace("\n", "\\n") + "\"";
            Button button = go.GetComponent<Button>();
            if (button != null)
                line += button.interactable ? " [enabled]" : " [disabled]";
            Image image = go.GetComponent<Image>();
            // Only an Image that is present and disabled is marked; an object without an Image
            // gets no mark.
            if (image != null && !image.enabled)
                line += " [hidden]";
            Engine.Print(line);
        }
    }
}
