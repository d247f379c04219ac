// Stand-in for the Branch deep-link SDK: keeps the identity, completed actions and shared links in
// public statics; a shared link is a local made-up address built from the object's and link's data.
// The app is never opened from a link here, so initSession reports empty link data.
using System;
using System.Collections.Generic;
using System.Linq;

public static class Branch
{
    public static string Identity;
    public static List<KeyValuePair<string, Dictionary<string, object>>> CompletedActions = new List<KeyValuePair<string, Dictionary<string, object>>>();
    public static List<string> SharedLinks = new List<string>();

    public static void initSession(Action<BranchUniversalObject, BranchLinkProperties, string> callback)
    {
        callback(new BranchUniversalObject(), new BranchLinkProperties(), null);
    }

    public static void setIdentity(string userId)
    {
        Identity = userId;
    }

    /// <summary>
    /// Unlike the real SDK, which reports identity and completed actions to Branch's servers, this
    /// stub only records them in the public statics.
    /// </summary>
    public static void userCompletedAction(string action)
    {
        userCompletedAction(action, null);
    }

    public static void userCompletedAction(string action, Dictionary<string, object> state)
    {
        CompletedActions.Add(new KeyValuePair<string, Dictionary<string, object>>(action, state));
    }

    /// <summary>
    /// Shares at once; the callback gets the link and channel as the SDK reports them.
    /// </summary>
    public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string message, Action<Dictionary<string, object>, string> callback)
    {
        // The real SDK opens the system share sheet and calls back after the user picks a channel;
        // this stub shows no sheet, always succeeds with a null error and reports the channel as
        // "local".
        string link = ShortUrl(universalObject, linkProperties);
        SharedLinks.Add(link);
        callback(new Dictionary<string, object> { { "sharedLink", link }, { "sharedChannel", "local" } }, null);
    }

    private static string ShortUrl(BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
    {
        var query = universalObject.metadata.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)).ToList();
        if (!string.IsNullOrEmpty(linkProperties.feature))
        {
            query.Add("feature=" + Uri.EscapeDataString(linkProperties.feature));
        }
        string path = string.IsNullOrEmpty(universalObject.canonicalIdentifier) ? "share" : Uri.EscapeDataString(universalObject.canonicalIdentifier);
        return "https://link.localhost/" + path + (query.Count > 0 ? "?" + string.Join("&", query) : string.Empty);
    }

    internal static string ToJson(Dictionary<string, string> fields)
    {
        return "{" + string.Join(",", fields.Select(p => Quote(p.Key) + ":" + Quote(p.Value))) + "}";
    }

    internal static string Quote(string text)
    {
        return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}

public class BranchUniversalObject
{
    public string canonicalIdentifier;
    public string title;
    public string contentDescription;
    public Dictionary<string, string> metadata = new Dictionary<string, string>();

    public string ToJsonString()
    {
        return "{\"canonicalIdentifier\":" + Branch.Quote(canonicalIdentifier) + ",\"title\":" + Branch.Quote(title)
            + ",\"contentDescription\":" + Branch.Quote(contentDescription) + ",\"metadata\":" + Branch.ToJson(metadata) + "}";
    }
}

public class BranchLinkProperties
{
    public string feature;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();

    public string ToJsonString()
    {
        return "{\"feature\":" + Branch.Quote(feature) + ",\"controlParams\":" + Branch.ToJson(controlParams) + "}";
    }
}
