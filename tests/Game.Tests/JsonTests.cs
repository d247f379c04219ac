/*
 * Pins down how the SimpleJSON parser handles the shapes the game's API answers take: numbers
 * written as strings, escaped text, keys that are missing or null, enumeration of object entries,
 * round trips through ToString, and malformed input. Each test parses a literal and asserts on the
 * node accessors directly, so no test shares state with another.
 */
using System.Collections.Generic;
using SimpleJSON;
using Xunit;

public class JsonTests
{
    [Fact]
    public void LobbyListReadsAsApiFindReadsIt()
    {
        // Here count and mode are quoted strings and players uses exponent form, so AsInt and
        // AsFloat have to convert the text, and -2.5e1 has to come out as -25.
        JSONNode json = JSON.Parse("{\"count\":\"2\",\"lobbies\":[{\"id\":3,\"name\":\"Alpha \\\"1\\\"\",\"mode\":\"1\",\"ending\":\"true\"},{\"id\":4,\"players\":-2.5e1}]}");

        Assert.Equal(2, json["count"].AsInt);
        JSONArray lobbies = json["lobbies"].AsArray;
        Assert.Equal(2, lobbies.Count);
        Assert.Equal("Alpha \"1\"", lobbies[0]["name"].Value);
        Assert.Equal(1, lobbies[0]["mode"].AsInt);
        Assert.True(lobbies[0]["ending"].AsBool);
        Assert.Equal(-25f, lobbies[1]["players"].AsFloat);
        // The second lobby has neither a name nor an ending key, so the missing node reads as
        // empty text and AsBool on it gives false.
        Assert.Equal("", lobbies[1]["name"].Value);
        Assert.False(lobbies[1]["ending"].AsBool);
    }

    [Fact]
    public void MissingKeysAreNullAndChainedLookupsDoNotThrow()
    {
        JSONNode json = JSON.Parse("{\"versions\":{\"min_version\":12},\"survey_link\":null}");

        // An explicit JSON null and an absent key both compare equal to null. Indexing further
        // through such a node keeps returning null instead of throwing, and AsInt on it gives 0.
        Assert.True(json["missing"] == null);
        Assert.True(json["survey_link"] == null);
        Assert.True(json["versions"]["latest_version"]["deeper"] == null);
        Assert.Equal(0, json["versions"]["latest_version"].AsInt);
        Assert.Equal(12, json["versions"]["min_version"].AsInt);
        Assert.False(json["versions"] == null);
    }

    [Fact]
    public void ObjectEntriesEnumerateWithKeysAsLoginReadsSettings()
    {
        JSONNode json = JSON.Parse("{\"trophies\":{\"1\":30,\"2\":\"20\"},\"reward\":{\"value\":5,\"path\":\"inventory/weapons/w3\"}}");
        var seen = new Dictionary<string, int>();

        foreach (KeyValuePair<string, JSONNode> item in json["trophies"].AsObject)
        {
            seen[item.Key] = item.Value;
        }

        Assert.Equal(new Dictionary<string, int> { { "1", 30 }, { "2", 20 } }, seen);
        // ChestOpening turns the reward back into text and parses it again.
        JSONNode reward = JSON.Parse(json["reward"].ToString());
        // ToString on a string node keeps the surrounding quotes, while Value returns the bare
        // text.
        Assert.Equal("\"inventory/weapons/w3\"", reward["path"].ToString());
        Assert.Equal(5, reward["value"].AsInt);
    }

    [Fact]
    public void EscapedTextSurvivesWritingAndParsing()
    {
        string text = "line\nquote\" slash\\ tab\t \u00e9";
        JSONNode json = JSON.Parse("{\"name\":\"" + JSONNode.Escape(text) + "\",\"u\":\"\\u00e9\"}");

        Assert.Equal(text, json["name"].Value);
        Assert.Equal("\u00e9", json["u"].Value);
        // Writing the whole tree out and parsing it again must return the same newline, quote,
        // backslash, tab and accented letter.
        Assert.Equal(text, JSON.Parse(json.ToString())["name"].Value);
    }

    [Fact]
    public void MalformedTextIsRefused()
    {
        Assert.ThrowsAny<System.Exception>(() => JSON.Parse("{\"a\":1"));
    }
}
