// Stand-in for the Google Play Games sign-in plugin and Unity's Social API: sign-in always succeeds
// as a local user whose id, name and e-mail come from GAME_USER_ID, GAME_USER_NAME and
// GAME_USER_EMAIL (defaults "local-user", "Player", "player@localhost").
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        /// <summary>
        /// Makes the Play Games user the one behind Social.localUser, as on the device.
        /// </summary>
        public static void Activate()
        {
            if (!(UnityEngine.Social.localUser is PlayGamesLocalUser))
            {
                UnityEngine.Social.localUser = new PlayGamesLocalUser();
            }
        }
    }

    public class PlayGamesLocalUser : UnityEngine.SocialPlatforms.ILocalUser
    {
        public string id { get; private set; } = string.Empty;
        public string userName { get; private set; } = string.Empty;
        public string Email { get; private set; } = string.Empty;
        public bool authenticated { get; private set; }

        /// <summary>
        /// Signs in from the settings, read anew on every call.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            id = Setting("GAME_USER_ID", "local-user");
            userName = Setting("GAME_USER_NAME", "Player");
            Email = Setting("GAME_USER_EMAIL", "player@localhost");
            authenticated = true;
            if (PlayGamesPlatform.DebugLogEnabled)
            {
                UnityEngine.Debug.Log("Play Games: signed in as " + id + " (" + userName + ")");
            }
            callback?.Invoke(true);
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The game names this namespace in its usings but uses nothing from it.
    /// </summary>
    internal static class Unused
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(System.Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>
        /// Null until a platform is activated (PlayGamesPlatform.Activate).
        /// </summary>
        public static SocialPlatforms.ILocalUser localUser { get; internal set; }
    }
}
