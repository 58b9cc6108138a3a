using System;
using System.IO;
using ServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game started as the program starts it: the server stand-in on a free loopback port reached through
/// GAME_SERVER_URL, fresh PlayerPrefs, the example's scenes and prefabs, Splash first. Standard output (the
/// game's logs) is captured in Log. One server serves the whole run; each game logs in as a new user.
/// </summary>
public sealed class Game : IDisposable
{
    private static GameServer server;

    public readonly StringWriter Log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    private readonly string prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

    public Game(bool withServer = true)
    {
        server = server ?? GameServer.Start(0);
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", withServer ? server.BaseUrl : "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefsPath);
        Console.SetOut(Log);

        LobbyUI.NeedUpdateUserInfo = false;
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(StringValues.Scene.SCENE_SPLASH);
        Engine.Step();
    }

    public static GameServer Server { get { return server; } }

    /// <summary>Runs frames until the condition holds; false when maxSeconds of game time pass first.</summary>
    public bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
    {
        for (int frame = 0; frame < maxSeconds * 60; frame++)
        {
            if (condition())
            {
                return true;
            }
            Engine.Step();
        }
        return condition();
    }

    /// <summary>Starts up and waits for the lobby to show its chapter card.</summary>
    public Game ToLobby()
    {
        Assert.True(RunUntil(() => Engine.SceneName == "Lobby" && LobbyChapterUI.Instance != null && Text("recordText") != null), Screen);
        Engine.Run(1f);
        return this;
    }

    /// <summary>From the lobby, plays the selected chapter and waits until the stage can start.</summary>
    public Game ToStage()
    {
        Do("click LobbyChapterUI.OnClickPlay");
        Assert.True(RunUntil(() => InGameUI.Instance != null && InGameUI.Instance.IsReadyToPlay), Screen);
        return this;
    }

    /// <summary>Runs a player's command line, as the example reads it.</summary>
    public Game Do(string command)
    {
        Commands.Run(command);
        return this;
    }

    public string Screen { get { return Commands.Screen(); } }

    /// <summary>The text of the first active object with this name, or null.</summary>
    public string Text(string objectName)
    {
        foreach (var obj in Engine.Objects)
        {
            if (obj.name == objectName && obj.activeInHierarchy && Commands.TextOf(obj) != null)
            {
                return Commands.TextOf(obj);
            }
        }
        return null;
    }

    /// <summary>Whether an object with this name is active in the scene.</summary>
    public bool Shown(string objectName)
    {
        foreach (var obj in Engine.Objects)
        {
            if (obj.name == objectName && obj.activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }

    public void Dispose()
    {
        Engine.Reset();
        Time.timeScale = 1f;
        Console.SetOut(console);
        File.Delete(prefsPath);
    }
}
