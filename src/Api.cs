/*
 * Wraps the matchmaking HTTP calls. Find fetches the lobby list, filters it and passes GameServer
 * records to a callback. Create and Join ask the server for a lobby secret, then HandleJoin loads
 * the lobby's map scene and connects the network once that scene has loaded. A failed request has
 * its HTTP status turned into a ServerError by GetError, which goes to the caller's callback. Each
 * request is started on the MonoBehaviour the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using MonoBehaviour = UnityEngine.MonoBehaviour;

public class Api {
	
	/// <summary>
	/// One lobby as read from the list response; id and map are cast down to bytes from JSON ints.
	/// </summary>
	public class GameServer {
		public byte id;
		public string serverIP;
		public string name;
		public int players;
		public int maxPlayers;
		public byte map;
		public GameMode.Mode mode;
		public bool isEnding;
	}
	public delegate void ServerListDelegate(List<GameServer> servers, ServerError error);

	public enum ServerError : byte {
		NONE,
		INVALID_DATA,
		UNAUTHORIZED,
		FORBIDDEN,
		ROUND_ENDS_SOON,
		SERVER_MAINTENANCE,
		SERVER_ERROR,
	}
	public delegate void ErrorDelegate(ServerError error);

	/// <summary>
	/// Set to Time.time inside HandleJoin when the map scene finishes loading, just before
	/// connecting.
	/// </summary>
	public static float lastJoinTime = 0;

	public static void Find (MonoBehaviour script, string name, byte? map, GameMode.Mode? mode, ServerListDelegate callback) {
		ServerRequest.MMLobbies().Success(data => {
			var result = new List<GameServer>();
			var json = SimpleJSON.JSON.Parse(data);
			var lobbies = json["lobbies"].AsArray;
			// When count is zero or missing, the lobby array is skipped and the callback still
			// gets an empty list with NONE.
			if (json["count"].AsInt > 0) {
				foreach (SimpleJSON.JSONNode lobby in lobbies) {
					// Case-insensitive substring match, so "ice" matches "Iceland"; a null or
					// empty name turns this filter off.
					if (!string.IsNullOrEmpty(name) && !lobby["name"].Value.ToLower().Contains(name.ToLower())) {
						continue; // filter by name of server
					}
					if (map != null && map != lobby["map"].AsInt) {
						continue; // filter by map
					}
					if (mode != null && (byte) mode != lobby["mode"].AsInt) {
						continue; // filter by game mode
					}
					// Without a mode filter, Team Strike lobbies are left out; asking for that
					// mode explicitly still returns them.
					if (mode == null && lobby["mode"].AsInt == (byte) GameMode.Mode.TEAM_STRIKE) {
						continue; // ignore hidden modes
					}
					var server = new GameServer();
					server.id = (byte) lobby["id"].AsInt;
					server.serverIP = lobby["server"].Value;
					server.name = lobby["name"].Value;
					server.players = lobby["players"].AsInt;
					server.maxPlayers = lobby["maxPlayers"].AsInt;
					server.map = (byte) lobby["map"].AsInt;
					// The lobby's mode number is used as a position in the array from
					// Enum.GetValues, so 2 picks the third entry there.
					server.mode = Enum.GetValues(typeof(GameMode.Mode)).Cast<GameMode.Mode>().ElementAt(lobby["mode"].AsInt);
					server.isEnding = lobby["ending"].AsBool;
					result.Add(server);
				}
			}
			callback(result, ServerError.NONE);
		}).Error(www => {
			// On failure the list passed on is null, not empty.
			callback(null, GetError(www.responseCode));
		}).Start(script);
	}

	public static void Create(MonoBehaviour script, string name, byte map, GameMode.Mode mode, GameSettings settings, ErrorDelegate errorCallback) {
		// Only name is escaped; the other fields are numbers or literal booleans. The outer braces
		// are added afterwards because literal braces in the format string would clash with the
		// {n} placeholders.
		string body = string.Format(
			"\"name\":\"{0}\", \"mapId\":{1}, \"mode\":{2}, \"maxPlayers\":{3}, \"maxTime\":{4}, \"maxScore\":{5}, \"killCam\":{6}",
			SimpleJSON.JSONNode.Escape(name), map, (byte) mode, settings.maxPlayers, settings.maxTime, settings.maxScore, settings.killCam ? "true" : "false"
		);
		body = "{" + body + "}";

		ServerRequest.MMCreate(body).Success(data => {
			var json = SimpleJSON.JSON.Parse(data);
			// Unlike Join, the server address and lobby id come from the response, since the lobby
			// did not exist before; the secret arrives as text and is parsed as a uint.
			HandleJoin(map, json["server"].Value, (byte) json["id"].AsInt, uint.Parse(json["secret"].Value));
		}).Error(www => {
			errorCallback(GetError(www.responseCode));
		}).Start(script);
	}

	public static void Join(MonoBehaviour script, GameServer server, ErrorDelegate errorCallback) {
		ServerRequest.MMJoin(server.serverIP, server.id).Success(data => {
			var json = SimpleJSON.JSON.Parse(data);
			HandleJoin(server.map, server.serverIP, server.id, uint.Parse(json["secret"].Value));
		}).Error(www => {
			errorCallback(GetError(www.responseCode));
		}).Start(script);
	}

	/// <summary>
	/// 200 and 201 count as success; any code not listed becomes SERVER_ERROR.
	/// </summary>
	private static ServerError GetError(long status) {
		switch (status) {
			case 200:
			case 201:
			return ServerError.NONE;
			case 400:
			return ServerError.INVALID_DATA;
			case 401:
			return ServerError.UNAUTHORIZED;
			case 403:
			return ServerError.FORBIDDEN;
			case 406:
			return ServerError.ROUND_ENDS_SOON;
			case 410:
			return ServerError.SERVER_MAINTENANCE;
			default:
			return ServerError.SERVER_ERROR;
		}
	}

	private static void HandleJoin(byte map, string serverIP, byte lobby, uint secret) {
		// The handler keeps a reference to itself so it can unsubscribe on its first call; without
		// that, every later scene load would connect again.
		UnityAction<Scene, LoadSceneMode> onLoad = null;
		onLoad = (scene, _) => {
			SceneManager.sceneLoaded -= onLoad;
			lastJoinTime = UnityEngine.Time.time;
			Manager.Network().Connect(serverIP, lobby, secret);
		};
		SceneManager.sceneLoaded += onLoad;
		// The handler is subscribed before loading, so it is in place when this load completes; it
		// fires on whichever scene loads next.
		SceneManager.LoadScene(MapManager.GetName(map));
	}
}
