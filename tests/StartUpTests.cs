/*
 * Drives the game's start-up from the splash scene through an in-process Game harness and checks
 * the screen text and saved player preferences. The cases cover a normal start into the lobby, a
 * missing server, each version status set through an environment variable, and a second launch
 * that reuses what the first one saved.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartUpTests
{
    [Fact]
    public void StartUpReachesTheLobbyWithTheUsersChapterCard()
    {
        using (var game = new Game().ToLobby())
        {
            Assert.Equal("1. Candy Hill", game.Text("titleText"));
            Assert.Equal("BEST RECORD 1/3", game.Text("recordText"));
            Assert.Equal("5,000", game.Text("valueText"));
            // The first start must have created and stored a user id.
            Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString(StringValues.Preference.USER_ID, "")));
        }
    }

    [Fact]
    public void WithNoServerTheSplashAsksForNetwork()
    {
        using (var game = new Game(withServer: false))
        {
            // Assert.True shows game.Screen as its failure message, so a timeout reports what was
            // on screen.
            Assert.True(game.RunUntil(() => game.Text("guideText") == "You need network to go to Candy World.", 5f), game.Screen);
            // The extra wait checks that the splash does not move on after showing the message.
            game.Do("wait 2");
            Assert.Equal("Splash", Engine.SceneName);
        }
    }

    [Theory]
    [InlineData("1", "Need update to new version.", "Update", null)]
    [InlineData("2", "New update available.", "Update", "Close")]
    [InlineData("3", "Candy World is under construction.", null, null)]
    public void VersionStatusShowsItsMessageAndStaysOnTheSplash(string status, string message, string button, string close)
    {
        // Set before the Game is created; the finally block clears it so later tests start with no
        // status.
        Environment.SetEnvironmentVariable("GAME_VERSION_STATUS", status);
        try
        {
            using (var game = new Game())
            {
                Assert.True(game.RunUntil(() => game.Text("messageText") == message, 5f), game.Screen);
                Assert.Equal(button, game.Text("button1Text"));
                Assert.Equal(close, game.Text("button2Text"));
                game.Do("wait 2");
                Assert.Equal("Splash", Engine.SceneName);
                // Status 2 has a Close button and lets play continue to the lobby. Status 1 offers
                // only Update, which should log the store link. Status 3 has no buttons, so
                // nothing is clicked.
                if (close != null)
                {
                    game.Do("click MessagePopup.OnClickButton2");
                    game.ToLobby();
                }
                else if (button != null)
                {
                    game.Do("click MessagePopup.OnClickButton1");
                    Assert.Contains("[url] market://details?id=com.example.bouncecandyblast", game.Log.ToString());
                }
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_VERSION_STATUS", null);
        }
    }

    [Fact]
    public void ASecondStartUsesTheSavedSpecAndTheSavedUser()
    {
        using (var game = new Game().ToLobby())
        {
            string uid = PlayerPrefs.GetString(StringValues.Preference.USER_ID, "");
            string spec = PlayerPrefs.GetString(StringValues.Preference.PREF_SPEC_DATA, "");
            Assert.Contains("Candy Hill", spec);
            // The renamed chapter appears after restart only if the saved spec is read back.
            PlayerPrefs.SetString(StringValues.Preference.PREF_SPEC_DATA, spec.Replace("Candy Hill", "Saved Hill"));
            PlayerPrefs.Save();

            // Resetting the engine and reloading the splash acts as a second launch, while
            // PlayerPrefs keeps its values.
            Engine.Reset();
            SceneManager.LoadScene(StringValues.Scene.SCENE_SPLASH);
            game.ToLobby();

            Assert.Equal("1. Saved Hill", game.Text("titleText"));
            Assert.Equal("5,000", game.Text("valueText"));
            Assert.Equal(uid, PlayerPrefs.GetString(StringValues.Preference.USER_ID, ""));
        }
    }
}
