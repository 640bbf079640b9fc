// Stand-in for the PlayFab client SDK, the game's server: players and their user data live in PlayFabServer.json in Application.persistentDataPath; callbacks run at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId { get; set; }
	}

	public class PlayFabError
	{
		/// <summary>
		/// ErrorDetails is a plain message here, while in the PlayFab SDK it is a dictionary of
		/// field names to lists of messages and the text is in ErrorMessage.
		/// </summary>
		public string ErrorDetails { get; private set; }

		private readonly string m_ApiName;

		internal PlayFabError(string apiName, string errorDetails)
		{
			m_ApiName = apiName;
			ErrorDetails = errorDetails;
		}

		public string GenerateErrorReport()
		{
			return m_ApiName + ": " + ErrorDetails;
		}
	}

	public static class PlayFabClientAPI
	{
		private class PlayerRecord
		{
			public string PlayFabId;
			public string DisplayName;
			public Dictionary<string, string> Data = new Dictionary<string, string>();
		}

		// The logged-in player and the server file the login was made against.
		private static string sPlayFabId;
		private static string sServerFile;

		private static string ServerFile
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayFabServer.json"); }
		}

		// Players keyed by login identity ("CustomId:..." or "Google:...").
		private static Dictionary<string, PlayerRecord> LoadPlayers()
		{
			if (!File.Exists(ServerFile))
			{
				return new Dictionary<string, PlayerRecord>();
			}
			return JsonConvert.DeserializeObject<Dictionary<string, PlayerRecord>>(File.ReadAllText(ServerFile));
		}

		private static void SavePlayers(Dictionary<string, PlayerRecord> players)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(ServerFile));
			File.WriteAllText(ServerFile, JsonConvert.SerializeObject(players, Formatting.Indented));
		}

		public static bool IsClientLoggedIn()
		{
			// Being logged in here also needs Application.persistentDataPath to be the path the
			// login used, so changing that path ends the session; the PlayFab SDK has no such tie
			// to a data path.
			return sPlayFabId != null && sServerFile == ServerFile;
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Login("LoginWithCustomID", "CustomId:" + request.CustomId, request.CreateAccount, resultCallback, errorCallback);
		}

		public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (request.ServerAuthCode == null || !request.ServerAuthCode.StartsWith(GooglePlayManager.sAuthCodePrefix))
			{
				errorCallback?.Invoke(new PlayFabError("LoginWithGoogleAccount", "Invalid Google server auth code"));
				return;
			}
			Login("LoginWithGoogleAccount", "Google:" + request.ServerAuthCode.Substring(GooglePlayManager.sAuthCodePrefix.Length), request.CreateAccount, resultCallback, errorCallback);
		}

		private static void Login(string apiName, string identity, bool createAccount, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Dictionary<string, PlayerRecord> players = LoadPlayers();
			PlayerRecord player;
			if (!players.TryGetValue(identity, out player))
			{
				if (!createAccount)
				{
					errorCallback?.Invoke(new PlayFabError(apiName, "User not found"));
					return;
				}
				player = new PlayerRecord { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
				players[identity] = player;
				SavePlayers(players);
			}
			sPlayFabId = player.PlayFabId;
			sServerFile = ServerFile;
			resultCallback?.Invoke(new LoginResult { PlayFabId = player.PlayFabId });
		}

		private static PlayerRecord GetLoggedInPlayer(string apiName, Dictionary<string, PlayerRecord> players, Action<PlayFabError> errorCallback)
		{
			PlayerRecord player = IsClientLoggedIn() ? players.Values.FirstOrDefault(record => record.PlayFabId == sPlayFabId) : null;
			if (player == null)
			{
				errorCallback?.Invoke(new PlayFabError(apiName, "Must be logged in to call this method"));
			}
			return player;
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			PlayerRecord player = GetLoggedInPlayer("GetUserData", LoadPlayers(), errorCallback);
			if (player == null)
			{
				return;
			}
			Dictionary<string, UserDataRecord> data = player.Data
				.Where(pair => request.Keys == null || request.Keys.Contains(pair.Key))
				.ToDictionary(pair => pair.Key, pair => new UserDataRecord { Value = pair.Value });
			resultCallback?.Invoke(new GetUserDataResult { Data = data });
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Dictionary<string, PlayerRecord> players = LoadPlayers();
			PlayerRecord player = GetLoggedInPlayer("UpdateUserData", players, errorCallback);
			if (player == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string> pair in request.Data)
			{
				player.Data[pair.Key] = pair.Value;
			}
			SavePlayers(players);
			resultCallback?.Invoke(new UpdateUserDataResult());
		}

		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Dictionary<string, PlayerRecord> players = LoadPlayers();
			PlayerRecord player = GetLoggedInPlayer("UpdateUserTitleDisplayName", players, errorCallback);
			if (player == null)
			{
				return;
			}
			// Any name is stored here, without the length and uniqueness checks the PlayFab
			// service makes.
			player.DisplayName = request.DisplayName;
			SavePlayers(players);
			resultCallback?.Invoke(new UpdateUserTitleDisplayNameResult());
		}
	}
}

namespace PlayFab.ClientModels
{
	public class LoginResult
	{
		public string PlayFabId;
	}

	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		public bool CreateAccount;
	}

	public class LoginWithGoogleAccountRequest
	{
		public string TitleId;
		public string ServerAuthCode;
		public bool CreateAccount;
	}

	public class GetUserDataRequest
	{
		public List<string> Keys;
	}

	/// <summary>
	/// Only Value is kept here; the SDK's record also carries LastUpdated and Permission.
	/// </summary>
	public class UserDataRecord
	{
		public string Value;
	}

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
	}

	public class UpdateUserDataResult
	{
	}

	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult
	{
	}
}
