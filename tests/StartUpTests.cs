using UnityEngine;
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
            Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString(StringValues.Preference.USER_ID, "")));
        }
    }
}
