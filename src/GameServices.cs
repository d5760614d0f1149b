/*
 * Connects the game to Google Play Game Services through the GPGManager and PlayGameServices APIs.
 * On Awake it subscribes to the sign-in and license events, then starts a silent sign-in; a
 * successful sign-in copies the local player's name into Manager.Instance.playername. Submit reads
 * career and per-class stats from Manager.Instance, unlocks an achievement for each purchased
 * class, then posts leaderboard scores. The Instance accessor finds the scene's object on first
 * use and keeps it alive across scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameServices : MonoBehaviour
{
    // Singleton

    static GameServices instance;   // Single shared instance of game services

    public static GameServices Instance     // Static accessor class to retrieve the shared instance of this singleton object
    {
        get
        {
            // The scene is searched only while no instance is cached; if none exists, null is
            // returned and the search runs again on the next read.
            if (instance == null)
            {
                instance = FindObjectOfType<GameServices>();

                if (instance != null)
                    DontDestroyOnLoad(instance.gameObject);
            }

            return instance;
        }
    }
    // Classes
    public class PlayerData
    {
        public string playerId;
        public Texture2D profilePhoto;
    }

    [Serializable]
    public class Achievement
    {
        public string name;
        public string gameCenterId;
        public string playGameServicesId;        // The id obtained from the GPG Console
    }

    /// <summary>
    /// Position i pairs with Manager.Instance.classes[i], because CheckForAchievements passes
    /// indices 0 to 7; a purchased class whose index is past the end of this list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public List<Achievement> achievements;      // Configured in the Unity Inspector
	
	/// <summary>
	/// Only SubmitLeaderboards checks sign-in, the gamecenter_active flag and the editor;
	/// achievement unlock calls are made without those checks.
	/// </summary>
	public void Submit()
	{
		CheckForAchievements();
		SubmitLeaderboards();
	}
	
    void Awake()
    {
        
        // Handlers are attached before Login so the outcome of the silent sign-in started there
        // reaches them.
        GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
        GPGManager.authenticationFailedEvent += authenticationFailedEvent;
        GPGManager.licenseCheckFailedEvent += licenseCheckFailedEvent;

        Login();

    }

    void OnDestroy()
    {
        GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
        GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
    }
	
	void licenseCheckFailedEvent()
	{
		Debug.Log( "Google Play Services licenseCheckFailedEvent" );
	}
	
	void authenticationFailedEvent( string error )
	{
		Debug.Log( "Google Play Services authenticationFailedEvent: " + error );
	}
	
	void authenticationSucceededEvent( string param )
	{
		Debug.Log( "Google Play Services authenticationSucceededEvent: " + param );
		
		Manager.Instance.playername = PlayGameServices.getLocalPlayerInfo().name;
	}


    public void Login()     // Authenticate this user silently through Google Play Services.
    {
		PlayGameServices.attemptSilentAuthentication();
    }
	

    // Show leaderboards and achievements UIs
	
	public void ShowLeaderboard()
	{
		// Only the Manager's gamecenter_active flag is checked here, not whether the player is
		// signed in.
		if ( Manager.Instance.gamecenter_active )
		{
			PlayGameServices.showLeaderboard( "LEADERBOARD_BEST_ET_ID" );
		}
	}

	
	
    // Submit stats to game services

    // Submit a single achievement by its index. Each achievement's index is its position in the list assigned in the Unity inspector.
    void SubmitAchievement(int index) 
    {
		
        string achievement_id = achievements[index].playGameServicesId;
		
		PlayGameServices.unlockAchievement(achievement_id, true);
		
		
    }




    // Submit leaderboard scores
    void SubmitLeaderboards()
    {
		// Any one of three conditions aborts: the flag is off, the player is not signed in, or the
		// game runs in the Unity editor, so the editor never posts scores.
		if ( Manager.Instance.gamecenter_active == false || PlayGameServices.isSignedIn() == false || Application.isEditor == true )
		{
			Debug.Log( "Aborting GameServices.SubmitLeaderboards()..." );
			return;
		}
		
		
        // Submit times in thousandths to preserve the decimal points in the leaderboard

        long shortestET = Mathf.RoundToInt(Manager.Instance.getCareerBestET()*1000);
		// Seconds are scaled to thousandths and rounded, e.g. 5.4321 becomes 5432; only a positive
		// result is posted, so a best time of zero is skipped.
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_BEST_ET_ID", shortestET, string.Empty);
		}
		
        // Same thousandths scaling, e.g. 123.4567 becomes 123457, but unlike the times it is
        // posted even when zero.
        long topspeed = Mathf.RoundToInt(Manager.Instance.getCareerBestSpeed()*1000);
        PlayGameServices.submitScore("LEADERBOARD_TOP_SPEED_ID", topspeed, string.Empty);

        long races = Mathf.RoundToInt(Manager.Instance.getCareerRaceCount());
        PlayGameServices.submitScore("LEADERBOARD_RACE_COUNT_ID", races, string.Empty);
					
        PlayGameServices.submitScore("LEADERBOARD_MULTIPLAYER_WINS_ID", (int)Manager.Instance.multiplayerWins, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_WINS_ID", Manager.Instance.wins, string.Empty);

        PlayGameServices.submitScore("LEADERBOARD_CREDITS_ID", (int)Manager.Instance.credits, string.Empty);

        // Levels are stored from zero and posted from one, so level 0 shows as 1; classes must
        // hold at least eight entries.
        PlayGameServices.submitScore("LEADERBOARD_CLASS0_LEVEL_ID", Manager.Instance.classes[0].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS1_LEVEL_ID", Manager.Instance.classes[1].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS2_LEVEL_ID", Manager.Instance.classes[2].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS3_LEVEL_ID", Manager.Instance.classes[3].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS4_LEVEL_ID", Manager.Instance.classes[4].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS5_LEVEL_ID", Manager.Instance.classes[5].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS6_LEVEL_ID", Manager.Instance.classes[6].level+1, string.Empty);
        PlayGameServices.submitScore("LEADERBOARD_CLASS7_LEVEL_ID", Manager.Instance.classes[7].level+1, string.Empty);


        // Fastest by class:
        shortestET = Mathf.RoundToInt(Manager.Instance.classes[0].bestET*1000);
		// Each class best time follows the same rule: scaled by 1000, rounded, and posted only
		// when positive.
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS0_BEST_ET_ID", shortestET, string.Empty);
		}
		
        shortestET = Mathf.RoundToInt(Manager.Instance.classes[1].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS1_BEST_ET_ID", shortestET, string.Empty);
		}
		
        shortestET = Mathf.RoundToInt(Manager.Instance.classes[2].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS2_BEST_ET_ID", shortestET, string.Empty);
		}

        shortestET = Mathf.RoundToInt(Manager.Instance.classes[3].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS3_BEST_ET_ID", shortestET, string.Empty);
		}

        shortestET = Mathf.RoundToInt(Manager.Instance.classes[4].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS4_BEST_ET_ID", shortestET, string.Empty);
		}
		
        shortestET = Mathf.RoundToInt(Manager.Instance.classes[5].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS5_BEST_ET_ID", shortestET, string.Empty);
		}
		
        shortestET = Mathf.RoundToInt(Manager.Instance.classes[6].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS6_BEST_ET_ID", shortestET, string.Empty);
		}

        shortestET = Mathf.RoundToInt(Manager.Instance.classes[7].bestET*1000);
		if ( shortestET > 0 )
		{
			PlayGameServices.submitScore("LEADERBOARD_CLASS7_BEST_ET_ID", shortestET, string.Empty);
		}

        

    }


    void CheckForAchievements()
    {
		// Each purchased class among the first eight sends its unlock on every Submit, including
		// achievements that were already unlocked.
		racingCatagory[] classes = Manager.Instance.classes;
		
		if ( classes[0].purchased )
			SubmitAchievement(0);
		if ( classes[1].purchased )
			SubmitAchievement(1);
		if ( classes[2].purchased )
			SubmitAchievement(2);
		if ( classes[3].purchased )
			SubmitAchievement(3);
		if ( classes[4].purchased )
			SubmitAchievement(4);
		if ( classes[5].purchased )
			SubmitAchievement(5);
		if ( classes[6].purchased )
			SubmitAchievement(6);
		if ( classes[7].purchased )
			SubmitAchievement(7);

    }
}
