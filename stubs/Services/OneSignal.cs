// Stand-in for the OneSignal push SDK: keeps the app id, tags, synced e-mail and posted
// notifications in public statics so a test can read them back; nothing is sent.
using System.Collections.Generic;

public static class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public delegate void NotificationOpened(string payload);

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; } = OSInFocusDisplayOption.InAppAlert;

    public static string AppId;
    public static bool Initialized;
    public static string HashedEmail;
    public static Dictionary<string, string> Tags = new Dictionary<string, string>();
    public static List<Dictionary<string, object>> Notifications = new List<Dictionary<string, object>>();

    public static UnityBuilder StartInit(string appId, NotificationOpened notificationOpened)
    {
        AppId = appId;
        return new UnityBuilder();
    }

    public static void SendTag(string key, string value)
    {
        Tags[key] = value;
    }

    public static void SyncHashedEmail(string email)
    {
        HashedEmail = email;
    }

    /// <summary>
    /// The device's push id is made from the signed-in user's id.
    /// </summary>
    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        string user = UnityEngine.Social.localUser != null ? UnityEngine.Social.localUser.id : string.Empty;
        return new OSPermissionSubscriptionState(new OSSubscriptionState("push-" + user));
    }

    public static void PostNotification(Dictionary<string, object> notification)
    {
        Notifications.Add(notification);
    }

    public class UnityBuilder
    {
        public void EndInit()
        {
            Initialized = true;
        }
    }
}

public class OSPermissionSubscriptionState
{
    public readonly OSSubscriptionState subscriptionStatus;

    public OSPermissionSubscriptionState(OSSubscriptionState subscriptionStatus)
    {
        this.subscriptionStatus = subscriptionStatus;
    }
}

public class OSSubscriptionState
{
    public readonly string userId;

    public OSSubscriptionState(string userId)
    {
        this.userId = userId;
    }
}
