// Stand-in for the "Android Native" Google Play sign-in plug-in: signs in a local player named after the device and hands out server auth codes the PlayFab stand-in accepts.
using System;
using UnityEngine;

public enum GP_ConnectionResultCode
{
	SUCCESS,
	NETWORK_ERROR
}

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code;

	public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }

	internal GooglePlayConnectionResult(GP_ConnectionResultCode code)
	{
		this.code = code;
	}
}

public class GooglePlayResult
{
	public bool IsSucceeded { get; private set; }
	public string Message { get; private set; }

	internal GooglePlayResult(bool succeeded, string message)
	{
		IsSucceeded = succeeded;
		Message = message;
	}
}

public class GooglePlayerTemplate
{
	public string name { get; private set; }

	internal GooglePlayerTemplate(string name)
	{
		this.name = name;
	}
}

public class GooglePlayConnection
{
	private static GooglePlayConnection sInstance;

	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;
	public static event Action ActionPlayerDisconnected;

	// A fresh player start: no one is listening yet.
	internal static void Reset()
	{
		ActionConnectionResultReceived = null;
		ActionPlayerDisconnected = null;
		GooglePlayManager.Reset();
	}

	public static GooglePlayConnection Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new GooglePlayConnection();
			}
			return sInstance;
		}
	}

	public void Connect()
	{
		// Sign-in in this stub never fails and raises the result event before Connect returns. The
		// real Google Play sign-in goes through Google Play services, reports later, and can
		// report an error code such as NETWORK_ERROR.
		GooglePlayManager.Instance.player = new GooglePlayerTemplate(SystemInfo.deviceName);
		Debug.Log("[Google Play] Signed in as " + GooglePlayManager.Instance.player.name);
		if (ActionConnectionResultReceived != null)
		{
			ActionConnectionResultReceived(new GooglePlayConnectionResult(GP_ConnectionResultCode.SUCCESS));
		}
	}

	public void Disconnect()
	{
		if (GooglePlayManager.Instance.player == null)
		{
			return;
		}
		GooglePlayManager.Instance.player = null;
		Debug.Log("[Google Play] Signed out");
		if (ActionPlayerDisconnected != null)
		{
			ActionPlayerDisconnected();
		}
	}
}

public class GooglePlayManager
{
	// The one token rule: an auth code is this prefix + the signed-in player's name (PlayFabClientAPI checks it).
	internal const string sAuthCodePrefix = "gp-auth:";

	private static GooglePlayManager sInstance;

	public static event Action<GooglePlayResult, string> ActionServerAuthCodeLoaded;

	public GooglePlayerTemplate player { get; internal set; }

	internal static void Reset()
	{
		ActionServerAuthCodeLoaded = null;
	}

	public static GooglePlayManager Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new GooglePlayManager();
			}
			return sInstance;
		}
	}

	public void GetGamesServerAuthCode(string serverClientId)
	{
		// The serverClientId argument is ignored, and the code is built locally without any server
		// request. The real plug-in asks Google for the code and passes back an opaque token.
		GooglePlayResult result = player != null ? new GooglePlayResult(true, "Success") : new GooglePlayResult(false, "Not signed in");
		string authCode = player != null ? sAuthCodePrefix + player.name : string.Empty;
		if (ActionServerAuthCodeLoaded != null)
		{
			ActionServerAuthCodeLoaded(result, authCode);
		}
	}
}
