/*
 * Keeps a single persistent component that signs the player in to PlayFab, through Google Play or
 * a device ID, and stores and fetches one save string in PlayFab user data. Start sets the title
 * and, when PlayerPrefs says an account was linked before, arms a retry timer that Update runs
 * until a login begins or the client is already logged in. Google Play login runs through three
 * event callbacks: connection result, server auth code, then the PlayFab login, which ends in
 * GameServiceLoginSuccess or GameServiceLoginFailed. These two clear the in-progress flag and the
 * caller callbacks, and update the linked flag that later static queries read. Cloud saves split
 * the string into numbered keys beside a timestamp key; loads rejoin the keys and return the text
 * through the shared cloud-save callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Persists across scene loads. Most static members reach the live object through Instance, so they
/// expect one to exist.
/// </summary>
public class PlayerOnlineServices : MonoBehaviour
{
    #region Members

    #region Singleton Instance

    /// <summary>
    /// Set by the first enabled copy in CheckUnique; later copies are destroyed and never replace
    /// it.
    /// </summary>
    private static PlayerOnlineServices Instance;

    #endregion

    #region Debugging

    /// <summary>
    /// Gates most diagnostic logging; Debug.LogError calls and a few plain Debug.Log calls ignore
    /// it.
    /// </summary>
    public bool m_DebugLogOutput = false;

    #endregion

    #region Connection Management

    /// <summary>
    /// Signature for login success notifications.
    /// </summary>
    public delegate void CallbackGeneric();
    /// <summary>
    /// Signature for failure messages, and for cloud-save results where the string carries the
    /// loaded save text.
    /// </summary>
    public delegate void CallbackWithString(string message);

    /// <summary>
    /// While true, Update counts m_RetrySilentLoginTimer down and tries a login when it goes below
    /// zero.
    /// </summary>
    private bool m_RetrySilentLogin = false;
    /// <summary>
    /// Seconds until the next silent login check, counted in unscaled time.
    /// </summary>
    private float m_RetrySilentLoginTimer = -1f;
    /// <summary>
    /// Set when a login attempt starts and cleared by both login outcome handlers, so repeated
    /// requests cannot overlap attempts.
    /// </summary>
    private bool m_IsAttemptingGameServicesLogin = false;
    /// <summary>
    /// May hold several handlers combined with +=; cleared after either login outcome, so each
    /// handler fires at most once.
    /// </summary>
    private CallbackGeneric m_LoginSuccessCallback = null;
    private CallbackWithString m_LoginFailureCallback = null;
    /// <summary>
    /// Replaced (not combined) on every SaveToCloud or LoadFromCloud call; the latest caller gets
    /// the result.
    /// </summary>
    private CallbackWithString m_CloudSaveSuccessCallback = null;
    private CallbackWithString m_CloudSaveFailureCallback = null;

    #endregion

    #region Cloud Save

    // PlayFab user data key for cloud save
    private const string CloudSaveKey_Data = "CraftingKingdom_CloudSave";
    /// <summary>
    /// Key holding the timestamp of the latest upload, stored beside the numbered data keys.
    /// </summary>
    private const string CloudSaveKey_MetaData = "CraftingKingdom_CloudSave_MetaData";
    // Save string is split in <x> parts
    private const int SplitSaveString = 5;

    // Meta data string for latest cloud save; used to determine if an update is necessary
    private static string m_MetaData = String.Empty;
    /// <summary>
    /// Whether the account is known to have a cloud save. UpdateCloudSaveMetaData and SaveToCloud
    /// set it; HasCloudSave only reports it when linked, logged in and online.
    /// </summary>
    private bool m_HasCloudSave = false;
    /// <summary>
    /// Timestamp string of the last upload or the last metadata fetch, returned by
    /// GetCloudSaveMetaData.
    /// </summary>
    private string m_LatestCloudSaveMetaData = String.Empty;
    /// <summary>
    /// Shared buffer: SaveToCloud holds the outgoing string in it until the request ends, and
    /// LoadFromCloud builds the joined result in it.
    /// </summary>
    private static string s_AssembledCloudSaveString = String.Empty;

    #endregion

    #region Player Info

    /// <summary>
    /// User data key under which each successful login records the device identifier.
    /// </summary>
    const string LAST_LOGIN_KEY = "Last Login From"; 

    /// <summary>
    /// In-memory copy of the display name; it is sent to PlayFab after login and written back by
    /// SaveState.
    /// </summary>
    private static string USER_DISPLAY_NAME = String.Empty;

    /// <summary>
    /// In-memory mirror of the linked flag, set only by SetLinkedGameServicesAccount and written by
    /// SaveState.
    /// </summary>
    private static bool HAS_LINKED_ACCOUNT = false;

    /// <summary>
    /// PlayFab account id from the most recent successful login; empty until then.
    /// </summary>
    public static string PLAYFABID = String.Empty;
    private static int USER_ID = -1;

    #endregion

    #region iOS game center & Android google play login

    /// <summary>
    /// Web client id passed to Google Play when asking for the server auth code.
    /// </summary>
    private string m_AppWebID = "YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com";

    #endregion

    #endregion

    // Use this for initialization
    void OnEnable()
    {
        // Claims the singleton slot, or destroys this duplicate, as soon as the object is enabled.
        CheckUnique();
    }

    // Check that there are no duplicates of this instance
    bool CheckUnique()
    {
        // Another live instance already owns the slot, so this object is surplus.
        if (Instance != null && Instance != this)
        {
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Scene loaded, duplicate PlayerOnlineServices will be deleted.");
            }

            // DestroyImmediate removes the duplicate in the same frame, before its Start or Update
            // could run.
            DestroyImmediate(this.gameObject);
            return false;
        }
        else
        {
            Instance = this;
            // Keeps the owning object alive through scene changes, so login state and callbacks
            // carry over.
            DontDestroyOnLoad(this.gameObject);
        }

        return true;
    }

    /// <summary>
    /// Start runs CheckUnique again and returns early on a duplicate, so only the owner sets the
    /// title and starts the auto login.
    /// </summary>
    void Start()
    {
        if (!CheckUnique())
        {
            return;
        }

        // PlayFab needs the title id before any client call, so it is set before the auto login is
        // armed.
        PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";

        // Do an auto login if we're linked
        ConnectAutomaticallyIfLinked();
    }

    /// <summary>
    /// Only arms the timer here; the login itself starts from Update once the timer runs out.
    /// </summary>
    void ConnectAutomaticallyIfLinked()
    {
        if (IsGameServiceLinked())
        {
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Device supposedly has valid login. Will try to log in.");
            }

            // Update reads this flag and the timer every frame.
            m_RetrySilentLogin = true;

            // If we are currently offline (sometimes happens for a brief moment when Android devices start up),
            // retry right away or in 0.8 seconds
            if (AreWeOnline())
            {
                // Online: the first check comes after about 0.1 s. Offline: it waits 0.8 s for the
                // connection to come up.
                m_RetrySilentLoginTimer = 0.1f;
            }
            else
            {
                m_RetrySilentLoginTimer = 0.8f;
            }
        }
        else
        {
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] No linked account. Nothing to do.");
            }
        }
    }

    /// <summary>
    /// Static entry point; it needs Instance to be set and does no online or linked checks.
    /// </summary>
    public static void Login()
    {
        Instance.LoginToGameServices();
    }

    // Login to game services, used for silently connecting to PlayFab
    // if player has linked his account in the past
    void LoginToGameServices()
    {
        // A login is already in flight; its outcome handler will clear the flag.
        if (m_IsAttemptingGameServicesLogin)
        {
            return;
        }

        m_IsAttemptingGameServicesLogin = true;

        if (m_DebugLogOutput)
        {
            Debug.Log("[Player Online Services] Attempting to log player in");
        }

        // Stops Update from starting a second attempt while this one runs.
        m_RetrySilentLogin = false;

        // Google Play is the path used here; the desktop custom-ID login is a separate method.
        Instance.LoginWithGameServices_GooglePlay();
    }

    /// <summary>
    /// Example: linked but offline at start gives a timer of 0.8. If still offline when it runs
    /// out, it resets to 5, and a login starts on the first check that finds the device online.
    /// </summary>
    void Update()
    {
        // Periodically retry silently logging in. This is necessary because device may be starting and
        // the connection may be super spotty; or the initial login may have failed for some reason, so
        // we'll just keep trying periodically
        if (m_RetrySilentLogin)
        {
            // Periodically retry logging in
            m_RetrySilentLoginTimer -= Time.unscaledDeltaTime;

            // Unscaled time keeps the countdown running even when Time.timeScale is 0.
            if (m_RetrySilentLoginTimer < 0)
            {
                // Log in if not already logged in
                if (!PlayFabClientAPI.IsClientLoggedIn())
                {
                    if (AreWeOnline())
                    {
                        m_RetrySilentLogin = false; // will be triggered on login

                        LoginToGameServices();
                    }
                    else
                    {
                        // Still offline: check again in 5 seconds, and keep doing so.
                        m_RetrySilentLoginTimer = 5f;
                    }
                }
                else
                {
                    // We're logged in, stop checking
                    m_RetrySilentLogin = false;
                }
            }
        }
    }

    /// <summary>
    /// Online status comes from the Gameplay singleton, which must exist whenever these checks run.
    /// </summary>
    static bool AreWeOnline()
    {
        return Gameplay.Instance.AreWeOnline();
    }

    /// <summary>
    /// Starts a new link. Checks run in order: online, not already linked, instance present. The
    /// first one that fails reports through failureCallback and stops.
    /// </summary>
    public static void ConnectToNewGameServiceAccount(CallbackGeneric successCallback = null, CallbackWithString failureCallback = null)
    {
        // Don't even bother if we are offline
        if (!AreWeOnline())
        {
            Debug.LogWarning("[Player Online Services] Cannot attempt login, because we're offline. Aborting.");

            if (failureCallback != null)
            {
                failureCallback("Cannot attempt login, because we're offline. Aborting.");
            }

            return;
        }

        if (IsGameServiceLinked())
        {
            Debug.LogError("[Player Online Services] Already linked to an account, please unlink first.");

            if (failureCallback != null)
            {
                failureCallback("Already linked to an account, please unlink first.");
            }

            return;
        }

        if (Instance == null)
        {
            Debug.LogError("[Player Online Services] There is no 'Player Online Services' instance in the scene. Aborting.");

            if (failureCallback != null)
            {
                failureCallback("There is no 'Player Online Services' instance in the scene. Aborting.");
            }

            return;
        }

        // Handlers are added to any already waiting, so every pending caller hears the single
        // outcome.
        Instance.m_LoginSuccessCallback += successCallback;
        Instance.m_LoginFailureCallback += failureCallback;

        // If a login is already running, this call starts nothing, but the added handlers still
        // fire when that login ends.
        Instance.LoginToGameServices();
    }

    #region Service-Specific Login Callbacks

    /// <summary>
    /// Shared end point of every successful PlayFab login. It marks the account linked, records the
    /// id, syncs the display name and cloud-save metadata, and records the login device.
    /// </summary>
    void GameServiceLoginSuccess(LoginResult loginResult)
    {
        m_IsAttemptingGameServicesLogin = false;

        // Writes the linked flag to PlayerPrefs, so the next Start will try a silent login.
        SetLinkedGameServicesAccount(true);

        PLAYFABID = loginResult.PlayFabId;

        // Sends USER_DISPLAY_NAME, which each login path sets before calling this method.
        UpdateUserDisplayNameOnServer();

        if (m_LoginSuccessCallback != null)
        {
            m_LoginSuccessCallback();
        }

        // Both lists are cleared after the success callback runs, so a later login does not fire
        // old handlers again.
        m_LoginSuccessCallback = null;
        m_LoginFailureCallback = null;

        // Refreshes m_HasCloudSave and the metadata in the background now that the client is
        // logged in.
        UpdateCloudSaveMetaData();

        var request = new GetUserDataRequest()
        {
            Keys = new List<string>() { LAST_LOGIN_KEY }
        };

        var updateRequest = new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>() { { LAST_LOGIN_KEY, SystemInfo.deviceUniqueIdentifier } }
        };

        // The write is nested in the read's success handler, so the previous device value is read
        // before it is overwritten. If the read fails, the write is skipped.
        PlayFabClientAPI.GetUserData(request, (result) =>
        {
            if (result.Data == null || result.Data.Count == 0) 
            {
                if (m_DebugLogOutput)
                {
                    Debug.Log("[Player Online Services] This account has never been logged into.");
                }
            }
            else
            {
                foreach (var item in result.Data)
                {
                    if (item.Key.CompareTo(LAST_LOGIN_KEY) == 0)
                    {
                        // Compares the stored device identifier with this device's; the result is
                        // only logged.
                        bool loggedInFromSameDevice = item.Value.Value.CompareTo(SystemInfo.deviceUniqueIdentifier) == 0;

                        if (m_DebugLogOutput)
                        {
                            Debug.Log("[Player Online Services] This account was last logged in from " + (loggedInFromSameDevice ? "this device." : "a DIFFERENT device."));
                        }
                    }
                }
            }

            // Records this device as the latest login whether or not the key existed before.
            PlayFabClientAPI.UpdateUserData(updateRequest, (updateResult) =>
            {                
                if (m_DebugLogOutput)
                {
                    Debug.Log("[Player Online Services] Successfully updated user data");
                }
                
            }, (error) =>
            {               
                if (m_DebugLogOutput)
                {
                    Debug.Log("[Player Online Services] Got error setting user data: " + error.ErrorDetails);
                }
            });
        }, (error) =>
        {            
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Got error retrieving user data: " + error.ErrorDetails);
            }
        });
    }

    /// <summary>
    /// Login failure end point. It clears the linked flag, so automatic login stays off until a
    /// successful link.
    /// </summary>
    void GameServiceLoginFailed(string errorMessage)
    {
        if (m_DebugLogOutput)
        {
            Debug.Log("[Player Online Services] GameServiceLoginFailed");
        }

        SetLinkedGameServicesAccount(false);
        m_IsAttemptingGameServicesLogin = false;

        if (m_LoginFailureCallback != null)
        {
            // The failure handlers get the message, then both lists are cleared, as on success.
            m_LoginFailureCallback(errorMessage);
        }

        m_LoginSuccessCallback = null;
        m_LoginFailureCallback = null;
    }

    /// <summary>
    /// PlayFab error overload used as the error delegate for PlayFab login calls; it turns the
    /// error into a report string and forwards it.
    /// </summary>
    void GameServiceLoginFailed(PlayFabError errorMessage)
    {
        if (m_DebugLogOutput)
        {
            Debug.Log("[Player Online Services] GameServiceLoginFailed");
        }

        GameServiceLoginFailed(errorMessage.GenerateErrorReport());
    }

    #endregion

    #region Service Login

    // Sample login using desktop device ID as User ID
    void LoginWithGameServices_Desktop()
    {
        // CreateAccount true makes PlayFab create an account for an unknown device id instead of
        // failing.
        var request = new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, CreateAccount = true };

        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            // The display name is set before GameServiceLoginSuccess, so the device name is what
            // gets sent to PlayFab.
            SetUserDisplayName(SystemInfo.deviceName);

            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] SUCCESSFUL PlayFab Login with Desktop ID!");
            }

            GameServiceLoginSuccess(result);

        }, GameServiceLoginFailed);
    }        

    // Login using Google Play
    void LoginWithGameServices_GooglePlay()
    {
        // Starts the Google Play connection; the rest of the flow continues in
        // ActionConnectionResultReceived.
        if (m_DebugLogOutput)
        {
            Debug.Log("[Player Online Services] Trying to log into Google");
        }

        // Each handler is removed before it is added, so repeated attempts leave exactly one
        // subscription and the handler fires once per event.
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
        GooglePlayConnection.ActionPlayerDisconnected -= ActionGoogleDisconnected;
        GooglePlayConnection.ActionPlayerDisconnected += ActionGoogleDisconnected;

        GooglePlayConnection.Instance.Connect();  
    }

    /// <summary>
    /// A Google disconnect clears the link, reports a failed login to pending callers, then closes
    /// the connection.
    /// </summary>
    void ActionGoogleDisconnected()
    {
        UnlinkGameServiceAccount();
        GameServiceLoginFailed("Google Login failed");         
        GooglePlayConnection.Instance.Disconnect();
    }

    /// <summary>
    /// On success, asks for a server auth code, which ServerAuthCodeLoaded exchanges for a PlayFab
    /// login. On failure, it ends the attempt through GameServiceLoginFailed.
    /// </summary>
    void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        if (m_DebugLogOutput)
        {
            Debug.Log("[Player Online Services] Log in to Google successful? " + result.IsSuccess + " Error code: " + result.code);
        }

        if (result.IsSuccess)
        {
            // Stores the Google player name so UpdateUserDisplayNameOnServer can send it after the
            // PlayFab login.
            SetUserDisplayName(GooglePlayManager.Instance.player.name);

            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Attempting to get an authorization code for the server");
            }

            // We need to get a short-term authorization code for the server

            Debug.Log("Attempting to get a server token");

            // Same remove-then-add pattern, so only one ServerAuthCodeLoaded handler is
            // registered.
            GooglePlayManager.ActionServerAuthCodeLoaded -= ServerAuthCodeLoaded;
            GooglePlayManager.ActionServerAuthCodeLoaded += ServerAuthCodeLoaded;
            GooglePlayManager.Instance.GetGamesServerAuthCode(m_AppWebID);         

        }
        else
        {
            // Network errors skip the explicit unlink here; GameServiceLoginFailed below writes
            // the linked flag as false in both cases.
            if (result.code != GP_ConnectionResultCode.NETWORK_ERROR)
            {
                UnlinkGameServiceAccount();
            }

            // The message starts with the result code, so callers can tell failure kinds apart.
            GameServiceLoginFailed(result.code + " (Google Login failed)"); 
        }
    }

    /// <summary>
    /// Receives the one-time code from Google Play and passes it to PlayFab, which finishes the
    /// login and creates an account on first use.
    /// </summary>
    void ServerAuthCodeLoaded(GooglePlayResult result, string authToken)
    {
        Debug.Log("Server Auth Code from Google received? " + result.IsSucceeded + " Message: " + result.Message);

        if (result.IsSucceeded)
        {
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Token received, now logging player on to server");
            }

            // This is the normal flow for authentication / linking an account
            var serverLoginRequest = new LoginWithGoogleAccountRequest()
            {
                TitleId = PlayFabSettings.TitleId,
                ServerAuthCode = authToken,
                CreateAccount = true
            };

            // Success and failure both go to the shared handlers, which clear the in-progress
            // flag.
            PlayFabClientAPI.LoginWithGoogleAccount(serverLoginRequest, GameServiceLoginSuccess, GameServiceLoginFailed);
        }
        else
        {
            // Without a code, PlayFab login cannot go ahead, so the link is cleared and the
            // attempt ends as a failure.
            UnlinkGameServiceAccount();

            GameServiceLoginFailed(result.Message + " (Google Play Authentication Failed)");
        }
    }

    /// <summary>
    /// Logs a PlayFab error at error level, whatever the debug flag says.
    /// </summary>
    void OnPlayFabError(PlayFabError error)
    {
        Debug.LogError("[Player Online Services] PlayFab Error received: " + error.GenerateErrorReport());
    }

    #endregion

    #region Save/Load

    /// <summary>
    /// True only when the Gameplay check says online and the PlayFab client holds a session.
    /// </summary>
    public static bool IsConnectedToPlayfab()
    {
        return AreWeOnline() && PlayFabClientAPI.IsClientLoggedIn();
    }

    // Check local PlayerPrefs for a linked game service
    public static bool IsGameServiceLinked()
    {
        // Linked means the stored int is exactly 1; a missing key reads as 0, that is, not linked.
        return PlayerPrefs.GetInt("GAMESERVICES_HasGameServiceLogin", 0) == 1;
    }

    // Checks if the player has a linked account, is logged in and online,
    // and whether a cloud save was found for the account
    public static bool HasCloudSave()
    {
        // No linked account? We did not find a cloud save?
        if (!IsGameServiceLinked())
        {
            // Reads the debug flag through Instance, so this query needs the singleton to exist.
            if (Instance.m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Can't find cloud save because there's no account linked");
            }

            return false;
        }

        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            return false;
        }

        if (!AreWeOnline())
        {
            if (Instance.m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Can't find cloud save because we're not online");
            }

            return false;
        }

        // All preconditions hold; the answer is whatever the last metadata fetch or upload
        // recorded.
        return Instance.m_HasCloudSave;
    }

    /// <summary>
    /// Returns an empty string unless HasCloudSave is true, so callers can compare timestamps
    /// without checking first.
    /// </summary>
    public static string GetCloudSaveMetaData()
    {
        if (!HasCloudSave())
        {
            return String.Empty;
        }

        return Instance.m_LatestCloudSaveMetaData;
    }

    // Remove the linked account
    public static void UnlinkGameServiceAccount()
    {
        // Only clears the local flag; the PlayFab session is not logged out here.
        SetLinkedGameServicesAccount(false);

    }

    /// <summary>
    /// Updates the PlayerPrefs flag and its static mirror together, then writes PlayerPrefs to disk
    /// right away so the state survives a crash.
    /// </summary>
    static void SetLinkedGameServicesAccount(bool hasAccount)
    {
        PlayerPrefs.SetInt("GAMESERVICES_HasGameServiceLogin", hasAccount ? 1 : 0);

        HAS_LINKED_ACCOUNT = hasAccount;

        PlayerPrefs.Save();

    }

    /// <summary>
    /// Stores the name both in PlayerPrefs, for GetUserDisplayName, and in the static field, for
    /// the server update and SaveState.
    /// </summary>
    void SetUserDisplayName(string name)
    {
        PlayerPrefs.SetString("GAMESERVICES_DisplayName", name);

        USER_DISPLAY_NAME = name;

        PlayerPrefs.Save();

    }

    /// <summary>
    /// Pushes the current display name to the PlayFab title; the result is only logged.
    /// </summary>
    void UpdateUserDisplayNameOnServer()
    {        
        var updateDisplayRequest = new UpdateUserTitleDisplayNameRequest()
        {
            DisplayName = USER_DISPLAY_NAME
        };

        PlayFabClientAPI.UpdateUserTitleDisplayName(updateDisplayRequest, updateResult =>
        {
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Successfully set user display name.");
            }
        },
        error =>
        {
            if (m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Got error saving game setting user display name to PlayFab: " + error.ErrorDetails);
            }
        });
    }

    /// <summary>
    /// Reads PlayerPrefs, not the static field, so it returns the name saved in earlier sessions
    /// too; empty if none was saved.
    /// </summary>
    public static string GetUserDisplayName()
    {
        return PlayerPrefs.GetString("GAMESERVICES_DisplayName", String.Empty);
    }

    /// <summary>
    /// Writes the in-memory linked flag and display name back to PlayerPrefs and saves.
    /// </summary>
    public static void SaveState()
    {
        PlayerPrefs.SetInt("GAMESERVICES_HasGameServiceLogin", HAS_LINKED_ACCOUNT ? 1 : 0);

        PlayerPrefs.SetString("GAMESERVICES_DisplayName", USER_DISPLAY_NAME);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns the success flag it was given, so callers can write "return
    /// TriggerCloudSaveCallback(false, ...)" to report and return false at once. Failures are
    /// always logged as errors.
    /// </summary>
    static bool TriggerCloudSaveCallback(bool success, string msgData = "")
    {
        if (success)
        {
            if (Instance.m_CloudSaveSuccessCallback != null)
            {
                Instance.m_CloudSaveSuccessCallback(msgData);
            }
        }
        else
        {
            Debug.LogError("[Player Online Services] " + msgData);

            if (Instance.m_CloudSaveFailureCallback != null)
            {
                Instance.m_CloudSaveFailureCallback(msgData);
            }
        }

        return success;
    }

    /// <summary>
    /// Returns false when there is no instance or a precondition fails, in both cases after
    /// reporting through errorCallback. True means only that the upload was sent; the outcome
    /// arrives through the callbacks.
    /// </summary>
    public static bool SaveToCloud(string cloudSaveString, CallbackWithString successCallback, CallbackWithString errorCallback)
    {
        if (Instance == null)
        {
            return false;
        }

        // Replaces any earlier cloud-save callbacks before the checks, so even an early failure
        // reaches this caller.
        Instance.m_CloudSaveSuccessCallback = successCallback;
        Instance.m_CloudSaveFailureCallback = errorCallback;

        // Check if we're online & logged in before uploading cloud save
        if (!AreWeOnline())
        {
            return TriggerCloudSaveCallback(false, "Cannot save to cloud, because we are offline.");

        }

        // Check if there's a game service login first - cloud saving will not work unless
        // we have an account to associate the cloud data with
        if (!IsGameServiceLinked())
        {
            return TriggerCloudSaveCallback(false, "Cannot save to cloud, because Google Play/GameCenter are not linked.");
        }

        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            return TriggerCloudSaveCallback(false, "Cannot save to cloud, because we are not logged in.");
        }

        // The upload time from UnbiasedTime becomes the metadata that later fetches compare
        // against.
        m_MetaData = UnbiasedTime.Instance.Now().ToString();

        s_AssembledCloudSaveString = cloudSaveString;

        int totalSaveStringLength = s_AssembledCloudSaveString.Length;

        List<string> assembledString = new List<string>(SplitSaveString);
        // Integer division: the last part takes the remainder. Example: 23 characters gives parts
        // of 4 at offsets 0, 4, 8 and 12, and the last part holds 7 characters from offset 16.
        // With fewer than 5 characters, the first four parts are empty.
        int individualPartLength = totalSaveStringLength / SplitSaveString;

        for (int i = 0; i < SplitSaveString; ++i)
        {
            if (i == (SplitSaveString - 1))
            {
                // The last slice runs to the end of the string, so no characters are lost to the
                // rounding down.
                assembledString.Add(s_AssembledCloudSaveString.Substring(i * individualPartLength,
                    totalSaveStringLength - (i * individualPartLength)));
            }
            else
            {
                assembledString.Add(s_AssembledCloudSaveString.Substring(i * individualPartLength, individualPartLength));
            }
        }

        // Metadata and all data parts go in one request, so the timestamp and the parts are
        // written together.
        var dataToUpload = new Dictionary<string, string>() { { CloudSaveKey_MetaData, m_MetaData } };

        for (int i = 0; i < SplitSaveString; ++i)
        {
            // Keys are the data prefix plus a single digit 0 to 4, the format LoadFromCloud
            // expects.
            dataToUpload.Add(CloudSaveKey_Data + i.ToString("0"), assembledString[i]);
        }

        var updateRequest = new UpdateUserDataRequest()
        {
            Data = dataToUpload
        };

        PlayFabClientAPI.UpdateUserData(updateRequest, updateResult =>
        {
            if (Instance.m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Successfully updated save game with PlayFab (" + totalSaveStringLength.ToString("0") + " bytes)");
            }

            // Local metadata and the flag change only after PlayFab accepts the write.
            Instance.m_LatestCloudSaveMetaData = m_MetaData;

            Instance.m_HasCloudSave = true;

            TriggerCloudSaveCallback(true);

            // Tells every component under the ScreenSystem object that cloud-save data changed;
            // the option avoids an error when none of them handles the message.
            ScreenSystem.Instance.gameObject.BroadcastMessage("UpdateCloudSaveData", SendMessageOptions.DontRequireReceiver);

            s_AssembledCloudSaveString = String.Empty;
        }, error =>
        {
            // After a failed upload, no cloud save is assumed until the next metadata fetch.
            Instance.m_HasCloudSave = false;

            if (Instance.m_DebugLogOutput)
            {
                Debug.Log("[Player Online Services] Got error saving game  (" + totalSaveStringLength.ToString("0") + " bytes) to PlayFab: " + error.ErrorDetails);
                Debug.Log("[Player Online Services] File String: " + s_AssembledCloudSaveString);
            }

            TriggerCloudSaveCallback(false, error.GenerateErrorReport());

            s_AssembledCloudSaveString = String.Empty;
        });

        return true;
    }

    #endregion

    #region Cloud Sync State

    /// <summary>
    /// Fetches only the metadata key, to learn whether a cloud save exists and how recent it is,
    /// without downloading the save.
    /// </summary>
    public static void UpdateCloudSaveMetaData()
    {
        // No request is sent unless online and logged in; the cached state stays as it was.
        if (!IsConnectedToPlayfab())
        {
            return;
        }

        var request = new GetUserDataRequest()
        {
            Keys = new List<string>() { CloudSaveKey_MetaData }
        };

        PlayFabClientAPI.GetUserData(request, result =>
        {
            if (result.Data == null || result.Data.Count == 0)
            {
                if (Instance.m_DebugLogOutput)
                {
                    Debug.Log("[Player Online Services] This account has no cloud save.");
                }

                // No data at all means no save yet for this account.
                Instance.m_HasCloudSave = false;
            }
            else
            {
                // Look for cloud save meta data - if not found, we don't have cloud game save yet
                foreach (var item in result.Data)
                {
                    // If data comes back but this key is missing, m_HasCloudSave keeps its earlier
                    // value.
                    if (item.Key.CompareTo(CloudSaveKey_MetaData) == 0)
                    {
                        if (Instance.m_DebugLogOutput)
                        {
                            Debug.Log("[Player Online Services] Cloud Save Meta Data received from PlayFab: " + item.Value.Value);
                        }

                        Instance.m_LatestCloudSaveMetaData = item.Value.Value;

                        Instance.m_HasCloudSave = true;

                        // Screens are told to refresh only when the metadata key was found.
                        ScreenSystem.Instance.gameObject.BroadcastMessage("UpdateCloudSaveData", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }, error =>
        {
            Debug.LogError("[Player Online Services] Got error retrieving PlayFab Cloud Save data: " + error.ErrorDetails);
        }
        );
    }

    /// <summary>
    /// Downloads the numbered parts, joins them in index order, and passes the joined string to the
    /// success callback.
    /// </summary>
    public static void LoadFromCloud(CallbackWithString successCallback, CallbackWithString errorCallback)
    {
        // Callbacks are set before the HasCloudSave check, so that failure is reported to this
        // caller as well.
        Instance.m_CloudSaveSuccessCallback = successCallback;
        Instance.m_CloudSaveFailureCallback = errorCallback;

        if (!HasCloudSave())
        {
            Debug.LogError("[Player Online Services] Could not locate cloud save. If you are sure one exists, please verify that game account is linked and internet connection is working.");

            TriggerCloudSaveCallback(false, "Could not locate cloud save. If you are sure one exists, please verify that game account is linked and internet connection is working.");
            return;
        }

        // Asks for the same keys SaveToCloud writes: the prefix plus 0 through 4.
        List<string> dataToRequest = new List<string>(SplitSaveString);

        for (int i = 0; i < SplitSaveString; ++i)
        {
            dataToRequest.Add(CloudSaveKey_Data + i.ToString("0"));
        }

        var request = new GetUserDataRequest()
        {
            Keys = dataToRequest
        };

        PlayFabClientAPI.GetUserData(request, result =>
        {
            if (result.Data == null || result.Data.Count == 0)
            {
                if (Instance.m_DebugLogOutput)
                {
                    Debug.Log("[Player Online Services] This account has no cloud save.");
                }

                TriggerCloudSaveCallback(false, "This account has no cloud save");
            }
            else
            {
                // Assemble from partial strings!
                int SavesToAssemble = SplitSaveString * 2;

                List<string> assembledString = new List<string>(SavesToAssemble);

                for (int i = 0; i < SavesToAssemble; ++i)
                {
                    assembledString.Add(string.Empty);
                }

                int availableSaveParts = 0;

                foreach (var item in result.Data)
                {
                    // Takes the single character right after the prefix as the part number,
                    // matching the one-digit keys written on save.
                    string numbers = item.Key.Substring(CloudSaveKey_Data.Length, 1);
                    int partIndex = -1;

                    if (int.TryParse(numbers, out partIndex))
                    {
                        // An index outside the slot list is skipped without being counted.
                        if (partIndex < assembledString.Count)
                        {
                            assembledString[partIndex] = item.Value.Value;
                            availableSaveParts++;
                        }
                    }
                    else
                    {
                        // Any key whose digit does not parse ends the whole load with a failure
                        // callback; no partial string is returned.
                        Debug.LogError("[Player Online Services] Error loading cloud save. Couldn't parse key '" + item.Key + "' - invalid format. Aborting.");
                        TriggerCloudSaveCallback(false, "Error loading cloud save. Couldn't parse key '" + item.Key + "' - invalid format. Aborting.");
                        return;
                    }
                }

                if (availableSaveParts > 0)
                {
                    s_AssembledCloudSaveString = string.Empty;

                    // Joins the first availableSaveParts slots in index order, which assumes the
                    // returned parts are numbered from 0 without gaps. With all five keys present,
                    // this rebuilds the string that was uploaded.
                    for (int i = 0; i < availableSaveParts; ++i)
                    {
                        s_AssembledCloudSaveString += assembledString[i];
                    }

                    if (Instance.m_DebugLogOutput)
                    {
                        Debug.LogFormat("Found {0} partial cloud save strings.", availableSaveParts);
                    }

                    if (Instance.m_DebugLogOutput)
                    {
                        string bytes = s_AssembledCloudSaveString.Length.ToString("0");

                        Debug.Log("[Player Online Services] Cloud Save received from PlayFab (" + bytes + " bytes).");
                    }

                    // The joined save text goes to the success callback as its message argument.
                    TriggerCloudSaveCallback(true, s_AssembledCloudSaveString);
                }
                else
                {
                    Debug.LogError("[Player Online Services] Couldn't find data, online save game appears to be corrupt - sorry.");
                    // Data came back but no part could be placed, so the load fails.
                    TriggerCloudSaveCallback(false, "Couldn't find data, online save game appears to be corrupt - sorry.");
                }
            }
        }, error =>
        {
            Debug.LogError("[Player Online Services] Got error retrieving PlayFab Cloud Save data: " + error.ErrorDetails);

            // Request-level errors reach the caller through the same failure callback as the other
            // load failures.
            TriggerCloudSaveCallback(false, "Got error retrieving PlayFab Cloud Save data: " + error.ErrorDetails);
        }
        );  
    }

    #endregion
}
