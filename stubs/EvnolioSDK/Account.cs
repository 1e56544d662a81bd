// Stand-in of the Evnolio account service: the users of the local store (users.json) and the remembered sign-in (session.json).
using System.Collections.Generic;
using System.IO;
using Evnolio.SDK.Assets.Management;

namespace Evnolio.SDK.Account
{
    internal class UserAccount
    {
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    internal static class Accounts
    {
        /// <summary>The store's user of that name, or null (an empty name is never read from the store).</summary>
        internal static UserAccount Find(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return null;
            Dictionary<string, UserAccount> users;
            lock (Store.Sync)
                users = Store.Read<Dictionary<string, UserAccount>>(Store.PathOf("users.json"));
            UserAccount account;
            return users != null && users.TryGetValue(userName, out account) ? account : null;
        }

        /// <summary>The user name of the remembered sign-in, or null; setting null forgets it.</summary>
        internal static string Remembered
        {
            get
            {
                lock (Store.Sync)
                {
                    var session = Store.Read<Session>(Path.Combine(Store.Root, "session.json"));
                    return session == null ? null : session.UserName;
                }
            }
            set
            {
                lock (Store.Sync)
                {
                    if (value != null)
                        Store.Write(Store.PathOf("session.json"), new Session { UserName = value });
                    else if (File.Exists(Path.Combine(Store.Root, "session.json")))
                        File.Delete(Path.Combine(Store.Root, "session.json"));
                }
            }
        }

        private class Session
        {
            public string UserName { get; set; }
        }
    }
}
