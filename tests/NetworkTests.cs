/*
 * Calls NetworkManager directly, without any screen, and checks server answers, local user
 * updates, failure states and the server clock offset. Call turns each callback-based request into
 * a value by running frames until the answer arrives. The time theory changes the TZ variable and
 * afterwards restores it, along with a zero offset.
 */
using System;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    private static long UnixNow()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    // Runs a NetworkManager call and waits for its answer.
    private static (NetworkState state, T result) Call<T>(Game game, Action<UnityEngine.Events.UnityAction<NetworkState, T>> call)
    {
        bool done = false;
        // The answer stays unset until the callback fills it; with no answer within 2 seconds of
        // game time the assert fails, so the default is never returned.
        var answer = (state: NetworkState.SUCCESS, result: default(T));
        call((state, result) => { answer = (state, result); done = true; });
        Assert.True(game.RunUntil(() => done, 2f), "no answer");
        return answer;
    }

    [Fact]
    public void CallsWithNoScreenReachTheServerAndUpdateTheUser()
    {
        using (var game = new Game().ToLobby())
        {
            var network = NetworkManager.Instance;
            // Setting the clock an hour ahead first means only a real fetch from the server can
            // bring Now back within 5 seconds of the local clock.
            NetworkManager.SetServerTime(UnixNow() + 3600);
            network.UpdateServerTime();
            game.Do("wait 0.1");
            Assert.InRange((NetworkManager.Now - DateTime.Now).TotalSeconds, -5, 5);

            // Buying a heart turns 3 hearts into 4 and leaves 40 jewels; the no_ads package then
            // sets noAds to "Y" and adds 10 jewels.
            var heart = Call<UserData>(game, network.BuyHeart);
            Assert.Equal(NetworkState.SUCCESS, heart.state);
            Assert.Equal(4, DataManager.Instance.UserData.heart);
            Assert.Equal(40, DataManager.Instance.UserJewel);

            var package = Call<PaymentResponse>(game, done => network.PaymentPackage("no_ads", "order-1", done));
            Assert.Equal(NetworkState.SUCCESS, package.state);
            Assert.Equal("Y", DataManager.Instance.UserInfo.noAds);
            Assert.Equal(50, DataManager.Instance.UserJewel);

            // Local coins are zeroed first, so the 5000 checked must be the coin value the reward
            // answer brings.
            DataManager.Instance.UserData.coin = 0;
            var ad = Call<UserData>(game, done => network.GetAdReward("ad", done));
            Assert.Equal(NetworkState.SUCCESS, ad.state);
            Assert.Equal(5000, DataManager.Instance.UserCoin);

            // A fresh fetch returns the same hearts, jewels and noAds, showing that the server
            // stored them.
            var info = Call<UserInfoResponse>(game, network.GetUserInfo).result;
            Assert.Equal(new[] { 4.0, 50 }, new[] { info.user.heart, info.user.jewel });
            Assert.Equal("Y", info.noAds);
        }
    }

    [Fact]
    public void FailuresAnswerErrorOrNeedLogin()
    {
        using (var game = new Game(withServer: false))
        {
            var network = NetworkManager.Instance;
            Assert.Equal(NetworkState.NEED_LOGIN, Call<UserInfoResponse>(game, network.GetUserInfo).state);
            Assert.Equal(NetworkState.ERROR, Call<VersionInfo>(game, network.CheckVersion).state);
            Assert.Equal(NetworkState.ERROR, Call<ConfigResponse>(game, done => network.GetConfig(null, done)).state);
        }

        using (var game = new Game().ToLobby())
        {
            var network = NetworkManager.Instance;
            // A refusal from the server is also ERROR, and the server's error code is kept in the
            // result.
            var expired = Call<NetworkCouponResponse>(game, done => network.RequestCouponToServer("WHEXPIRED", done));
            Assert.Equal(NetworkState.ERROR, expired.state);
            Assert.Equal("coupon/coupon_expired", expired.result.error.code);
            Assert.Equal(NetworkState.ERROR, Call<ItemData>(game, done => network.UpgradeItemDps(3, done)).state);

            // Changing the URL after login makes later calls fail, so the address is read on each
            // request.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Assert.Equal(NetworkState.ERROR, Call<UserInfoResponse>(game, network.GetUserInfo).state);
            Assert.Equal(NetworkState.ERROR, Call<UserData>(game, done => network.GetReward(1, done)).state);
            Assert.Equal(NetworkState.ERROR, Call<NetworkCouponResponse>(game, done => network.RequestCouponToServer("WHWELCOME", done)).state);
        }
    }

    [Theory]
    [InlineData("UTC")]
    [InlineData("Asia/Seoul")]
    public void ServerTimeGapIsCountedFromTheServersNow(string zone)
    {
        string oldZone = Environment.GetEnvironmentVariable("TZ");
        // ClearCachedData makes DateTime.Now use the new zone, so the offset is checked under UTC
        // and under a non-UTC zone.
        Environment.SetEnvironmentVariable("TZ", zone);
        TimeZoneInfo.ClearCachedData();
        try
        {
            NetworkManager.SetServerTime(UnixNow() + 100);
            Assert.InRange((NetworkManager.Now - DateTime.Now).TotalSeconds, 98, 102);
            // Server now is local time plus 100, so a time 150 seconds past local now lies about
            // 50 seconds past server now.
            Assert.InRange(NetworkManager.GetGapServerTime(UnixNow() + 100 + 50), 48, 52);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", oldZone);
            TimeZoneInfo.ClearCachedData();
            // Restores the zone and a zero offset so later tests see the local clock.
            NetworkManager.SetServerTime(UnixNow());
        }
    }
}
