/*
 * Stand-in for the game's backend: a plain game server living in this process (accounts, sessions,
 * player values, the units of towns T1 and T2, transactions, verification codes). All but the
 * sessions last from one start to the next in gameserver.json beside the program, or the file
 * GAMESERVER_FILE names. Mails and texts it would send are printed. Parse's client calls reach it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
    public static class GameServer
    {
        // Settings
        public static string AcceptedClientVersion = "000";
        public static int NewPlayerRegals = 500;
        public static float ZarPerUsd = 14.5f;
        /// <summary>While set, every call fails as when the server can't be reached.</summary>
        public static bool Down;

        class Account
        {
            public string Username, Password, ScreenName, Email = string.Empty, Phone = string.Empty, Wallet = string.Empty,
                PayPal = string.Empty, Country = string.Empty, EmailCode, PhoneCode;
            public bool BuyNotify, SellNotify, BuyNotifySMS, SellNotifySMS, Reinvest = true, EmailVerified, PhoneVerified;
            public int PayoutOpt, Regals, Tokens = 0, MostOwned;
        }

        /// <summary>What the file keeps.</summary>
        class Data
        {
            public List<Account> Accounts;
            public Dictionary<int, string> Owners;
            public List<string[]> Transactions;
        }

        class Unit
        {
            public string Town, Owner;
            public int Id;
            public int Level { get { return Id % 6; } }
            public int Price { get { return 10 + Id % 5 * 10; } }
        }

        static Dictionary<string, Account> accounts;
        static Dictionary<string, string> sessions;
        static Dictionary<int, Unit> units;
        static List<string[]> transactions;
        static readonly System.Random rng = new System.Random();
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
        static string saved;

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("GAMESERVER_FILE") ?? Path.Combine(AppContext.BaseDirectory, "gameserver.json"); }
        }

        /// <summary>A new start (the start calls it first): no sessions, the rest read again from the file.</summary>
        public static void Reload()
        {
            accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
            sessions = new Dictionary<string, string>();
            transactions = new List<string[]>();
            units = new Dictionary<int, Unit>();
            foreach (var town in new[] { "T1", "T2" })
                for (int i = 1; i <= 40; i++)
                {
                    var u = new Unit { Town = town, Id = (town == "T1" ? 0 : 100) + i };
                    units[u.Id] = u;
                }
            ParseUser.CurrentUser = null;
            saved = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
            if (saved == null)
                return;
            var data = JsonSerializer.Deserialize<Data>(saved, json);
            foreach (var a in data.Accounts)
                accounts[a.Username] = a;
            foreach (var o in data.Owners)
                units[o.Key].Owner = o.Value;
            transactions = data.Transactions;
        }

        static void Save()
        {
            string now = JsonSerializer.Serialize(new Data { Accounts = accounts.Values.ToList(), Transactions = transactions,
                Owners = units.Values.Where(u => u.Owner != null).ToDictionary(u => u.Id, u => u.Owner) }, json);
            if (now != saved)
                File.WriteAllText(FilePath, saved = now);
        }

        /// <summary>Ends every session of a user, as the backend does when they expire.</summary>
        public static void RevokeSessions(string username)
        {
            foreach (var key in sessions.Where(p => p.Value == username).Select(p => p.Key).ToList())
                sessions.Remove(key);
        }

        /// <summary>What the link in the verification mail does: marks the email verified.</summary>
        public static bool ConfirmEmail(string username, string code)
        {
            Account a;
            return accounts.TryGetValue(username, out a) && a.EmailCode == code && (a.EmailVerified = true);
        }

        /// <summary>Answers on the next frame, as a reply over the network would come later; a call that throws fails its answer.</summary>
        internal static Task<T> Answer<T>(Func<T> work)
        {
            var reply = new TaskCompletionSource<T>();
            Action answer = null;
            answer = () =>
            {
                UnityEngine.Engine.tickers.Remove(answer);
                try
                {
                    if (Down)
                        throw new ParseException(ParseException.ErrorCode.OtherCause, "The server can't be reached.");
                    T result = work();
                    Save();
                    reply.SetResult(result);
                }
                catch (Exception e)
                {
                    reply.SetException(e);
                }
            };
            UnityEngine.Engine.tickers.Add(answer);
            return reply.Task;
        }

        static ParseException Fail(string message)
        {
            return new ParseException(ParseException.ErrorCode.ScriptFailed, message);
        }

        static string NewSession(string username)
        {
            string token = "r:" + Guid.NewGuid().ToString("N");
            sessions[token] = username;
            return token;
        }

        internal static string LogIn(string username, string password)
        {
            Account a;
            if (!accounts.TryGetValue(username ?? string.Empty, out a) || a.Password != password)
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
            return NewSession(a.Username);
        }

        internal static string SignUp(string username, string password, string email, string screenName)
        {
            if (accounts.ContainsKey(username))
                throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
            var a = new Account { Username = username, Password = password, ScreenName = screenName, Regals = NewPlayerRegals };
            accounts[username] = a;
            SetEmail(a, email);
            return NewSession(username);
        }

        internal static void LogOut(string session)
        {
            if (session != null)
                sessions.Remove(session);
        }

        /// <summary>Sends a new verification code by mail or text to an address, if there is one.</summary>
        static string SendCode(string how, string to)
        {
            string code = rng.Next(100000, 1000000).ToString();
            if (!string.IsNullOrEmpty(to))
                Console.WriteLine("[{0} to {1}] Your verification code is {2}", how, to, code);
            return code;
        }

        static void SetEmail(Account a, string email)
        {
            a.Email = email;
            a.EmailVerified = false;
            a.EmailCode = SendCode("mail", email);
        }

        static void SetPhone(Account a, string phone)
        {
            a.Phone = phone;
            a.PhoneVerified = false;
            a.PhoneCode = SendCode("text", phone);
        }

        static IEnumerable<Unit> Owned(Account a)
        {
            return units.Values.Where(u => u.Owner == a.Username);
        }

        static Dictionary<string, object> PlayerData(Account a)
        {
            int owned = Owned(a).Count(), value = Owned(a).Sum(u => u.Price);
            return new Dictionary<string, object>
            {
                { "username", a.Username }, { "screenName", a.ScreenName }, { "email", a.Email }, { "phone", a.Phone },
                { "wallet", a.Wallet }, { "paypal", a.PayPal }, { "country", a.Country },
                { "buyNotify", a.BuyNotify }, { "sellNotify", a.SellNotify }, { "buyNotifySMS", a.BuyNotifySMS },
                { "sellNotifySMS", a.SellNotifySMS }, { "reinvest", a.Reinvest }, { "payout", a.PayoutOpt },
                { "emailVerified", a.EmailVerified }, { "phoneVerified", a.PhoneVerified },
                { "regals", a.Regals }, { "tokens", a.Tokens }, { "unitsOwned", owned }, { "totalValue", value },
                { "devPoints", value / 10f }, { "devTR", owned },
                { "achievements", string.Join(";", Enumerable.Range(0, 22).Select(i => a.MostOwned >= i + 1 ? "1" : "0")) }
            };
        }

        static string Str(IDictionary<string, object> p, string key)
        {
            return Convert.ToString(p[key]) ?? string.Empty;
        }

        /// <summary>Runs the cloud function name for the user of session.</summary>
        internal static object Call(string name, IDictionary<string, object> p, string session)
        {
            if (name == "connect")
            {
                if (Str(p, "version") != AcceptedClientVersion)
                    throw Fail("This client version is no longer accepted. Please update the game.");
                return true;
            }
            if (name == "supportRequest")
            {
                Console.WriteLine("[mail to support] from {0}: {1}", Str(p, "email"), Str(p, "message"));
                return true;
            }
            if (name == "getZarValue")
                return ZarPerUsd;
            string username;
            if (session == null || !sessions.TryGetValue(session, out username))
                throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
            Account a = accounts[username];
            switch (name)
            {
                case "getPlayer":
                    return PlayerData(a);
                case "updateProfile":
                    bool newContact = Str(p, "email") != a.Email && Str(p, "email").Length > 0
                        || Str(p, "phone") != a.Phone && Str(p, "phone").Length > 0;
                    if (Str(p, "email") != a.Email)
                        SetEmail(a, Str(p, "email"));
                    if (Str(p, "phone") != a.Phone)
                        SetPhone(a, Str(p, "phone"));
                    a.Wallet = Str(p, "wallet");
                    a.Country = Str(p, "country");
                    a.PayPal = Str(p, "paypal");
                    a.BuyNotify = (bool)p["notifyBuy"];
                    a.SellNotify = (bool)p["notifySale"];
                    a.BuyNotifySMS = (bool)p["notifyBuySMS"];
                    a.SellNotifySMS = (bool)p["notifySaleSMS"];
                    a.Reinvest = (bool)p["reinvest"];
                    a.PayoutOpt = (int)p["payout"];
                    return newContact ? "1" : "0";
                case "changeScreenName":
                    a.ScreenName = Str(p, "screenName");
                    return true;
                case "changePassword":
                    a.Password = Str(p, "password");
                    return true;
                case "verifyEmail":
                    return a.EmailVerified = a.EmailVerified || Str(p, "code") == a.EmailCode;
                case "verifyPhone":
                    return a.PhoneVerified = a.PhoneVerified || Str(p, "code") == a.PhoneCode;
                case "resendVerifyEmail":
                    a.EmailCode = SendCode("mail", a.Email);
                    return true;
                case "resendVerifyPhone":
                    a.PhoneCode = SendCode("text", a.Phone);
                    return true;
                case "checkEmailVerified":
                    return a.EmailVerified;
                case "getLastTransactions":
                    int after = Math.Min((int)p["after"], transactions.Count);
                    return new Dictionary<string, object> { { "count", transactions.Count },
                        { "rows", transactions.Skip(Math.Max(after, transactions.Count - 10)).Cast<object>().ToList() } };
                case "getUnits":
                    return ((IEnumerable<int>)p["unitIds"]).Where(units.ContainsKey).Select(id => units[id])
                        .Where(u => u.Town == Str(p, "townId")).Select(u =>
                        {
                            var o = new ParseObject("Unit");
                            o["unitId"] = u.Id; o["level"] = u.Level; o["price"] = u.Price; o["owner"] = u.Owner;
                            o["ownerName"] = u.Owner == null ? null : accounts[u.Owner].ScreenName;
                            return o;
                        }).ToList();
                case "findUnits":
                    int filter = (int)p["filter"];
                    return units.Values.Where(u => u.Town == Str(p, "townId") && (filter == -1 ? u.Owner == a.Username : u.Level == filter))
                        .Select(u => (object)u.Id).ToList();
                case "buyUnits":
                    int count = 0, total = 0;
                    foreach (int id in (IEnumerable<int>)p["unitIds"])
                    {
                        Unit u;
                        if (!units.TryGetValue(id, out u) || u.Owner == a.Username || u.Price > a.Regals)
                            continue;
                        a.Regals -= u.Price;
                        Account seller = u.Owner == null ? null : accounts[u.Owner];
                        if (seller != null)
                            seller.Regals += u.Price;
                        transactions.Add(new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm"), a.ScreenName,
                            seller == null ? string.Empty : seller.ScreenName, u.Price.ToString() });
                        u.Owner = a.Username;
                        count++;
                        total += u.Price;
                    }
                    a.MostOwned = Math.Max(a.MostOwned, Owned(a).Count());
                    return new Dictionary<string, object> { { "count", count }, { "total", total } };
            }
            throw Fail("Unknown function " + name);
        }
    }
}
