// Each test starts from a cleared world: a fresh engine, an empty save folder and the game's
// static state as a new process has it. The level server runs on a loopback port when a test starts it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    static readonly int Port;
    static HttpListener server;

    /// <summary> Every line the game printed, and what the level server printed. </summary>
    protected readonly List<string> Output = new List<string>();
    protected readonly StringWriter ServerLog = new StringWriter();
    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    static World()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Read once by LevelDownloader, so it is set before any test touches the game.
        Environment.SetEnvironmentVariable("LEVEL_SERVER", "http://127.0.0.1:" + Port);
    }

    protected World()
    {
        Directory.CreateDirectory(SaveFolder);
        Engine.Print = Output.Add;
        NewProcess();
    }

    /// <summary> The engine and the game's statics as a new process of the app has them. </summary>
    void NewProcess()
    {
        Engine.Reset();
        Application.persistentDataPath = SaveFolder;
        GameState.sessionStatsSent = false;
        SetStatic(typeof(GameState), "specialOfferRoll", -1);
        SetStatic(typeof(GameLoop), "bSpecialOfferHomeCalled", false);
        SetStatic(typeof(LevelDownloader), "statsSenderRunning", false);
        LevelDownloader.premiumNormalPoolSize = 50000;
        LevelDownloader.premiumHardPoolSize = 100000;
        LevelDownloader.premiumInsanePoolSize = 1100;
    }

    static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary> Starts the level server on the folder given (the shipped one by default). </summary>
    protected void StartServer(string folder = null)
    {
        StopServer();
        server = LevelServer.Start(Port, folder ?? LevelServer.DefaultFolder, ServerLog);
    }

    protected static void StopServer()
    {
        if (server != null)
            server.Close();
        server = null;
    }

    /// <summary> The host's start: the kept objects, MainMenu, then 3 s of game time. </summary>
    protected void Start()
    {
        Scenes.Start();
        Engine.Run(Host.CommandSeconds);
    }

    /// <summary> A new start of the app on the same save folder, as after a quit. </summary>
    protected void Restart()
    {
        Engine.Quit();
        NewProcess();
        Start();
    }

    protected void Run(params string[] commands)
    {
        foreach (string command in commands)
            Assert.True(Host.Run(command), command);
    }

    /// <summary> Plays story level N from the level menu, past its opening message. </summary>
    protected void PlayLevel(int level)
    {
        Run("press MainMenuPlay", "press LevelWindowClick " + level, "press LevelMenuPlay");
    }

    /// <summary> Plays level data as a daily level of that type; seed 1 gives no nag panel, seed 5 gives one. </summary>
    protected static void PlayDaily(string data, DailyLevelType type = DailyLevelType.DAILY_FREE_NORMAL, int seed = 1)
    {
        GameState.gstate.SetDailyLevelData(type, data);
        GameState.gstate.ActivateDailyLevel(type);
        UnityEngine.Random.InitState(seed);
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameWorld");
        Engine.Run(Host.CommandSeconds);
    }

    /// <summary> Story levels FIRST to LAST done, as the game records a win. </summary>
    protected static void Complete(int first, int last)
    {
        for (int n = first; n <= last; n++)
        {
            GameState.gstate.SetCurrentLevel(n);
            GameState.gstate.CompleteCurrentLevel();
        }
    }

    /// <summary> Grid x and z of the shown object. </summary>
    protected static string At(string name)
    {
        Vector3 p = Find(name).transform.position;
        return (int)Math.Round(p.x) + " " + (int)Math.Round(p.z);
    }

    protected static GameObject Find(string name)
    {
        return Engine.Objects().LastOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    protected static bool Shown(string name)
    {
        return Find(name) != null;
    }

    protected static string TextOf(string name)
    {
        return Find(name).GetComponent<Text>().text;
    }

    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    protected static T Component<T>() where T : Component
    {
        return Engine.Objects().Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public void Dispose()
    {
        StopServer();
        Engine.Reset();
        Engine.Print = Console.WriteLine;
        Directory.Delete(SaveFolder, true);
    }
}
