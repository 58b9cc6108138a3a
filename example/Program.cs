using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the engine's part. Registers the game's scenes and prefabs, loads Splash and runs
/// the player's commands from standard input, one a line (see Commands).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Application.version = "1.0.0";
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(StringValues.Scene.SCENE_SPLASH);
        Engine.Step();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            Console.WriteLine("> " + line);
            try
            {
                Commands.Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }
}
