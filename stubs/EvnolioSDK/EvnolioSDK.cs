// Stand-in of the Evnolio SDK's session with the service (Evnolio.SDK), answered by the local store (see Store.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Evnolio.SDK.Account;
using Evnolio.SDK.Assets.Management;
using Evnolio.SDK.Exceptions;
using Evnolio.SDK.Types;

namespace Evnolio.SDK
{
    public interface IEvnolioSDK
    {
        User CurrentUser { get; }
        User Login(string userName, string password, bool rememberMe);
        event Action OnUserLogin;
        event Action OnUserLogout;
    }

    public class EvnolioSDK : IEvnolioSDK
    {
        private readonly Dictionary<string, string> clientData;
        private Action onLogin;

        /// <summary>A sign-in remembered in the store (session.json) starts this session signed in.</summary>
        public EvnolioSDK(string clientId, string pluginVersion, Dictionary<string, string> clientData)
        {
            this.clientData = new Dictionary<string, string>(clientData ?? new Dictionary<string, string>());
            this.clientData["ClientId"] = clientId;
            this.clientData["PluginVersion"] = pluginVersion;
            EvnolioHeaders = new Dictionary<string, string>();
            AdditionalClientData = new Dictionary<string, string>();

            var userName = Accounts.Remembered;
            var account = userName == null ? null : Accounts.Find(userName);
            if (account != null)
                CurrentUser = new User(this, userName, account);
        }

        public Dictionary<string, string> EvnolioHeaders { get; private set; }
        public Dictionary<string, string> AdditionalClientData { get; private set; }
        public User CurrentUser { get; private set; }

        /// <summary>Raised after a sign-in with the user; through IEvnolioSDK the same sign-in is raised without it.</summary>
        public event Action<User> OnUserLogin;
        public event Action OnUserLogout;

        event Action IEvnolioSDK.OnUserLogin
        {
            add { onLogin += value; }
            remove { onLogin -= value; }
        }

        /// <summary>Signs in a user of the store; rememberMe keeps the sign-in for the next session.</summary>
        public User Login(string userName, string password, bool rememberMe)
        {
            var account = Accounts.Find(userName);
            if (account == null || account.Password != password)
                throw new InvalidCredentialsException("Unknown user name or wrong password.");
            Accounts.Remembered = rememberMe ? userName : null;
            return SignIn(userName, account);
        }

        /// <summary>
        /// The service's browser sign-in. There is no browser here: it signs in the named user of the store, or, with no
        /// name, the user that EVNOLIO_USER names, as the browser would; an unknown or unset user is refused.
        /// </summary>
        public User Login(string userName, string authorizationUrl)
        {
            if (string.IsNullOrEmpty(userName))
                userName = Store.User;
            var account = Accounts.Find(userName);
            if (account == null)
                throw new InvalidCredentialsException("No user of the store is named for the sign-in.");
            return SignIn(userName, account);
        }

        public void Logout()
        {
            Accounts.Remembered = null;
            if (CurrentUser == null)
                return;
            CurrentUser = null;
            if (OnUserLogout != null)
                OnUserLogout();
        }

        /// <summary>The supported plug-in versions per host, from the store's versions.json (none without it).</summary>
        public PluginVersions GetSupportedVersions()
        {
            lock (Store.Sync)
                return new PluginVersions(Store.Read<Dictionary<string, PluginVersion>>(Store.PathOf("versions.json")));
        }

        /// <summary>What this client sends with a write (headers and client data); the store keeps it with the cell.</summary>
        internal Dictionary<string, string> ClientRecord()
        {
            var record = new Dictionary<string, string>(clientData);
            foreach (var pair in EvnolioHeaders.Concat(AdditionalClientData))
                record[pair.Key] = pair.Value;
            return record;
        }

        private User SignIn(string userName, UserAccount account)
        {
            CurrentUser = new User(this, userName, account);
            if (OnUserLogin != null)
                OnUserLogin(CurrentUser);
            if (onLogin != null)
                onLogin();
            return CurrentUser;
        }
    }

    /// <summary>The service's web pages, under the base address that EVNOLIO_URL names.</summary>
    public static class EvnolioLinkSDKExtension
    {
        public static Uri GetRegisterUri(this IEvnolioSDK sdk) { return Link("register"); }
        public static Uri GetForgetUri(this IEvnolioSDK sdk) { return Link("forgot-password"); }
        public static Uri GetDownloadUri(this IEvnolioSDK sdk) { return Link("download"); }
        public static Uri GetReleaseNotesUri(this IEvnolioSDK sdk) { return Link("release-notes"); }

        private static Uri Link(string page)
        {
            var url = Environment.GetEnvironmentVariable("EVNOLIO_URL");
            return new Uri(new Uri((string.IsNullOrEmpty(url) ? "https://evnolio.example" : url).TrimEnd('/') + "/"), page);
        }
    }
}
