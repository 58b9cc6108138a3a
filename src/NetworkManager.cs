/*
 * Client for the game server: each public method builds a request, runs RESTfulApi.Get or Post as
 * a coroutine, and reports a NetworkState with a parsed payload to the caller's callback. Login
 * must succeed first, because it stores loginData, whose uid and token the account requests read.
 * Of these requests, only GetUserInfo checks for loginData and answers NEED_LOGIN. Replies that
 * carry a user go through CheckUpdate into DataManager before the callback runs. A static offset
 * to the server clock, set by Login and UpdateServerTime, backs Now.
 */
using UnityEngine;
using UnityEngine.Events;

using Lib.RapidSheetData.LitJson;

using System;

public class NetworkManager : GameObjectSingleton<NetworkManager>
{
    private readonly string server_DEV = "https://api-dev.game.example/dev/api/v1/";
    private readonly string server_STAGE = "https://api-dev.game.example/dev/api/v1/";
    private readonly string server_REAL = "https://api.game.example/api/v1/";
    
    /// <summary>
    /// {0} in these spec templates is filled with the spec version by string.Format in GetSpecData.
    /// </summary>
    private readonly string cdn_DEV = "https://cdn.game.example/spec/dev/spec-{0}.json";
    private readonly string cdn_STAGE = "https://cdn.game.example/spec/dev/spec-{0}.json";
    private readonly string cdn_REAL = "https://cdn.game.example/spec/prod/spec-{0}.json";
    private readonly string couponURL = "https://coupons.game.example/coupons";

    /// <summary>
    /// Last version check result, replaced on each successful CheckVersion.
    /// </summary>
    private VersionInfo versionInfo;
    /// <summary>
    /// Null until Login succeeds; it is the source of uid and token for later requests.
    /// </summary>
    private LoginResponse loginData;
    /// <summary>
    /// Last config reply, replaced on each successful GetConfig.
    /// </summary>
    private ConfigResponse configData;

    private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
     /// <summary>
     /// Seconds the server clock runs ahead of local UTC, shared by all callers. It is zero until
     /// first set, so Now then equals the local clock.
     /// </summary>
     private static long gapSecond = 0;
    public static DateTime Now {        get {            return DateTime.Now.AddSeconds(gapSecond);        }    }
    /// <summary>
    /// serverTime is Unix seconds; e.g. server 1000 and local 990 give a gap of 10, so Now runs 10
    /// seconds ahead of DateTime.Now.
    /// </summary>
    public static void SetServerTime(long serverTime)
    {
        long localTime = (long)(DateTime.UtcNow - Jan1st1970).TotalSeconds;
        gapSecond = serverTime - localTime;
    }

    /// <summary>
    /// Seconds from the server-adjusted now until the given Unix time; e.g. time 1100 with adjusted
    /// now 1010 gives 90. The result is negative once that time has passed.
    /// </summary>
    public static long GetGapServerTime(long time)
    {        
        long localTime = (long)(Now.ToUniversalTime() - Jan1st1970).TotalSeconds;
        return time - localTime;
    }
    
    /// <summary>
    /// Reads loginData, so it is valid only after a successful Login.
    /// </summary>
    public int UID { get { return loginData.uid; } }

    public string GetServerName()
    {
        return "REAL";
    }

    /// <summary>
    /// A failed request is ignored and the old offset stays.
    /// </summary>
    public void UpdateServerTime(){

        StartCoroutine(RESTfulApi.Get(GetApiURL("time"),null,
        (success, result) => {
            if(success)
            {
                SetServerTime(JsonMapper.ToObject<TimeInfo>(result).serverTime);
            }
        }));
    }

    public void CheckVersion(UnityAction<NetworkState, VersionInfo> onResult)
    {
        // Any platform other than Android, the editor included, reports ios.
        string platform = (Application.platform == RuntimePlatform.Android)? "android" : "ios";
        // The query carries the platform and the app's own version.
        string url = GetApiURL("version") + "?device=" + platform + "&version="+Application.version;
        StartCoroutine(RESTfulApi.Get(url,null,
        (success, result) => {
            
            if(success)
            {
                versionInfo = JsonMapper.ToObject<VersionInfo>(result);
                onResult.Invoke(NetworkState.SUCCESS, versionInfo);
            }
            else
            {
                // On failure the callback gets ERROR with null, so callers must not read the
                // payload then.
                onResult.Invoke(NetworkState.ERROR,null);
            }
            }));
    }

    /// <summary>
    /// Pushes the parsed tables into MetaDataManager before the callback, so the callback can
    /// already query them. The callback gets the raw JSON text, not the parsed object.
    /// </summary>
    public void GetSpecData(int verison, UnityAction<NetworkState, string> onResult)
    {
        StartCoroutine(
            RESTfulApi.Get(string.Format(GetSpecDataUrl(), verison),null,  (success, result) => {
            if(success)
            {
                SpecData specData = JsonMapper.ToObject<SpecData>(result);
                MetaDataManager.Instance.SetData(specData);
                onResult.Invoke(NetworkState.SUCCESS, result);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    /// <summary>
    /// Sends no token. On success it stores loginData and resets the clock offset from the reply
    /// before the callback runs.
    /// </summary>
    public void Login(string uid, string device, string device_id, UnityAction<NetworkState, LoginResponse> onResult)
    {
        LoginParam param = new LoginParam();
        param.uid = uid;
        param.device = device;
        param.device_id = device_id;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("auth/login"),null, JsonUtility.ToJson(param),  (success, result) => {
            if(success)
            {
                loginData = JsonMapper.ToObject<LoginResponse>(result);
                // Set before the callback so Now is already server-aligned when the caller
                // continues.
                SetServerTime(loginData.serverTime);
                onResult.Invoke(NetworkState.SUCCESS, loginData);            
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }
    
    public void GetConfig(string filter, UnityAction<NetworkState, ConfigResponse> onResult)
    {
        // A null filter gives config; otherwise, e.g., filter abc gives config/?filter=abc.
        string param = "config" +  ((filter != null)?  "/?filter="+filter : string.Empty );
        StartCoroutine(
            RESTfulApi.Get(GetApiURL(param), null, (success, result) => {
            if(success)
            {
                configData = JsonMapper.ToObject<ConfigResponse>(result);
                onResult.Invoke(NetworkState.SUCCESS, configData);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    public void GetUserInfo(UnityAction<NetworkState, UserInfoResponse> onResult)
    {

        // Only this request checks for a login; the others read loginData directly.
        if(loginData == null)
        {
            onResult.Invoke(NetworkState.NEED_LOGIN, null);
            return;
        }

        UserInfoParam param = new UserInfoParam();
        param.uid = loginData.uid;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("users/info"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                UserInfoResponse response = JsonMapper.ToObject<UserInfoResponse>(result);
                onResult.Invoke(NetworkState.SUCCESS, response);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }


    public void BuyItem(int itemId, UnityAction<NetworkState, ItemData> onResult)
    {
        BuyItemParam param = new BuyItemParam();
         param.uid = loginData.uid;
         param.item_id = itemId;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("items/buy"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ItemResponse response = JsonMapper.ToObject<ItemResponse>(result);
                // CheckUpdate runs before the callback, so DataManager already holds the new user
                // state when the caller reacts.
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.updatedItem);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    /// <summary>
    /// UpgradeItemDps and UpgradeItemPow post to the same endpoint and differ only in the type
    /// string sent, dps_lv or pow_lv.
    /// </summary>
    public void UpgradeItemDps(int itemId, UnityAction<NetworkState, ItemData> onResult)
    {
        UpgradeItemParam param = new UpgradeItemParam();
        param.uid = loginData.uid;
        param.item_id = itemId;
        param.type = "dps_lv";

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("items/upgrade"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ItemResponse response = JsonMapper.ToObject<ItemResponse>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.updatedItem);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    public void UpgradeItemPow(int itemId, UnityAction<NetworkState, ItemData> onResult)
    {
        UpgradeItemParam param = new UpgradeItemParam();
        param.uid = loginData.uid;
        param.item_id = itemId;
        param.type = "pow_lv";

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("items/upgrade"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ItemResponse response = JsonMapper.ToObject<ItemResponse>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.updatedItem);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    /// <summary>
    /// Same users/upgrade call as UpgradeBonusCoin but with type offline_lv. The callback gets
    /// response.user, which is null when the reply carries none.
    /// </summary>
    public void UpgradeOfflineReward(UnityAction<NetworkState, UserData> onResult)
    {
         UpgradeUserParam param = new UpgradeUserParam();
        param.uid = loginData.uid;
        param.type = "offline_lv";

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("users/upgrade"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ResponseBase response = JsonMapper.ToObject<ResponseBase>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.user);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    /// <summary>
    /// Bonus-coin twin of UpgradeOfflineReward, sending type bonus_lv.
    /// </summary>
    public void UpgradeBonusCoin(UnityAction<NetworkState, UserData> onResult)
    {
         UpgradeUserParam param = new UpgradeUserParam();
        param.uid = loginData.uid;
        param.type = "bonus_lv";

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("users/upgrade"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ResponseBase response = JsonMapper.ToObject<ResponseBase>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.user);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    public void SaveGameResult(double bonusCoin, int bonusHeart, int useHeart, UnityAction<NetworkState, UserData> onResult)
    {
        SaveGameResultParam param = new SaveGameResultParam();
        param.uid = loginData.uid;
        // Chapter and stage come from DataManager's current state, not from the arguments.
        param.chapter = (int)DataManager.Instance.UserChapter;
        param.stage = DataManager.Instance.UserData.stage;
        param.bonus_coin = bonusCoin;
        param.bonus_heart = bonusHeart;
        param.use_heart = useHeart; 

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("game/save"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ResponseBase response = JsonMapper.ToObject<ResponseBase>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.user);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    public void GetOfflineReward(string type, UnityAction<NetworkState, double> onResult)
    {
        OfflineRewardParam param = new OfflineRewardParam();
        param.uid = loginData.uid;
        param.type = type;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("reward/offline"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                OfflineRewardResponse response = JsonMapper.ToObject<OfflineRewardResponse>(result);
                // The local pending offline coin is zeroed before the reply's user is applied; on
                // failure the callback gets 0.
                DataManager.Instance.UserInfo.offlineRewardCoin = 0;
                CheckUpdate(response);
                // The reply's int amount is widened to double for the callback.
                onResult.Invoke(NetworkState.SUCCESS, response.offlineRewardCoin);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, 0);
            }
        }));
    }

    public void BuyHeart(UnityAction<NetworkState, UserData> onResult)
    {
        BuyHeartParam param = new BuyHeartParam();
        param.uid = loginData.uid;
        // Fixed in code, so callers cannot choose the shop row.
        param.shop_id = 90001;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("users/buy/heart"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ResponseBase response = JsonMapper.ToObject<ResponseBase>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS,response.user);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR,null);
            }
        }));
    }

    /// <summary>
    /// PaymentCash and PaymentPackage differ only in buy_type, cash or package.
    /// </summary>
    public void PaymentCash(string productId, string orderId, UnityAction<NetworkState, PaymentResponse> onResult)
    {
        PaymentParam param = new PaymentParam();
        param.uid = loginData.uid;
        param.device = "android";
        param.buy_type = "cash";
        param.product_id = productId;
        param.order_id = orderId;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("payment"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                PaymentResponse response = JsonMapper.ToObject<PaymentResponse>(result);
                // vip and noAds are copied from the reply as they are, even when null, before
                // CheckUpdate applies the user.
                DataManager.Instance.UserInfo.vip = response.vip;
                DataManager.Instance.UserInfo.noAds = response.noAds;                
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    public void PaymentPackage(string productId, string orderId, UnityAction<NetworkState, PaymentResponse> onResult)
    {
        PaymentParam param = new PaymentParam();
        param.uid = loginData.uid;
        param.device = "android";
        param.buy_type = "package";
        param.product_id = productId;
        param.order_id = orderId;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("payment"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                PaymentResponse response = JsonMapper.ToObject<PaymentResponse>(result);
                DataManager.Instance.UserInfo.vip = response.vip;
                DataManager.Instance.UserInfo.noAds = response.noAds;       
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response);                
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    /// <summary>
    /// type is sent unchanged; the callback gets the reply's user, or null on failure.
    /// </summary>
    public void GetAdReward(string type, UnityAction<NetworkState, UserData> onResult)
    {
        AdRewardParam param = new AdRewardParam();
        param.uid = loginData.uid;
        param.type = type;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("reward/ad"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ResponseBase response = JsonMapper.ToObject<ResponseBase>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.user);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    #region Coupon

    /// <summary>
    /// Goes to the separate coupon host with a query string and no token.
    /// </summary>
    public void RequestCouponToServer(string couponCode, UnityAction<NetworkState, NetworkCouponResponse> onResult)
    {
        string playerId = loginData.uid.ToString();

         string url = couponURL + "?cid=" + couponCode + "&uid=" + playerId + "&secret=YOUR_COUPON_SECRET";

        StartCoroutine(
            RESTfulApi.Get(url, null , (success, result) => {

            // Parsed before success is checked, so the error callback also gets the reply, whose
            // error field carries code and message.
            NetworkCouponResponse response = JsonMapper.ToObject<NetworkCouponResponse>(result);

            if(success)
            {
                onResult.Invoke(NetworkState.SUCCESS, response);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, response);
            }
        }));
    }

    #endregion
    /// <summary>
    /// Claims the reward row named by rewardId. As with the other user calls, the reply's user is
    /// applied before the callback runs.
    /// </summary>
    public void GetReward(int rewardId, UnityAction<NetworkState, UserData> onResult)
    {
        RewardParam param = new RewardParam();
        param.uid = loginData.uid;
        param.reward_id = rewardId;

        StartCoroutine(
            RESTfulApi.Post(GetApiURL("reward"), loginData.token, JsonUtility.ToJson(param), (success, result) => {
            if(success)
            {
                ResponseBase response = JsonMapper.ToObject<ResponseBase>(result);
                CheckUpdate(response);
                onResult.Invoke(NetworkState.SUCCESS, response.user);
            }
            else
            {
                onResult.Invoke(NetworkState.ERROR, null);
            }
        }));
    }

    #region private method
    /// <summary>
    /// Joins the path to the live server base; e.g. time gives the base followed by time.
    /// </summary>
    private string GetApiURL(string api)
    {
        return server_REAL + api; 
    }

    /// <summary>
    /// Returns the live spec URL template with its {0} placeholder still open.
    /// </summary>
    private string GetSpecDataUrl()
    {
        return cdn_REAL;
    }

    /// <summary>
    /// Replaces DataManager's user only when the reply includes one; otherwise local user data is
    /// left as it is.
    /// </summary>
    private void CheckUpdate(ResponseBase response)
    {
        if(response.user != null)
            DataManager.Instance.SetUserData(response.user);
    }
    #endregion

    #region Application callback
    
    protected void OnApplicationPause(bool pauseStatus) 
    {
    }

    #endregion
}
