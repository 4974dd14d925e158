/*
 * Wraps Google Play sign-in, leaderboards, achievements and Android dialogs behind static calls.
 * Init connects only when the network is reachable and otherwise reports failure at once through
 * onConnected. The connection result handler relays success or failure to that same event. Score
 * and achievement calls do nothing unless the connection is usable, whereas ShowLearderBoard waits
 * for a connection through a one-shot handler. Recovery drops the result handler until Init adds
 * it again.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using SA.Common.Pattern;
using SA.Foundation.Templates;



public class ServiceManager
{
    
    public delegate void OnConnected(bool isSuccess);

    public static event OnConnected onConnected;

    private const string BEST_SCORE_LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";


    /// <summary>
    /// This is true only when a network is reachable and the Google Play connection is already in
    /// the connected state; reading it starts no connection.
    /// </summary>
    public static bool isServiceAvailable 
    {
        get{
            if(Application.internetReachability == NetworkReachability.NotReachable){
                return false;
            }else{
                return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED;
            }
        }
    }

    public static void Init()
    {
        // When offline, subscribers receive false synchronously, so a handler added by
        // ShowLearderBoard runs and removes itself before Init returns.
        if(Application.internetReachability != NetworkReachability.NotReachable){
            InitAndroid();
        }else{
            // 連画無しの状態で
            onConnected(false);
        }
    }

    public static void Recovery()
    {
        Recovery_Android();
    }

    public static void Reset()
    {
        Singleton<GooglePlayManager>.Instance.ResetAllAchievements();
    }

    public static void SumbmitLeaderBoard(string key, int score)
    {
        if (isServiceAvailable)
            Singleton<GooglePlayManager>.Instance.SubmitScoreById(key,score);
    }

    /// <summary>
    /// The stored top score is submitted to the best-score board before the board for key is
    /// opened. When not connected, both wait for the connection result.
    /// </summary>
    public static void ShowLearderBoard(string key)
    {
        if (isServiceAvailable)
        {
            SumbmitLeaderBoard(BEST_SCORE_LEADERBOARD_ID, GameDataManager.TopScore);
            Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(key);
        }
        else
        {
            // It is declared before assignment so the lambda can refer to itself. It unsubscribes
            // on either result, so a failed attempt leaves no handler behind and a later call adds
            // a fresh one.
            OnConnected showOnConnected = null;
            showOnConnected = isSuccess =>
            {
                onConnected -= showOnConnected;
                if (isSuccess)
                {
                    SumbmitLeaderBoard(BEST_SCORE_LEADERBOARD_ID, GameDataManager.TopScore);
                    Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(key);
                }
            };
            onConnected += showOnConnected;
            Init();
        }
    }

    public static void UnlockAchievement(string key)
    {
        if (isServiceAvailable)
            Android_UnlockAchievement(key);
    }

    public static void IncrementAchievement(string key, int add_progress, int max_progress)
    {
        if (isServiceAvailable)
            Android_IncrementAchievement(key,add_progress);
    }

    public static void ShowAchievementBoard()
    {
        // When unavailable, this only starts a connection. The board is not opened once it
        // succeeds, so the caller has to ask again.
        if (isServiceAvailable)
            Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
        else
            Init();
    }

    public static void ShowSystemPopup(string title="", string content="")
    {
        AndroidMessage.Create(title, content);
    }

    public static void ShowSystemPopup(string title, string content, string yes, string no, System.Action<DialogResult> onComplete)
    {
        var dialog = AndroidDialog.Create(title, content, yes, no);
        // onComplete is attached to the dialog's completion event and receives the chosen button's
        // result.
        dialog.ActionComplete += onComplete;
    }

    public static void ShowRateUsPopup(string title, string message)
    {
        AndroidRateUsPopUp.Create(title, message, ServiceIDs.GetMarketUrl());
    }


    /// <summary>
    /// The handler is subscribed before Connect so the result is not missed. An earlier
    /// subscription is removed first, so repeated calls keep one.
    /// </summary>
    private static void InitAndroid()
    {
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
        Singleton<GooglePlayConnection>.Instance.Connect();
    }

    /// <summary>
    /// With the handler removed, later connection results no longer reach onConnected until
    /// InitAndroid subscribes it again.
    /// </summary>
    private static void Recovery_Android()
    {
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
    }

    private static void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        if (result.IsSuccess)
        {
            Debug.Log("Connected!");
            onConnected(true);
        }
        else
        {
            Debug.Log("Cnnection failed with code: " + result.code.ToString());
            onConnected(false);
        }
    }

    private static void Android_UnlockAchievement(string key)
    {
        Singleton<GooglePlayManager>.Instance.UnlockAchievementById(key);
     }

    private static void Android_IncrementAchievement(string key, int value)
    {
        Singleton<GooglePlayManager>.Instance.IncrementAchievementById(key, value);
    }
    

    
}
