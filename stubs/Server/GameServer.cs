// Stand-in for the game's REST server, spec CDN and coupon server: one small HTTP server on 127.0.0.1
// answering the paths NetworkManager names (api/v1/..., spec/prod/spec-{n}.json, coupons). Users live in
// memory, made from Data/seed-user.json; every answer is computed from the request and the spec tables
// in Data/spec-{n}.json; coupons come from Data/coupons.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LitJson;

namespace ServerStandIn
{
    public class GameServer : IDisposable
    {
        private const float ShooterFlipThreshold = 0.5f;
        private const int MaxShootPerSec = 10;

        private static readonly HashSet<string> PostPaths = new HashSet<string>
        {
            "/api/v1/auth/login", "/api/v1/users/info", "/api/v1/items/buy", "/api/v1/items/upgrade", "/api/v1/users/upgrade",
            "/api/v1/game/save", "/api/v1/reward/offline", "/api/v1/users/buy/heart", "/api/v1/payment", "/api/v1/reward/ad",
            "/api/v1/reward",
        };

        private readonly HttpListener listener;
        private readonly string dataDir;
        private readonly int specVersion;
        private readonly JsonData spec;
        private readonly JsonData seed;
        private readonly JsonData coupons;
        private readonly Dictionary<int, User> users = new Dictionary<int, User>();
        private readonly HashSet<string> usedCoupons = new HashSet<string>();
        private readonly object gate = new object();
        private int nextUid = 1001;

        public int Port { get; private set; }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        private GameServer(HttpListener listener, int port, string dataDir)
        {
            this.listener = listener;
            this.dataDir = dataDir;
            Port = port;

            // The newest spec file is the version the server announces and the tables it works with.
            specVersion = Directory.GetFiles(dataDir, "spec-*.json")
                .Select(f => Regex.Match(Path.GetFileName(f), @"^spec-(\d+)\.json$"))
                .Where(m => m.Success)
                .Max(m => int.Parse(m.Groups[1].Value));
            spec = JsonMapper.ToObject(File.ReadAllText(SpecPath(specVersion)));
            seed = JsonMapper.ToObject(File.ReadAllText(Path.Combine(dataDir, "seed-user.json")));
            coupons = JsonMapper.ToObject(File.ReadAllText(Path.Combine(dataDir, "coupons.json")));
        }

        /// <summary>
        /// Starts listening on http://127.0.0.1:port/. Port 0 picks a free port (see Port and BaseUrl).
        /// dataDir defaults to the Data folder beside this assembly.
        /// </summary>
        public static GameServer Start(int port, string dataDir = null)
        {
            dataDir = dataDir ?? Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "Data");

            for (int attempt = 0; ; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    if (port != 0 || attempt >= 10)
                        throw;
                    continue;
                }

                var server = new GameServer(listener, chosen, dataDir);
                Task.Run(server.Loop);
                return server;
            }
        }

        public void Stop()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                lock (gate)
                {
                    body = Route(context.Request);
                }
            }
            catch (Fail fail)
            {
                status = fail.Status;
                body = ErrorBody(fail.Code, fail.Message);
            }
            catch (Exception e)
            {
                status = 500;
                body = ErrorBody("server/error", e.Message);
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        #region Routing

        private string Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string method = request.HttpMethod;

            Match specMatch = Regex.Match(path, @"^/spec/prod/spec-(\d+)\.json$");
            if (specMatch.Success)
            {
                Need(method, "GET");
                string file = SpecPath(int.Parse(specMatch.Groups[1].Value));
                if (!File.Exists(file))
                    throw new Fail(404, "spec/not_found", "No spec file " + specMatch.Groups[1].Value + ".");
                return File.ReadAllText(file);
            }

            switch (path)
            {
                case "/api/v1/time":
                    Need(method, "GET");
                    return Json(new Dictionary<string, object> { { "serverTime", Now() } });
                case "/api/v1/version":
                    Need(method, "GET");
                    return Json(new Dictionary<string, object>
                    {
                        { "status", Setting("GAME_VERSION_STATUS", 0) },
                        { "spec_version", specVersion },
                    });
                case "/api/v1/config":
                    Need(method, "GET");
                    return Config();
                case "/coupons":
                    Need(method, "GET");
                    return Coupon(request.QueryString["cid"], request.QueryString["uid"]);
            }

            if (!PostPaths.Contains(path))
                throw new Fail(404, "api/not_found", "No such path: " + path);
            Need(method, "POST");
            JsonData param = ReadBody(request);
            if (path == "/api/v1/auth/login")
                return Login(param);

            User user = Authorize(param, request.Headers["Authorization"]);
            switch (path)
            {
                case "/api/v1/users/info": return UserInfo(user);
                case "/api/v1/items/buy": return BuyItem(user, param);
                case "/api/v1/items/upgrade": return UpgradeItem(user, param);
                case "/api/v1/users/upgrade": return UpgradeUser(user, param);
                case "/api/v1/game/save": return SaveGame(user, param);
                case "/api/v1/reward/offline": return OfflineReward(user, param);
                case "/api/v1/users/buy/heart": return BuyHeart(user, param);
                case "/api/v1/payment": return Payment(user, param);
                case "/api/v1/reward/ad": return UserOnly(user);
                case "/api/v1/reward": return Reward(user, param);
            }
            throw new Fail(404, "api/not_found", "No such path: " + path);
        }

        private static void Need(string method, string wanted)
        {
            if (method != wanted)
                throw new Fail(405, "api/bad_method", "Use " + wanted + ".");
        }

        private static JsonData ReadBody(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(text))
                text = "{}";
            try
            {
                JsonData data = JsonMapper.ToObject(text);
                if (!data.IsObject)
                    throw new Fail(400, "param/bad_json", "The body must be a JSON object.");
                return data;
            }
            catch (JsonException e)
            {
                throw new Fail(400, "param/bad_json", e.Message);
            }
        }

        private User Authorize(JsonData param, string token)
        {
            User user;
            if (!users.TryGetValue(Int(param, "uid"), out user))
                throw new Fail(404, "user/not_found", "No user " + Str(param, "uid") + ".");
            if (token != user.token)
                throw new Fail(401, "auth/invalid_token", "The token does not match the user.");
            return user;
        }

        #endregion

        #region Handlers

        private string Config()
        {
            return Json(new Dictionary<string, object>
            {
                { "config", new Dictionary<string, object>
                    {
                        { "shooter_flip_threshold", ShooterFlipThreshold },
                        { "max_shoot_per_sec", MaxShootPerSec },
                        { "continue_play", Environment.GetEnvironmentVariable("GAME_CONTINUE_PLAY") == "Y" ? "Y" : "N" },
                        { "interstitial_start_day", Setting("GAME_INTERSTITIAL_START_DAY", 0) },
                    }
                },
            });
        }

        private string Login(JsonData param)
        {
            int uid;
            User user;
            bool isNew = !int.TryParse(Str(param, "uid"), out uid) || !users.TryGetValue(uid, out user);
            if (isNew)
            {
                user = NewUser();
                users[user.uid] = user;
            }
            else
            {
                user = users[uid];
            }

            return Json(new Dictionary<string, object>
            {
                { "uid", user.uid },
                { "token", user.token },
                { "iNew", isNew },
                { "serverTime", Now() },
                { "user", UserJson(user) },
            });
        }

        private string UserInfo(User user)
        {
            var items = user.items.OrderBy(p => p.Key).Select(p => (object)ItemJson(p.Key, p.Value)).ToList();
            return Json(new Dictionary<string, object>
            {
                { "user", UserJson(user) },
                { "userItems", items },
                { "offlineRewardCoin", user.offlineRewardCoin },
                { "extraHeartBonus", user.extraHeartBonus },
                { "vip", user.vip },
                { "noAds", user.noAds },
                { "dailySpin", user.dailySpin },
                { "afterDays", user.afterDays + (int)(DateTime.UtcNow - user.created).TotalDays },
            });
        }

        private string BuyItem(User user, JsonData param)
        {
            int itemId = Int(param, "item_id");
            JsonData meta = Row("Item", r => Int(r, "id") == itemId);
            if (meta == null)
                throw new Fail(404, "item/not_found", "No item " + itemId + ".");
            if (user.items.ContainsKey(itemId))
                throw new Fail(400, "item/already_owned", "The item is owned already.");

            Pay(user, 1, Int(meta, "buy_price"));
            user.items[itemId] = new[] { 1, 1 };
            return ItemAnswer(user, itemId);
        }

        private string UpgradeItem(User user, JsonData param)
        {
            string type = Str(param, "type");
            if (type != "dps_lv" && type != "pow_lv")
                throw new Fail(400, "param/bad_type", "type must be dps_lv or pow_lv.");
            int itemId = Int(param, "item_id");
            int[] levels;
            if (!user.items.TryGetValue(itemId, out levels))
                throw new Fail(400, "item/not_owned", "The item is not owned.");

            int slot = type == "dps_lv" ? 0 : 1;
            string prefix = type == "dps_lv" ? "dps" : "pow";
            int lv = levels[slot];
            JsonData current = Row("ItemUpgrade", r => Int(r, "item_id") == itemId && Int(r, "lv") == lv);
            JsonData next = Row("ItemUpgrade", r => Int(r, "item_id") == itemId && Int(r, "lv") == lv + 1);

            Pay(user, 1, Cost(current, next, prefix + "_ads", prefix + "_need_coin"));
            levels[slot] = lv + 1;
            return ItemAnswer(user, itemId);
        }

        private string UpgradeUser(User user, JsonData param)
        {
            string type = Str(param, "type");
            string table, ads;
            int lv;
            if (type == "offline_lv")
            {
                table = "OfflineUpgrade";
                ads = "offline_ads";
                lv = user.offline_lv;
            }
            else if (type == "bonus_lv")
            {
                table = "BonusUpgrade";
                ads = "bonus_ads";
                lv = user.bonus_lv;
            }
            else
            {
                throw new Fail(400, "param/bad_type", "type must be offline_lv or bonus_lv.");
            }

            JsonData current = Row(table, r => Int(r, type) == lv);
            JsonData next = Row(table, r => Int(r, type) == lv + 1);
            Pay(user, 1, Cost(current, next, ads, "need_coin"));
            if (type == "offline_lv")
                user.offline_lv++;
            else
                user.bonus_lv++;
            return UserOnly(user);
        }

        private string SaveGame(User user, JsonData param)
        {
            int chapter = Int(param, "chapter");
            if (Row("Chapter", r => Int(r, "id") == chapter) == null)
                throw new Fail(400, "game/bad_chapter", "No chapter " + chapter + ".");

            user.chapter = chapter;
            user.stage = Int(param, "stage");
            user.coin += Num(param, "bonus_coin");
            user.heart = Math.Max(0, user.heart + Int(param, "bonus_heart") - Int(param, "use_heart"));
            return UserOnly(user);
        }

        private string OfflineReward(User user, JsonData param)
        {
            string type = Str(param, "type");
            if (type != "null" && type != "ad")
                throw new Fail(400, "param/bad_type", "type must be null or ad.");

            int given = (int)user.offlineRewardCoin * (type == "ad" ? 2 : 1);
            user.coin += given;
            user.offlineRewardCoin = 0;
            return Json(new Dictionary<string, object>
            {
                { "user", UserJson(user) },
                { "offlineRewardCoin", given },
            });
        }

        private string BuyHeart(User user, JsonData param)
        {
            int shopId = Int(param, "shop_id");
            JsonData shop = Row("HeartShop", r => Int(r, "id") == shopId);
            if (shop == null)
                throw new Fail(404, "shop/not_found", "No heart shop " + shopId + ".");

            Pay(user, Int(shop, "currency_id"), Num(shop, "price"));
            Add(user, 3, Int(shop, "reward"));
            return UserOnly(user);
        }

        private string Payment(User user, JsonData param)
        {
            string buyType = Str(param, "buy_type");
            string productId = Str(param, "product_id");
            if (string.IsNullOrEmpty(Str(param, "order_id")))
                throw new Fail(400, "payment/no_order", "order_id is required.");

            var rewards = new List<object>();
            if (buyType == "cash")
            {
                JsonData shop = Row("CashShop", r => Str(r, "product_id") == productId);
                if (shop == null)
                    throw new Fail(404, "shop/not_found", "No cash product " + productId + ".");
                Add(user, Int(shop, "reward_key"), Int(shop, "reward_cnt"));
                rewards.Add(PaymentRewardJson(Str(shop, "reward_type"), Int(shop, "reward_key"), Int(shop, "reward_cnt")));
            }
            else if (buyType == "package")
            {
                // A package turns ads off; its package_no names a Reward row that comes with it.
                JsonData package = Row("ShopPackage", r => Str(r, "product_id") == productId);
                if (package == null)
                    throw new Fail(404, "shop/not_found", "No package " + productId + ".");
                user.noAds = "Y";
                JsonData reward = RewardRow(Int(package, "package_no"));
                Add(user, Int(reward, "currency_id"), Int(reward, "currency_reward"));
                rewards.Add(PaymentRewardJson(CurrencyName(Int(reward, "currency_id")).ToLowerInvariant(),
                    Int(reward, "currency_id"), Int(reward, "currency_reward")));
            }
            else
            {
                throw new Fail(400, "param/bad_type", "buy_type must be cash or package.");
            }

            return Json(new Dictionary<string, object>
            {
                { "user", UserJson(user) },
                { "rewards", rewards },
                { "vip", user.vip },
                { "noAds", user.noAds },
            });
        }

        private string Reward(User user, JsonData param)
        {
            JsonData reward = RewardRow(Int(param, "reward_id"));
            Add(user, Int(reward, "currency_id"), Int(reward, "currency_reward"));
            return UserOnly(user);
        }

        private string Coupon(string code, string uid)
        {
            JsonData coupon = null;
            for (int i = 0; i < coupons.Count; i++)
            {
                if (Str(coupons[i], "code") == code)
                    coupon = coupons[i];
            }
            if (coupon == null)
                throw new Fail(404, "coupon/coupon_not_exist", "Coupon " + code + " does not exist.");

            string expires = Str(coupon, "expires");
            if (!string.IsNullOrEmpty(expires) && DateTime.Parse(expires).ToUniversalTime() < DateTime.UtcNow)
                throw new Fail(410, "coupon/coupon_expired", "Coupon " + code + " is expired.");
            if (!usedCoupons.Add(code + "|" + uid))
                throw new Fail(409, "coupon/coupon_already_used", "Coupon " + code + " is already used.");

            var rewards = new List<object>();
            JsonData ids = coupon["rewards"];
            for (int i = 0; i < ids.Count; i++)
            {
                rewards.Add(new Dictionary<string, object> { { "type", "CODE" }, { "value", (int)ids[i] } });
            }
            return Json(new Dictionary<string, object> { { "rewards", rewards } });
        }

        #endregion

        #region Users and currencies

        private class User
        {
            public int uid;
            public string token;
            public string name;
            public int bonus_lv;
            public int offline_lv;
            public int heart;
            public double coin;
            public double jewel;
            public int stage;
            public int chapter;
            public Dictionary<int, int[]> items = new Dictionary<int, int[]>(); // item id -> { dps_lv, pow_lv }
            public double offlineRewardCoin;
            public int extraHeartBonus;
            public string vip;
            public string noAds;
            public string dailySpin;
            public int afterDays;
            public DateTime created;
        }

        private User NewUser()
        {
            JsonData u = seed["user"];
            var user = new User
            {
                uid = nextUid++,
                token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                name = Str(u, "name"),
                bonus_lv = Int(u, "bonus_lv"),
                offline_lv = Int(u, "offline_lv"),
                heart = Int(u, "heart"),
                coin = Num(u, "coin"),
                jewel = Num(u, "jewel"),
                stage = Int(u, "stage"),
                chapter = Int(u, "chapter"),
                offlineRewardCoin = Num(seed, "offlineRewardCoin"),
                extraHeartBonus = Int(seed, "extraHeartBonus"),
                vip = Str(seed, "vip"),
                noAds = Str(seed, "noAds"),
                dailySpin = Str(seed, "dailySpin"),
                afterDays = Int(seed, "afterDays"),
                created = DateTime.UtcNow,
            };
            JsonData items = seed["userItems"];
            for (int i = 0; i < items.Count; i++)
            {
                user.items[Int(items[i], "item_id")] = new[] { Int(items[i], "dps_lv"), Int(items[i], "pow_lv") };
            }
            return user;
        }

        /// <summary>
        /// The coin an upgrade from the current row to the next costs: the next row's price, or nothing
        /// when the current row is marked for an ad (the client shows an ad there instead of a price).
        /// </summary>
        private static int Cost(JsonData current, JsonData next, string adsKey, string costKey)
        {
            if (next == null)
                throw new Fail(400, "upgrade/max_level", "The level is at its maximum.");
            return current != null && Str(current, adsKey) == "Y" ? 0 : Int(next, costKey);
        }

        private static void Pay(User user, int currencyId, double price)
        {
            if (Balance(user, currencyId) < price)
                throw new Fail(400, "currency/not_enough", "Not enough " + CurrencyKey(currencyId) + ".");
            Add(user, currencyId, -price);
        }

        private static double Balance(User user, int currencyId)
        {
            switch (currencyId)
            {
                case 1: return user.coin;
                case 2: return user.jewel;
                case 3: return user.heart;
            }
            throw new Fail(400, "currency/unknown", "No currency " + currencyId + ".");
        }

        private static void Add(User user, int currencyId, double amount)
        {
            switch (currencyId)
            {
                case 1: user.coin += amount; return;
                case 2: user.jewel += amount; return;
                case 3: user.heart += (int)amount; return;
            }
            throw new Fail(400, "currency/unknown", "No currency " + currencyId + ".");
        }

        private static string CurrencyKey(int currencyId)
        {
            return currencyId == 1 ? "coin" : currencyId == 2 ? "jewel" : currencyId == 3 ? "heart" : "currency " + currencyId;
        }

        private string CurrencyName(int currencyId)
        {
            JsonData row = Row("Currency", r => Int(r, "id") == currencyId);
            return row != null ? Str(row, "name") : CurrencyKey(currencyId);
        }

        private JsonData RewardRow(int rewardId)
        {
            JsonData reward = Row("Reward", r => Int(r, "id") == rewardId);
            if (reward == null)
                throw new Fail(404, "reward/not_found", "No reward " + rewardId + ".");
            return reward;
        }

        #endregion

        #region JSON

        private string ItemAnswer(User user, int itemId)
        {
            return Json(new Dictionary<string, object>
            {
                { "user", UserJson(user) },
                { "updatedItem", ItemJson(itemId, user.items[itemId]) },
            });
        }

        private string UserOnly(User user)
        {
            return Json(new Dictionary<string, object> { { "user", UserJson(user) } });
        }

        private static Dictionary<string, object> UserJson(User user)
        {
            return new Dictionary<string, object>
            {
                { "name", user.name },
                { "bonus_lv", user.bonus_lv },
                { "offline_lv", user.offline_lv },
                { "heart", user.heart },
                { "coin", user.coin },
                { "jewel", user.jewel },
                { "stage", user.stage },
                { "chapter", user.chapter },
            };
        }

        private static Dictionary<string, object> ItemJson(int itemId, int[] levels)
        {
            return new Dictionary<string, object> { { "item_id", itemId }, { "dps_lv", levels[0] }, { "pow_lv", levels[1] } };
        }

        private static Dictionary<string, object> PaymentRewardJson(string type, int key, int count)
        {
            return new Dictionary<string, object> { { "reward_type", type }, { "reward_key", key }, { "reward_cnt", count } };
        }

        private static string ErrorBody(string code, string message)
        {
            return Json(new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "code", code }, { "message", message } } },
            });
        }

        private static string Json(object value)
        {
            return JsonMapper.ToJson(value);
        }

        private JsonData Row(string table, Func<JsonData, bool> match)
        {
            JsonData rows = spec[table];
            for (int i = 0; i < rows.Count; i++)
            {
                if (match(rows[i]))
                    return rows[i];
            }
            return null;
        }

        private static double Num(JsonData o, string key)
        {
            if (o == null || !o.IsObject || !o.ContainsKey(key) || o[key] == null)
                return 0;
            JsonData v = o[key];
            if (v.IsInt) return (int)v;
            if (v.IsLong) return (long)v;
            if (v.IsDouble) return (double)v;
            double parsed;
            return v.IsString && double.TryParse((string)v, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
        }

        private static int Int(JsonData o, string key)
        {
            return (int)Num(o, key);
        }

        private static string Str(JsonData o, string key)
        {
            if (o == null || !o.IsObject || !o.ContainsKey(key) || o[key] == null)
                return null;
            JsonData v = o[key];
            return v.IsString ? (string)v : v.ToJson();
        }

        #endregion

        private string SpecPath(int version)
        {
            return Path.Combine(dataDir, "spec-" + version + ".json");
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static int Setting(string name, int fallback)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(name), out value) ? value : fallback;
        }

        private class Fail : Exception
        {
            public readonly int Status;
            public readonly string Code;

            public Fail(int status, string code, string message) : base(message)
            {
                Status = status;
                Code = code;
            }
        }
    }
}
