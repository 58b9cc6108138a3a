/*
 * Plays stages from the lobby and checks what follows a loss, a stage clear and a chapter clear,
 * and how the pause popup behaves. Each test seeds UnityEngine.Random, starts play with a touch,
 * uses invincibility to control when a run ends, and reads the outcome through shown objects,
 * texts, the log and the user the server stored.
 */
using System;
using System.Linq;
using Dorteria;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class ResultTests
{
    [Fact]
    public void BallHitWithoutShieldShowsGameOverAndAHeartContinuesUnderAShield()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            // The fixed seed makes the first run end with a ball hitting the shooter within 10
            // seconds.
            Random.InitState(1);
            game.Do("touch began 0");
            Assert.True(game.RunUntil(() => game.Shown("GameOverPopup(Clone)"), 10f));
            Assert.True(game.Shown("dieFx"));
            // The continue countdown starts at 9 and drops one per second, showing 7 after 2.1
            // seconds; with hearts owned, the use option is offered rather than the buy one.
            Assert.Equal("9", game.Text("countText"));
            Assert.True(game.Shown("extraLifeUseObj"));
            Assert.False(game.Shown("extraLifeBuyObj"));
            game.Do("wait 2.1");
            Assert.Equal("7", game.Text("countText"));

            // Spending a heart closes the popup, leaves 2 of 3 hearts and brings the shooter back;
            // the next touch starts under a shield that outlasts the following 2 seconds.
            game.Do("click GameOverPopup.OnClickRetryHeart");
            game.Do("wait 0.5");
            Assert.False(game.Shown("GameOverPopup(Clone)"));
            Assert.Equal("2", game.Text("heartText"));
            Assert.True(game.Shown("shooterBody"));
            game.Do("touch began 0");
            Assert.True(game.Shown("shieldObj"));
            game.Do("wait 2");
            Assert.False(game.Shown("GameOverPopup(Clone)"));
        }
    }

    [Fact]
    public void AnUnpaidHeartPurchaseGrantsNothingAndAnAdContinues()
    {
        using (var game = new Game().ToLobby())
        {
            // Saving this result through the server leaves 0 hearts, so the popup must offer
            // buying.
            NetworkManager.Instance.SaveGameResult(0, 0, 3, (state, user) => { });
            Assert.True(game.RunUntil(() => DataManager.Instance.UserData.heart == 0, 1f));
            game.ToStage();
            Random.InitState(1);
            game.Do("touch began 0");
            Assert.True(game.RunUntil(() => game.Shown("GameOverPopup(Clone)"), 10f));
            Assert.True(game.Shown("extraLifeBuyObj"));
            Assert.False(game.Shown("extraLifeUseObj"));
            game.Do("wait 1.1");
            Assert.Equal("8", game.Text("countText"));

            // The purchase is logged as not paid, no heart is added, and the countdown keeps
            // running: 8 at 1.1 seconds and 7 at 2.1.
            game.Do("click GameOverPopup.OnClickBuyHeart");
            Assert.Contains("[billing] heart_5 not paid", game.Log.ToString());
            Assert.Equal("0", game.Text("heartText"));
            game.Do("wait 1");
            Assert.Equal("7", game.Text("countText"));

            // Late in the countdown, the ad continue plays exactly one rewarded video and no
            // result panel appears.
            game.Do("wait 6.9");
            int mark = Play.Mark(game);
            game.Do("click GameOverPopup.OnClickRetryAd");
            Assert.Equal(1, Play.Lines(game, "[ad] rewarded video shown", mark));
            game.Do("wait 0.15");
            Assert.False(game.Shown("resultObj"));
            game.Do("wait 0.5");
            Assert.False(game.Shown("GameOverPopup(Clone)"));
            // The ad continue uses no heart, and play restarts under a shield.
            Assert.Equal("0", game.Text("heartText"));
            game.Do("touch began 0");
            Assert.True(game.Shown("shieldObj"));
        }
    }

    [Fact]
    public void CountdownEndSavesTheResultThenDoubleBonusByAdAndHomeFetchesTheUserAgain()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(1);
            // Picking the coin ability and making the shooter invincible for 10 seconds lets coins
            // build up before the run ends.
            InGameManager.Instance.ReadyToNextPlay(new AbilityData(AbilityID.ability_COIN));
            game.Do("wait 0.5");
            game.Do("touch began 0");
            InGameManager.Instance.CurShooter.SetInvincible(10f);
            Assert.True(game.RunUntil(() => game.Shown("GameOverPopup(Clone)"), 30f));
            double bonus = InGameManager.Instance.UserBonusCoin;
            Assert.True(bonus > 0);
            // The ad bonus is half the bonus rounded up; for example, a bonus of 35 gives 18.
            double adBonus = Mathf.Ceil((float)bonus / 2f);

            // After 9.5 seconds the countdown gives way to the result, which is already saved as
            // stage 2 with 5000 plus the bonus in coins.
            game.Do("wait 9.5");
            Assert.False(game.Shown("retryObj"));
            Assert.True(game.Shown("resultObj"));
            Assert.Equal("10%", game.Text("userBonusCoinText"));
            Assert.Equal(Utils.FormatNumber(adBonus), game.Text("adBounsCoinText"));
            Assert.Equal(Utils.FormatNumber(bonus), game.Text("gainCoinText"));
            var saved = Play.ServerUser(game);
            Assert.Equal(2, saved.stage);
            Assert.Equal(5000 + bonus, saved.coin);

            // The ad button adds the ad bonus both on screen and on the server.
            game.Do("click GameOverPopup.OnClickBouns");
            game.Do("wait 1.5");
            Assert.False(game.Shown("resultBonusObj"));
            Assert.Equal(Utils.FormatNumber(bonus + adBonus), game.Text("gainCoinText"));
            Assert.Equal(5000 + bonus + adBonus, Play.ServerUser(game).coin);

            // Hearts set to 99 locally but shown as 3 in the lobby prove that going home refetches
            // the user info.
            DataManager.Instance.UserData.heart = 99;
            game.Do("click GameOverPopup.OnClickHome");
            Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby" && game.Text("extraHeartCountText") == "3", 3f), game.Screen);
            Assert.Equal(Utils.FormatNumber(5000 + bonus + adBonus), game.Text("valueText"));
        }
    }

    [Fact]
    public void GameClearAfterTheLastStageOpensTheNextChapterWithBonusAndAdDouble()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(1);
            // Clears stages 1 and 2, taking the first offered ability each time, then starts the
            // last stage.
            for (int stage = 1; stage <= 2; stage++)
            {
                game.Do("touch began 0");
                Play.ClearStage(game);
                game.Do("click StageClearPopup.OnClickSelect1");
                game.Do("wait 0.5");
            }
            game.Do("touch began 0");
            string serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            // The server address is broken while the last stage is played, so saving the clear
            // fails with the error message. The address is restored before OK is clicked, after
            // which the server holds chapter 2 stage 1.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Assert.True(Play.ChaseBoss(game, () => game.Shown("GameClearPopup(Clone)"), 30f), game.Screen);
            Assert.True(game.RunUntil(() => game.Text("messageText") == "Something went wrong. please try again.", 1f), game.Screen);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
            game.Do("click MessagePopup.OnClickButton1");
            double bonus = InGameManager.Instance.UserBonusCoin;
            double adBonus = Mathf.Ceil((float)bonus / 2f);
            Assert.True(bonus > 0);
            Assert.Equal(Utils.FormatNumber(bonus), game.Text("gainCoinText"));
            Assert.Equal("10%", game.Text("userBonusCoinText"));
            Assert.Equal(Utils.FormatNumber(adBonus), game.Text("adBounsCoinText"));
            var saved = Play.ServerUser(game);
            Assert.Equal(new[] { 2, 1 }, new[] { (int)saved.chapter, saved.stage });
            Assert.Equal(5000 + bonus, saved.coin);

            int mark = Play.Mark(game);
            game.Do("click GameClearPopup.OnClickBouns");
            game.Do("wait 1.5");
            // The ad doubles the bonus as in the game-over case, with exactly one video.
            Assert.Equal(1, Play.Lines(game, "[ad] rewarded video shown", mark));
            Assert.False(game.Shown("resultBonusObj"));
            Assert.Equal(Utils.FormatNumber(bonus + adBonus), game.Text("gainCoinText"));
            Assert.Equal(5000 + bonus + adBonus, Play.ServerUser(game).coin);

            game.Do("click GameClearPopup.OnClickHome");
            // Going home lands on chapter 2's card with the full coin total.
            Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby" && game.Text("titleText") == "2. Jelly River", 3f), game.Screen);
            Assert.Equal(Utils.FormatNumber(5000 + bonus + adBonus), game.Text("valueText"));
        }
    }

    [Fact]
    public void PauseStopsTimeShowsAbilitiesSwitchesSettingsResumesAndGoesHome()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(1);
            InGameManager.Instance.ReadyToNextPlay(new AbilityData(AbilityID.ability_PIERCE));
            game.Do("wait 0.5");
            game.Do("touch began 0");
            InGameManager.Instance.CurShooter.SetInvincible(30f);
            game.Do("wait 1.5");

            game.Do("click InGameUI.OnClickPause");
            Assert.Equal(0f, Time.timeScale);
            game.Do("wait 0.3");
            Assert.True(game.Shown("PausePopup(Clone)"));
            Assert.Equal("abilityParent", Play.Find<UnityEngine.UI.Image>("Ability(Clone)").transform.parent.name);
            // Unchanged ball positions and no cannon sound over one second show that time is
            // stopped.
            var balls = Play.Active<Ball>().Select(b => b.transform.position).ToList();
            Assert.NotEmpty(balls);
            int mark = Play.Mark(game);
            game.Do("wait 1");
            Assert.Equal(balls, Play.Active<Ball>().Select(b => b.transform.position));
            Assert.Equal(0, Play.Lines(game, "[sound] Sounds/cannon_shoot", mark));

            // Each switch turns one setting off and shows its off mark. Switching the second one
            // back on logs the chapter music, so it controls BGM, and it is then switched off
            // again.
            game.Do("click UESwitchButton#0.OnClick");
            game.Do("click UESwitchButton#1.OnClick");
            game.Do("click UESwitchButton#2.OnClick");
            Assert.False(PreferenceManager.GetBoolPreferce(Pref.SFX, true));
            Assert.False(PreferenceManager.GetBoolPreferce(Pref.BGM, true));
            Assert.False(PreferenceManager.GetBoolPreferce(Pref.VIBRATE, true));
            Assert.Equal(3, Engine.Objects.Count(o => o.name == "offObj" && o.activeInHierarchy));
            game.Do("click UESwitchButton#1.OnClick");
            Assert.Equal(1, Play.Lines(game, "[music] Sounds/bgm_chapter1", mark));
            game.Do("click UESwitchButton#1.OnClick");

            // With SFX and BGM off, resuming restores timeScale 1 and the balls move while nothing
            // is played.
            mark = Play.Mark(game);
            game.Do("click PausePopup.OnClickResume");
            Assert.Equal(1f, Time.timeScale);
            game.Do("wait 1");
            Assert.False(game.Shown("PausePopup(Clone)"));
            Assert.NotEqual(balls, Play.Active<Ball>().Select(b => b.transform.position));
            Assert.DoesNotContain("[sound]", game.Log.ToString().Substring(mark));
            Assert.DoesNotContain("[music]", game.Log.ToString().Substring(mark));

            // Going home from the pause popup also restores timeScale 1.
            game.Do("click InGameUI.OnClickPause");
            game.Do("click PausePopup.OnClickHome");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby", 2f));
        }
    }
}
