// Stand-in for the sign-in and achievements service (Ultimate Mobile UM_GameServiceManager, GooglePlayManager): Connect signs in on the next frame and raises OnPlayerConnected; unlocked achievements are recorded and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UM_ConnectionState
{
    CONNECTING,
    CONNECTED,
    DISCONNECTED
}

public class UM_GameServiceManager : SA_Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected;

    // Every achievement unlocked, in order, once each.
    public List<string> UnlockedAchievements = new List<string>();

    private UM_ConnectionState state = UM_ConnectionState.DISCONNECTED;

    public UM_ConnectionState ConnectionSate
    {
        get { return state; }
    }

    public bool IsConnected
    {
        get { return state == UM_ConnectionState.CONNECTED; }
    }

    public void Connect()
    {
        if (state == UM_ConnectionState.CONNECTING)
        {
            return;
        }
        state = UM_ConnectionState.CONNECTING;
        Debug.Log("Game services: connecting");
        ServiceLoop.Later(() =>
        {
            state = UM_ConnectionState.CONNECTED;
            Debug.Log("Game services: player connected");
            if (OnPlayerConnected != null)
            {
                foreach (Delegate _h in OnPlayerConnected.GetInvocationList())
                {
                    if (ServiceLoop.IsLive(_h))
                    {
                        ((Action)_h)();
                    }
                }
            }
        });
    }

    public void UnlockAchievement(string id)
    {
        if (!UnlockedAchievements.Contains(id))
        {
            UnlockedAchievements.Add(id);
            Debug.Log("Game services: achievement unlocked " + id);
        }
    }

    public void ShowAchievementsUI()
    {
        // This only writes the list to the log; no achievements screen opens, unlike the plug-in's
        // native UI.
        Debug.Log("Achievements (" + UnlockedAchievements.Count + "): " + (UnlockedAchievements.Count == 0 ? "none" : string.Join(", ", UnlockedAchievements)));
    }
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    public void LoadAchievements()
    {
        // Nothing is fetched from Google Play; the count is read from the local list of unlocks.
        Debug.Log("Google Play: " + UM_GameServiceManager.Instance.UnlockedAchievements.Count + " achievements loaded");
    }
}
