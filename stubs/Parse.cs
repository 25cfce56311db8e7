/*
 * Stand-in for the Parse client SDK: the calls Net makes (users, cloud functions, objects,
 * exceptions), answered in-process by GameServer instead of over the network.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            ObjectNotFound = 101,
            ScriptFailed = 141,
            UsernameTaken = 202,
            InvalidSessionToken = 209
        }

        public ErrorCode Code { get; private set; }

        public ParseException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }
    }

    public class ParseObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// The class name is ignored here, while the Parse SDK's ParseObject keeps it as its
        /// ClassName.
        /// </summary>
        public ParseObject(string className)
        {
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public T Get<T>(string key)
        {
            object v = values[key];
            return v == null || v is T ? (T)v : (T)Convert.ChangeType(v, typeof(T));
        }
    }

    public class ParseUser : ParseObject
    {
        public ParseUser() : base("_User")
        {
        }

        public static ParseUser CurrentUser { get; internal set; }
        public string Username { get; set; }
        public string Password { internal get; set; }
        public string Email { get; set; }
        public string SessionToken { get; internal set; }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return GameServer.Answer(() =>
            {
                var user = new ParseUser { Username = username, SessionToken = GameServer.LogIn(username, password) };
                CurrentUser = user;
                return user;
            });
        }

        public Task SignUpAsync()
        {
            return GameServer.Answer(() =>
            {
                SessionToken = GameServer.SignUp(Username, Password, Email, Get<string>("screenName"));
                CurrentUser = this;
                return this;
            });
        }

        public static Task LogOutAsync()
        {
            return GameServer.Answer(() =>
            {
                if (CurrentUser != null)
                    GameServer.LogOut(CurrentUser.SessionToken);
                CurrentUser = null;
                return true;
            });
        }
    }

    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            string session = ParseUser.CurrentUser == null ? null : ParseUser.CurrentUser.SessionToken;
            return GameServer.Answer(() => (T)GameServer.Call(name, parameters, session));
        }
    }
}
