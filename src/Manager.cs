/*
 * Runs the single-player drag-racing career and the parts of multiplayer it shares. It loads saved
 * progress into the racingCatagory table and spawns the track, menu car and race cars from
 * Resources by name. It drives the burnout, staging and launch as chained coroutines, decides the
 * winner from the timed results, pays prize credits and writes progress back to PlayerPrefs. The
 * Manager holds the shared race state (current class, the player and opponent entries, ET/RT/TT
 * and the winner code), which these coroutines read and write in turn. A single-player race goes
 * SetupSinglePlayer, BeginRace, opponentCrossFinishline plus playerCrossFinishline, then reset.
 * raceController must be set by a Setup call before the race coroutines use it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One racing class: its track, unlock and price rules, career counters and best times, per-round
/// prize tables, opponent difficulty tuning, and its car and opponent rosters. Manager reaches each
/// class by index in classes[]. retrievePrefs overwrites most counters from PlayerPrefs and
/// savePrefs writes them back under the same keys.
/// </summary>
[System.Serializable]
public class racingCatagory
{
	public string name;
	public string classDescription;
	public string trackName;
	public int unlockRoundPrize;
	/// <summary>
	/// Set by purchaseRacingClass or UnlockEverything, and forced true for classes 0 to 2 on load.
	/// purchaseCar refuses any car whose class lacks this flag.
	/// </summary>
	public bool purchased;
	/// <summary>
	/// purchaseRacingClass only proceeds when this is set. Buying a class sets it on the next
	/// class, and classes 0 to 3 are forced true on load.
	/// </summary>
	public bool unlocked;
	public bool madeVisible; // For showing in upgrade panel
	/// <summary>
	/// Compared with the previous class's level plus one. tryUnlockNextClass shows its popup only
	/// on exact equality, while purchaseRacingClass makes the class free once the value is reached
	/// or passed.
	/// </summary>
	public int levelRequiredToUnlock;
	public int price;
	/// <summary>
	/// Incremented once per clean launch in BegineRaceSequence; a false start ends that sequence
	/// before the count. getCareerRaceCount sums it over all classes.
	/// </summary>
	public int raceCount;				
	/// <summary>
	/// Incremented on every clean launch, so it is the denominator for firstoffline.
	/// </summary>
	public int firstofflineRaceCount; 
	/// <summary>
	/// Counts races in which the player's reaction time was strictly lower than the opponent's.
	/// </summary>
	public int firstoffline;
	public int finalsParticipated;
	public int finalsWon;
	public int wins;
	/// <summary>
	/// r1winCount, r2winCount and r3winCount count wins in rounds 1 to 3 at the current level. Each
	/// win lowers that round's prize in getPrize, and all three return to zero when the final is
	/// won.
	/// </summary>
	public int r1winCount;
	public int r2winCount;
	public int r3winCount;
	/// <summary>
	/// Raised by one for each final won. It feeds the squared term of getPrize and the opponent
	/// difficulty step in refreshOpponentEnginePower.
	/// </summary>
	public int level;
	/// <summary>
	/// Single-player round from 1 to 4, where 4 is the final. reset and retrievePrefs keep it in
	/// that range, and it is briefly 0 after a final ends.
	/// </summary>
	public int round;
	/// <summary>
	/// Index into cars for the selected car. SpawnMenuCar, spawnPlayerVehicle and savePrefs all
	/// resolve the player through it.
	/// </summary>
	public int carID; // selection
	public int opponentID; // selection
	public float difficultyLevelCap; // max trackDifficultyFactor before reduced diffy rate
	public float difficultyAfterCap; // difficultyFactor after difficultyLevelCap reached
	/// <summary>
	/// Indexed by the round number passed to getPrize. A lost race reads index 5, so the array
	/// needs at least six entries.
	/// </summary>
	public int[] basePrizeCredits; // base prize €€€ (before any decaying effects)
	/// <summary>
	/// Coefficient on level squared in getPrize, indexed like basePrizeCredits.
	/// </summary>
	public float[] prizeCurves; // prize balancing
	public float trackDifficultyFactor; // adjusts opponent's performance based on level
	public float followCamDistance = 0.15f;
	/// <summary>
	/// Multiplied by 10000 to give the force passed to StartBurnout when the burnout phase begins.
	/// </summary>
	public float burnoutLength; // base burnout distance 
	/// <summary>
	/// For these four bests, 0 means no record yet. Every comparison that updates them treats 0 as
	/// beaten.
	/// </summary>
	public float bestET; // best elapsed time (in career)
	public float bestRT;	// best reaction time
	public float bestTT; // best total time
	public float bestSpeed; // best speed
	public carBaseClass[] cars;
	public opponentBaseClass[] opponents;
}

/// <summary>
/// Per-phase flags. In the shown code only menu is written (set true at the end of Awake). racing
/// is set true at the player's green and false by both Setup methods.
/// </summary>
[System.Serializable]
public class LegacyMode
{
	public bool menu;	
	public bool garage; 	
	public bool choosingClass; 	
	public bool choosingCar; 	
	public bool choosingOpponent; 
	public bool chooseTrack;
	public bool racing1; 
	public bool racing2;
	public bool racing3;
	public bool endRace; 
	public bool strip1; 
	public bool strip2;
	public bool strip3;
	public bool redlight;
	public bool racing;
}

public enum GameMode { menus, singleplayer, multiplayer }

/// <summary>
/// Central MonoBehaviour owning career state, vehicle and track spawning, the race start
/// coroutines, result evaluation, purchases and persistence. Other code reaches it through
/// Instance.
/// </summary>
public class Manager : MonoBehaviour
{
	public delegate void EventHandler();
	public static event EventHandler OnTrackLoaded;

	/// <summary>
	/// Cached by the Instance getter; Awake does not assign it.
	/// </summary>
	private static Manager instance;
	
	/// <summary>
	/// Chooses the timing mode. When false, ET runs from the player's own launch and TT adds RT.
	/// When true, ET runs from raceBeginTime, so it already contains the reaction time and TT
	/// equals ET.
	/// </summary>
	public bool ET_includes_RT;
	/// <summary>
	/// Obscured in memory, so every arithmetic use casts it to int first and assigns the result
	/// back.
	/// </summary>
	public ObscuredInt credits; // players credits
	/// <summary>
	/// Indexed by class id throughout. retrievePrefs forces flags on indices 0 to 3, so at least
	/// four classes must be configured.
	/// </summary>
	public racingCatagory[] classes; // car configurations and econemy settings
	/// <summary>
	/// Points at classes[currentClass].cars[carID]. SpawnMenuCar, spawnPlayerVehicle and
	/// retrievePrefs re-point it, and savePrefs stores it back into that slot before writing prefs.
	/// </summary>
	[HideInInspector] public carBaseClass player; // pointer

	public GameObject menuCar;
	public int removeAdsPrice;
	[HideInInspector]	public bool removeAdsPurchased;
	[HideInInspector] public bool EverythingUnlockedPurchased;
	/// <summary>
	/// Taken from the current class's opponents by newOpponent or spawnCPUvehicle. The staging code
	/// checks it for null, but result evaluation reads it unconditionally.
	/// </summary>
	public opponentBaseClass opponent; // pointer
	[HideInInspector] public float yellowTime = 1.0f;
	public int handicapLimit = 100;
	/// <summary>
	/// Index into classes for the class being played; persisted under "currentClass".
	/// </summary>
	[HideInInspector] public int currentClass;
	/// <summary>
	/// Holds the class index whose trackName was loaded by spawnTrack.
	/// </summary>
	[HideInInspector] public int trackID;
	[HideInInspector] public GameObject track;
	[HideInInspector] public bool soundActive = true;

	[HideInInspector]	public string playername;
	/// <summary>
	/// This value and deviceSpecificSteeringOffset come from Device in Awake. They are copied onto
	/// every spawned player or remote car controller.
	/// </summary>
	[HideInInspector] public float deviceSpecificKickOffset = 1.0f;
	[HideInInspector] public float deviceSpecificSteeringOffset = 1.0f;

	/// <summary>
	/// Career-wide win total, incremented together with the current class's wins and saved under
	/// "wins".
	/// </summary>
	[HideInInspector] public int wins;
	
	public LegacyMode legacyMode;
	public GameMode mode;
	
	[HideInInspector] public UIController ui;
	[HideInInspector] public LightTreeController lightTree;

	[HideInInspector] public float ET; // elapsed time
	[HideInInspector] public float RT; // reaction time
	[HideInInspector] public float TT; // total time
	[HideInInspector] public float speed; // max speed in mph
	/// <summary>
	/// GetSpawnPointId maps lane 0 to index 2 and any other lane to index 1. The menu car also uses
	/// index 1, and the CPU controller is always given index 2.
	/// </summary>
	[HideInInspector] public Transform[] spawnPoint;

	public int localPlayerLaneId = 1; 
	public int carMPH;
	/// <summary>
	/// While true, reset returns at once and leaves round and winner unchanged.
	/// </summary>
	[HideInInspector] public bool crashed;
	/// <summary>
	/// Cleared by both Setup methods and set by opponentCrossFinishline. playerCrossFinishline
	/// waits on it before comparing times.
	/// </summary>
	[HideInInspector] public bool NPC_finishedRace;
	[HideInInspector] public bool player_finishedRace;
	[HideInInspector] public int NPC_wins;
	[HideInInspector] public bool NPCcrashed;
	public string camLabel;
	/// <summary>
	/// In mode 0 the race waits for the chase camera to face forward before the burnout, and the
	/// Setup methods call LookAtForward. Mode 1 hides the car glass. The value is also sent to the
	/// light tree as its position and persisted.
	/// </summary>
	public int camMode;
	public bool vibration;
	public bool tutorial;
	[HideInInspector] public bool prestage;
	public SoundController soundContrllr; 
	public Transform engineOffset;
	public int crashCount;
	public bool gamecenter_active;
	/// <summary>
	/// Set when the "first run" pref reads 0, which is also its value when absent. savePrefs writes
	/// 1 unconditionally, and Awake saves right after its first-run setup, so the flag lasts for a
	/// single launch.
	/// </summary>
	public bool firstRun; 
	public float mipMapBias;
	public Material[] mipMaps;
	public Material[] atlases;
	public CamController cams;

	private float timer;
    /// <summary>
    /// Outcome code shared by the result and reset logic: 0 undecided, 1 player won, 2 opponent
    /// won, -1 false start (red light).
    /// </summary>
    public int winner;
	/// <summary>
	/// Time.time recorded 0.16 s after the player's final yellow. RT is measured from it, and so is
	/// ET in quick-race mode.
	/// </summary>
	public float raceBeginTime;	
	public float ETbeginTimePlayer; // when the player crosses the bright light
	public float ETbeginTimeOpponent; // when the opponent crosses the bright light
	
	/// <summary>
	/// One-shot hint flags. They are set when a hint is first shown and persisted, so each hint
	/// appears once per save.
	/// </summary>
	private bool shownUpgradesHint;
	private bool shownTrackHint;
		
	/// <summary>
	/// Burnout mini-game tuning. The increase and decrease rates are Lerp factors applied once per
	/// physics step. The min and max values shape the engine bonus computed when the burnout ends.
	/// </summary>
	public float burnoutgame_minEngineBonus = 0.01f;
    public float burnoutgame_maxEngineBonus = 0.05f;
    public float burnoutgame_increaserate = 0.2f;
    public float burnoutgame_decreaserate = 0.035f;
    [HideInInspector] public float burnoutgame_engineBonus;
	
	// for button feedback sfx
	public AudioClip buySound; 
	/// <summary>
	/// AudioSource added in Awake and used for one-shot purchase sounds.
	/// </summary>
	private AudioSource buyAudio;  
	
	[HideInInspector] public int screenshotCount;
	/// <summary>
	/// Losses this session; it is not persisted. The blueprinting hint fires only when it is
	/// exactly 5.
	/// </summary>
	private int lossCount;
	/// <summary>
	/// Set to 2 after a burnout that ends in the good window and to 1 otherwise, then passed to
	/// Launch.
	/// </summary>
	private int launchAnimID = 1;

	[HideInInspector] public Transform garageSpawnpoint;
	[HideInInspector] public Transform garageVehicleSpawnpoint;
	public Transform shadowHeightIndicator;
	[HideInInspector] public bool challengeAFriend;	
	/// <summary>
	/// Upper bound for getBlueprintingPrice, which otherwise follows the final-round prize.
	/// </summary>
	public int blueprintingPriceCap = 20000;
	
	public bool freeCarOfferRedeemed;
	public bool freeCreditsOfferRedeemed;

        /// <summary>
        /// Per earlier win in a round, getPrize subtracts (full prize minus that round's floor)
        /// divided by this count. r1MinPrize to r3MinPrize are the floors rounds 1 to 3 never pay
        /// below.
        /// </summary>
        public float diminishingPrizeWinsCount = 10.0f;
        public float r1MinPrize = 20.0f;
        public float r2MinPrize = 50.0f;
        public float r3MinPrize = 150.0f;

    /// <summary>
    /// Replaced by each SetupSinglePlayer or SetupMultiplayer call. Its runtime type is what
    /// IsMultiplayer checks, and the start sequence polls it for staging and handicap state.
    /// </summary>
    private RaceController raceController;

#region free upgrades and credits

    public void requestFreeCreditsOffer()
    {
    }

    public void requestFreeCarOffer()
    {
    }

    /// <summary>
    /// Marks the offer used and hides its banners and button, then grants 1000 credits.
    /// DelayedAddCredits adds them before its first yield, so the savePrefs call below already
    /// stores the new balance.
    /// </summary>
    public void redeemFreeCreditsOffer()
    {
        freeCreditsOfferRedeemed = true;
        ui.upperBanner.SetActive(false);

        UIController.hide(ui.freeCreditsBtn);
        ui.DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        ui.DALNENOR_FUNNYCAR01_BANNER.SetActive(false);
        StartCoroutine(DelayedAddCredits(1000, 0.0f));

        savePrefs("free credits offer");
    }

    /// <summary>
    /// Gives car 1 of class 2 for free, marks its garage button purchased and persists the flag.
    /// The purchase screen is refreshed only if that car is currently shown in the garage.
    /// </summary>
    public void redeemFreeCarOffer()
    {
        freeCarOfferRedeemed = true;
        classes[2].cars[1].purchased = true;
        ui.DALNENOR_PROSTOCK01_BANNER.SetActive(false);
        ui.DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        ui.DALNENOR_FUNNYCAR01_BANNER.SetActive(false);
        ui.garage_carButtons[1].setPurchased();
        if (ui.garageCarID == 1)
        {
            ui.successfulCarPurchase();
        }

        savePrefs("free car offer");
    }

#endregion


    public void Awake()
    {
        // Starts an analytics session before any other setup.
        FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY", false, false);

        Device.SetGraphicsQualifyForDevice();
		
		deviceSpecificKickOffset = Device.GetDeviceKickOffset();
		deviceSpecificSteeringOffset = Device.GetSteeringOffset();	
		
		// Caps rendering at 60 frames per second.
		Application.targetFrameRate = 60;
		
		// Dedicated non-looping source so purchase sounds can be played with PlayOneShot.
		buyAudio = gameObject.AddComponent<AudioSource>();
			buyAudio.loop = false;
	    buyAudio.playOnAwake = false;		
		buyAudio.clip = buySound;
		buyAudio.volume = 1.0f;
	
	    // Sharpens every atlas texture by biasing mip selection to -2.
	    for( int a = 0; a < atlases.Length; a++)
	    {
	        atlases[a].mainTexture.mipMapBias = -2.0f;
	    }

        // The UI must be found and initialised first, because retrievePrefs' callers and the spawn
        // methods below use ui.
        ui = GameObject.Find("_interface").GetComponent<UIController>();
        ui.init();

        // Must run before the firstRun check and spawnTrack, since it supplies currentClass, the
        // selected car and the firstRun flag, and it points player at the selected car.
        retrievePrefs();
        classes[0].purchased = true;
        classes[1].purchased = true;
        classes[2].purchased = true;

        // First-run defaults: class 2 with car 0 and opponent 0. player is re-pointed so the
        // write-back in savePrefs targets the same slot.
        if (firstRun)
        {
            Debug.Log("FIRST RUN");
            tutorial = true;
            gamecenter_active = true;
            currentClass = 2;
            classes[currentClass].carID = 0; 
            classes[currentClass].opponentID = 0; 
            player = classes[currentClass].cars[classes[currentClass].carID];
            soundActive = true;
        }

        // This save writes "first run" = 1, so the defaults above apply only once.
        savePrefs("init");

        // Loads the current class's track with NPC colliders kept, then builds the menu car, which
        // also resets player to the selected car.
        spawnTrack(currentClass, false);
        SetupMenuScene();

        soundContrllr = GetComponent<SoundController>();

        ui.refreshCredits((int)credits);

        BannerAds.Init();

        // Master volume is all or nothing, driven by the saved soundActive flag.
        if (soundActive)
        {
            AudioListener.volume = 1.0f;
        }
        else
        {
            AudioListener.volume = 0.0f;
        }

        legacyMode.menu = true; 
        ui.refreshCredits((int)credits);
    }

    public static Manager Instance
    {
        // Looks up the scene's Manager on first access and keeps its object alive across scene
        // loads. It returns null if no Manager exists.
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<Manager>();
                if (instance != null)
                {
                    DontDestroyOnLoad(instance.gameObject);
                }
            }
            return instance;
        }
    }

    public void newOpponent()
    {
        // Integer Random.Range excludes the upper bound, so any opponent index from 0 to Length-1
        // can come up, including the current one.
        int newOpponentID = Random.Range(0, classes[currentClass].opponents.Length);
        opponent = classes[currentClass].opponents[newOpponentID];
        classes[currentClass].opponentID = newOpponentID;
    }

    public void saveOpponentData()
    {
        // Stores the opponent reference back into its slot so later lookups by opponentID see the
        // updated stats.
        int opponentID = classes[currentClass].opponentID;
        classes[currentClass].opponents[opponentID] = opponent;
    }

    public int getCarSelection()
    {
        return classes[currentClass].carID;
    }

    // skip current lightTree-instane to start another one
    public void AbortBeginRaceSequence()
    {
        // Stopping by name works here because every one of these coroutines is started with the
        // string overload. A stopped sequence leaves the P1/P2 flags and the reset button as they
        // were at that moment.
        StopCoroutine("BegineRaceSequence");
        StopCoroutine("playerGreenLightsTimer");
        StopCoroutine("opponentGreenLightsTimer");
        StopCoroutine("prestagePlayer");
        StopCoroutine("prestageOpponent");
        StopCoroutine("stagePlayer");
        StopCoroutine("stageOpponent");
        StopCoroutine("falseStart");
        StopCoroutine("activeBurnoutAutopilot");
    }

	public void BeginRace()
    {
        // Started by name so AbortBeginRaceSequence can stop it.
        StartCoroutine("BegineRaceSequence");
    }

		/// <summary>
		/// Each flag is true while the matching prestage or stage coroutine waits its random delay.
		/// BegineRaceSequence polls them to know when both lanes are done.
		/// </summary>
		bool P1prestaging;
		bool P2prestaging;
		bool P1staging;
		bool P2staging;
    	public CAMSmoothFollow cam00controller;

    private IEnumerator BegineRaceSequence()
    {
        // The reset button stays disabled from here until the launch completes or falseStart
        // re-enables it.
        ui.HUDmenu.resetButton.collider.enabled = false;
        // The clutch is held so throttle during burnout and staging does not move the car off the
        // line.
        player.controller.clutch = true;
        lightTree.reset();
        P1staging = true;
        P2staging = true;
        player.controller.input = true;
        var playerInput = player.controller.GetComponent<VehicleInputBase>();
		
		// player camera look at forward first
        if (camMode == 0)
        {
            // Waits for the chase camera to finish turning forward; other camera modes just pause
            // 0.3 s.
            while (cam00controller.lookForward)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
        }

        // The burnout starts on the first throttle input, or when the race controller reports the
        // wait has timed out.
        while ( player.controller.throttle == 0 && !raceController.PlayerHasWaitForBurnoutTimedOut() )
        {
            yield return null;
        }

        UIMultiplayerHUDMessage.Instance.ShowMessage( string.Empty, 0 );
        raceController.OnPlayerStartBurnout();
        // Runs the burnout to completion. It starts the prestage coroutines at 85% of its time
        // window, so the P1/P2 prestaging flags are already set when this returns.
        yield return StartCoroutine("activeBurnoutAutopilot");

        // The opponent lane is only waited on when an opponent exists.
        while ( P1prestaging || ( opponent != null && P2prestaging ) )
        {
            yield return null;
        }

        // After the local delays finish, the race controller must also confirm both lanes are
        // pre-staged before staging begins.
        while ( !raceController.BothPreStaged() )
        {
            yield return null;
        }

        StartCoroutine("stagePlayer");
        if ( opponent != null )
        {
            StartCoroutine("stageOpponent");
        }

        while ( P1staging || ( opponent != null && P2staging ) )
        {
            yield return null;
        }

        while ( !raceController.BothStaged() )
        {
            yield return null;
        }

        UIController.Instance.HUDmenu.ShowAfterStaged();
        yield return new WaitForSeconds(0.3f);

        while ( raceController.WaitingForStart() )
        {
            yield return null;
        }

        // Both green timers start together. Each waits for its own handicap, so the two greens can
        // come at different times.
        StartCoroutine( "opponentGreenLightsTimer" );
        StartCoroutine( "playerGreenLightsTimer" );

        while ( raceController.WaitingForPlayerHandicap() )
        {
            yield return null;
        }

        // The final yellow here is the cue for the timing that follows: raceBeginTime is taken
        // 0.16 s later, while the green lamp is lit by playerGreenLightsTimer 0.2 s after its
        // handicap wait ends.
        raceController.OnPlayerShowFinalYellow();

        yield return new WaitForSeconds(0.16f);
        raceBeginTime = Time.time;

        // The clutch is released at the same moment raceBeginTime is recorded, so throttle from
        // now on counts as a launch.
        player.controller.clutch = false;
        legacyMode.racing = true;

            // Blueprinting is single-use. The flag is cleared at the start, after the burnout's
            // final engine power was already computed with it.
            disableBlueprinting();

        // Throttle still held at the release moment counts as jumping the start. The sequence ends
        // here with no RT, and no race or final counters are incremented.
        if (player.controller.throttle > 0)
        {
            playerInput.FalseStart();
            StartCoroutine("falseStart");
            yield break;
        } 

        float timeAtGreen = Time.time;

        // Holds until the player presses throttle, reporting the time since release to the race
        // controller each frame.
        while (player.controller.throttle == 0)
        {
            raceController.SetPlayerHasntLaunchedTimer( Time.time - timeAtGreen );
            yield return null;
        }

        // Example: raceBeginTime 10.00 and throttle pressed at 10.25 give RT = 0.25 s.
        float newRT = Time.time - raceBeginTime;

        // round RT's down if they pass lights within a certain (time) proximity
        if (newRT < 0.003f)
        {
            newRT = 0;
        }

        RT = newRT;

        // In career mode the player's ET clock starts at the launch itself rather than at release.
        if (!ET_includes_RT) // if singlePlayerRaceMode
        {
            ETbeginTimePlayer = Time.time;
        }

        raceController.SetPlayerReactionTime(RT);

        StartCoroutine(player.controller.fadeSkidmarks());
        playerInput.Launch(launchAnimID);

        // Both counters below are incremented only for clean launches, which keeps firstoffline
        // comparable to firstofflineRaceCount.
        classes[currentClass].raceCount++;

        if (opponent != null)
            opponent.raceCount++;

        // counter for first-off races
        classes[currentClass].firstofflineRaceCount++;

        // Round 4 is the final, so finals participation is counted here at launch.
        if (classes[currentClass].round == 4)
        {
            classes[currentClass].finalsParticipated++;
            
            if (opponent != null)
                opponent.finalsParticipated++;
        }

        ui.HUDmenu.resetButton.collider.enabled = true;

        UIController.Instance.HUDmenu.ShowAfterRacing();
    }

    private IEnumerator playerGreenLightsTimer()
    {
        // Lights the player's green lamp and clears its yellow 0.2 s after the player's handicap
        // ends. The lamp index comes from the race controller.
        while ( raceController.WaitingForPlayerHandicap() )
        {
            yield return null;
        }

        int lightTreeIndex = raceController.PlayerLightTreeIndex;

        yield return new WaitForSeconds(0.2f);
        lightTree.green( lightTreeIndex );
        lightTree.yellowOff( lightTreeIndex );
    }

    private IEnumerator opponentGreenLightsTimer()
        {
        // Mirrors playerGreenLightsTimer for the opponent lane, and it also raises the opponent's
        // final yellow before the 0.2 s wait.
        while ( raceController.WaitingForOpponentHandicap() )
        {
            yield return null;
        }

        int lightTreeIndex = raceController.OpponentLightTreeIndex;
        raceController.OnOpponentShowFinalYellow();
        
        yield return new WaitForSeconds(0.2f);
        lightTree.green( lightTreeIndex );
        lightTree.yellowOff( lightTreeIndex );
    }

    private IEnumerator prestagePlayer()
    {
		// The player pre-stages after a random 0.5 to 2.5 s. P1prestaging stays true for the whole
		// delay.
		P1prestaging = true;
        yield return new WaitForSeconds( Random.Range( 0.5f, 2.5f ) );
        raceController.OnPlayerPrestage();
		P1prestaging = false;
    }   
  
    private IEnumerator prestageOpponent()
    {
	    // The opponent's pre-stage delay is wider, 0.0 to 3.5 s, so either lane may light first.
	    P2prestaging = true;
        yield return new WaitForSeconds( Random.Range( 0.0f, 3.5f ) );
        raceController.OnOpponentPrestage();
		P2prestaging = false;
    }
	
    private IEnumerator stagePlayer()
    {
		// Staging for each lane waits a random 0.7 to 2.0 s before notifying the race controller.
		P1staging = true;
        yield return new WaitForSeconds( Random.Range( 0.7f, 2.0f ) );
        raceController.OnPlayerStage();
		P1staging = false;
    }
    
    private IEnumerator stageOpponent()
    {
    	P2staging = true;
        yield return new WaitForSeconds( Random.Range( 0.7f, 2.0f ) );
        raceController.OnOpponentStage();
		P2staging = false;
    }

    private IEnumerator falseStart()
    {
        // winner = -1 marks a red light, so playerCrossFinishline and reset treat the race as lost
        // without comparing times.
        player.controller.input = true;
        winner = -1;
        player.controller.clutch = false;
        player.controller.PlayRedlightAnim();

        // The red-light animation plays for 0.2 s before the race controller and the red-light UI
        // are told.
        yield return new WaitForSeconds(0.2f);

        raceController.OnPlayerFalseStart();
        ui.HUDmenu.resetButton.collider.enabled = true;

        ui.redlighted();
    }

    public void OnPlayerCrossedFinishLine()
    {
        // Stops player input and deploys the parachute before notifying the race controller.
        DoPlayerFinishLineSequence();
        raceController.OnPlayerCrossedFinishLine();
    }

    public void OnPlayerUnableToFinish()
    {
        raceController.OnPlayerUnableToFinish();
    }

    private void DoPlayerFinishLineSequence()
    {
        player.controller.input = false;
        player_finishedRace = true;
        VehicleInputBase playerInput = player.controller.GetComponent<VehicleInputBase>();

        playerInput.DeployParachute();
    }

    public IEnumerator playerCrossFinishline()
    {   
        if (winner == -1) // you failed red-light penalty
        {
            // A red-lighted player waits only for the opponent to finish. The opponent gets the
            // win and the end screen shows, but no prize is paid and no player stats change; reset
            // later sets round 1.
            while (!NPC_finishedRace)
            {
                yield return null;
            }

            opponent.wins++;
            if (getRound() == 4)
                opponent.finalsWon++;

            ui.showEndRaceUI(getRound(), false, GetOpponentPlayerProperties(), GetLocalPlayerProperties(), GetOpponentPlayerResults(), GetLocalPlayerResults(getRound(), 0));

            yield break;
        }

        if (!ET_includes_RT) // singlePlayerRaceMode
        {
            // ET runs from the player's own launch time recorded in BegineRaceSequence.
            ET = Time.time - ETbeginTimePlayer;

            // opponentCrossFinishline stores opponent.ET and sets this flag, so the comparison
            // below sees final values.
            while (!NPC_finishedRace)
            {
                yield return 0;
            }

            // An exactly equal ET gets the opponent's value nudged up by 0.001 to 0.005 s, so
            // their times are no longer identical.
            if (ET == opponent.ET) // math tie; NOT a NGUI Tie result
            {
                float rand = Random.Range(0.001f, 0.005f);
                Debug.Log("****ET's are the same. Adding "+rand.ToString("0.000f"));
                opponent.ET += rand; // randomize by one to five thousandths
            }

            // Example: ET 6.50 + RT 0.30 = TT 6.80 against the opponent's 6.60 + 0.25 = 6.85, so
            // winner = 1. Equal totals also go to the player because the test is <=.
            TT = ET + RT;
            opponent.TT = opponent.ET + opponent.RT;

            if (TT <= opponent.TT)
            {
                winner = 1;
            }

            if (TT > opponent.TT)
            {
                winner = 2;
            }
        }
        else // quick race
        {
            // In quick-race mode ET runs from raceBeginTime, so it already includes the reaction
            // time.
            setET(Time.time - raceBeginTime);

            while (!NPC_finishedRace)
                yield return 0;

            if (getET() == opponent.ET) // math tie
            {
                float rand = Random.Range(0.001f, 0.005f);
                Debug.Log("****ET's are the same. Adding "+rand.ToString("0.000f"));
                opponent.ET += rand; // randomize by one to five thousandths
            }

            // ET already includes RT here, so it is the total time
            setTT(getET());
            opponent.TT = opponent.ET;

            // Only one of the two conditions can hold, so winner ends as exactly 1 or 2.
            if (getET() <= opponent.ET)
            {
                winner = 1;
            }

            if (getET() > opponent.ET)
            {
                winner = 2;
            }
        }

        // if opponent's personal best for each statistic was beaten, update
        if (opponent.RT < opponent.bestRT || opponent.bestRT == 0)
        {
            opponent.bestRT = opponent.RT;
        }

        if (opponent.ET < opponent.bestET || opponent.bestET == 0)
        {
            opponent.bestET = opponent.ET;
        }

        if (opponent.TT < opponent.bestTT || opponent.bestTT == 0)
        {
            opponent.bestTT = opponent.TT;
        }
        
        // The opponent's speed is its controller's maxSpeed, stored before the best-speed check.
        opponent.speed = opponent.controller.maxSpeed;
        if (opponent.speed > opponent.bestSpeed || opponent.bestSpeed == 0)
        {
            opponent.bestSpeed = opponent.speed;
        }

        // Persists the opponent's updated bests into its slot before any counters change.
        saveOpponentData();

        //record these flags for the endRaceUI
        ui.newBestTT = false;
        ui.newBestET = false;
        ui.newBestRT = false;
        ui.newBestSPD = false;

        // The player's speed for this race is the controller's maxSpeed.
        setSpeed(player.controller.maxSpeed);

        // if this round beats the career best, save it to the career bests
        if (getET() < getBestET() || getBestET() == 0)
        {
            // The ui.newBest flags set here are read back by GetLocalPlayerResults for the
            // end-race screen.
            setBestET(getET());
            ui.newBestET = true;
        }

        if (getRT() < getBestRT() || getBestRT() == 0)
        {
            setBestRT(getRT());
            ui.newBestRT = true;
        }

        if (getTT() < getBestTT() || getBestTT() == 0)
        {
            setBestTT(getTT());
            ui.newBestTT = true;
        }

        if (getSpeed() > getBestSpeed() || getBestSpeed() == 0)
        {
            setBestSpeed(getSpeed());
            ui.newBestSPD = true;
        }

        // Counts a first-off only when the player's RT is strictly lower; ties do not count.
        if (getRT() < opponent.RT) // player has firstoff
        {
            classes[currentClass].firstoffline++;
        }

        // The end screen is built before any prize or round changes, so it shows this race's
        // round.
        ui.showEndRaceUI(getRound(), false, GetOpponentPlayerProperties(), GetLocalPlayerProperties(), GetOpponentPlayerResults(), GetLocalPlayerResults(getRound(), 0));

        // A win pays getPrize of the current round and a loss pays the round-5 amount. Credits are
        // added at once, while the on-screen count updates 0.8 s later.
        if (winner == 1)
        {
            StartCoroutine(DelayedAddCredits(getPrize(getRound()), 0.8f));
        }

        if (winner == 2)
        {
            StartCoroutine(DelayedAddCredits(getPrize(5), 0.8f));
        }

        // A round-1 to round-3 win bumps that round's win counter and lowers its future prize.
        // Winning the final (round 4) raises the level, zeroes the round and clears all three
        // counters. reset then increments round from 0 to 1.
        if (winner == 1)
        {
            wins++;
            classes[currentClass].wins++;

            if (getRound() == 1)
            {
                classes[currentClass].r1winCount++;
            }

            if (getRound() == 2)
            {
                classes[currentClass].r2winCount++;
            }

            if (getRound() == 3)
            {
                classes[currentClass].r3winCount++;
            }

            if (getRound() == 4)
            {
                player.soundContrllr.winFinal();

                classes[currentClass].finalsWon++;
                classes[currentClass].level++;
                classes[currentClass].round = 0;
                // Checks against the level just incremented, so the unlock popup appears on the
                // final that reaches the next class's requirement.
                tryUnlockNextClass();

                classes[currentClass].r1winCount = 0;
                classes[currentClass].r2winCount = 0;
                classes[currentClass].r3winCount = 0;
            }
        }
        else
        {
            // Losing the final also zeroes the round, and reset then sets it to 1 as it does for
            // any loss.
            opponent.wins++;
            lossCount++;

            if (getRound() == 4)
            {
                opponent.finalsWon++;
                classes[currentClass].round = 0;
            }
        }
       
        if ((int)credits > 200 && shownUpgradesHint == false)
        {
            shownUpgradesHint = true;
            ui.showHintUpgrades();
        }

        // The track hint needs enough credits to buy class 1 plus engine, supercharger and tire
        // levels all above 1. It is shown once per save.
        if ((int)credits >= classes[1].price && 
            player.engineLevel > 1 && 
            player.superchargerLevel > 1 && 
            player.tireLevel > 1 && 
            shownTrackHint == false)
        {
            shownTrackHint = true;
            ui.showHintTracks();
        }

            if ((int)credits >= getBlueprintingPrice() &&
                player.blueprintPurchased == false &&
                lossCount == 5 )
            {
                ui.showHintBlueprinting();
            }

        // Saved again because the loss branch above changes opponent.wins and finalsWon after the
        // first save.
        saveOpponentData();

        ui.refreshGarageBadges();


        // Waits 0.2 s, then persists progress and submits to game services.
        yield return new WaitForSeconds(0.2f);
        savePrefs("player crossed the finish line");
        GameServices.Instance.Submit();
    }

    public IEnumerator playerCrossFinishlineMultiplayer(int round, PlayerRaceResults results)
    {   
        // Bests come straight from the supplied results. No ui.newBest flags are set and no prize
        // is paid here.
        if (results.elapsedTime < getBestET() || getBestET() == 0)
        {
            setBestET(results.elapsedTime);
        }

        if (results.reactionTime < getBestRT() || getBestRT() == 0)
        {
            setBestRT(results.reactionTime);
        }

        if (results.totalTime < getBestTT() || getBestTT() == 0)
        {
            setBestTT(results.totalTime);
        }

        if (results.speed > getBestSpeed() || getBestSpeed() == 0)
        {
            setBestSpeed(results.speed);
        }

        if (results.result == PlayerRaceResults.Result.Won ||
            results.result == PlayerRaceResults.Result.WonAndLeveledUp )
        {
            wins++;
            classes[currentClass].wins++;

            // Multiplayer rounds are numbered 0 to 3, one lower than single-player, so round 3 is
            // the final that levels up the class.
            if (round == 0)
            {
                classes[currentClass].r1winCount++;
            }

            if (round == 1)
            {
                classes[currentClass].r2winCount++;
            }

            if (round == 2)
            {
                classes[currentClass].r3winCount++;
            }

            if (round == 3)
            {
                player.soundContrllr.winFinal();

                classes[currentClass].finalsWon++;
                classes[currentClass].level++;
                classes[currentClass].round = 0;
                tryUnlockNextClass();

                classes[currentClass].r1winCount = 0;
                classes[currentClass].r2winCount = 0;
                classes[currentClass].r3winCount = 0;
            }
        }

        ui.refreshGarageBadges();


        yield return new WaitForSeconds(0.2f);
        savePrefs("(multi)player crossed the finish line");
        GameServices.Instance.Submit();
    }

    public void opponentCrossFinishline()
    {
        // Uses the same timing mode as the player, so the two ETs stay comparable in
        // playerCrossFinishline.
        if (!ET_includes_RT) // singlePlayerRaceMode
        {
            opponent.ET = Time.time - ETbeginTimeOpponent;
        }
        else // Quick Race
        {
            opponent.ET = Time.time - raceBeginTime;
        }

        // Releases playerCrossFinishline, which is waiting on this flag.
        NPC_finishedRace = true;
    }

    private IEnumerator activeBurnoutAutopilot()
    {
        cams.multiplayerIntroCam.OnBurnout();
        // Burnout force comes from the class's burnoutLength scaled by 10000.
        var forcePlayer = classes[currentClass].burnoutLength * 10000;
        // The burnout lasts 3 s. Prestaging is triggered at 85% of that, 2.55 s in.
        float timeLimit = 3f;
        float beginTime = Time.time;
        float prestageFraction = 0.85f;
        float prestageLightTime = beginTime + timeLimit * prestageFraction;
        float endTime = beginTime + timeLimit;
        float sliderValue = 0.0f;
        float powerContribution = 0;
        ui.burnoutBar.sliderValue = 0.0f;

        var playerInput = player.controller.GetComponent<VehicleInputBase>();
        playerInput.StartBurnout(forcePlayer);

        player.spawn.rigidbody.velocity = Vector3.zero;
        // The burnout bonus is zeroed before the refresh, so upgradesBonus holds only what
        // upgrades or blueprinting add over base power.
        burnoutgame_engineBonus = 0f;
        refreshPlayerEnginePower();

        float upgradesBonus = player.controller.enginePower - player.controller.baseEnginePower;
        
        bool prestageLight = false;

        float t = Time.time;
        // Runs once per physics step until the 3 s window ends.
        while (t < endTime)
        {
            t = Time.time;

            // The opponent's forward speed is matched to the player's, so both cars creep together
            // during the burnout.
            if ( opponent != null && opponent.spawn != null && !opponent.spawn.rigidbody.isKinematic )
            {
                opponent.spawn.rigidbody.velocity = new Vector3( opponent.spawn.rigidbody.velocity.x, opponent.spawn.rigidbody.velocity.y, player.spawn.rigidbody.velocity.z );
            }

            // The slider eases toward 1 while throttle is held and toward 0 otherwise. With rate
            // 0.2 from 0 it reads 0.2, then 0.36, then 0.488.
            if (player.controller.throttle > 0.0f)
            {
                sliderValue = Mathf.Lerp(sliderValue, 1.0f, burnoutgame_increaserate);
            }
            else
            {
                sliderValue = Mathf.Lerp(sliderValue, 0.0f, burnoutgame_decreaserate);
            }

            // Contribution is slider × 2.5 up to 0.8 (0.6 gives 1.5, 0.8 gives 2.0). Above 0.8 it
            // falls steeply: 0.9 gives 1.25 - 2.2 = -0.95, so holding too long makes the bonus
            // negative.
            if (sliderValue > 0.8f)
            {
                powerContribution = (sliderValue - 0.4f)*1.25f*2;
                powerContribution -= (sliderValue - 0.8f)*22;
            }
            else
            {
                powerContribution = sliderValue*1.25f*2;
            }
            
            ui.burnoutBar.sliderValue = sliderValue;
            // The displayed percentage is slider × 1.25, so a slider of 0.8 reads 100%.
            ui.burnoutPercent.text = (sliderValue * 1.25f).ToString("0.00%");
           
            // The prestage coroutines are started once, the first step past 85% of the window.
            if (t > prestageLightTime && !prestageLight)
            {
                prestageLight = true;
                StartCoroutine("prestagePlayer");
                
                if ( opponent != null && opponent.spawn != null )
                {
                    StartCoroutine("prestageOpponent");
                }
            }

            yield return new WaitForFixedUpdate();

            
        }

        // The good window is 60% to 103% displayed, which is a slider between 0.48 and 0.824. It
        // earns the second launch animation and resets the bad-burnout count.
        float percentage = (sliderValue*1.25f);

        if (percentage > 0.6f && percentage < 1.03f)
        {
            launchAnimID = 2;
            ui.badBurnoutCount = 0;
        }
        else
        {
            launchAnimID = 1;
            ui.badBurnoutCount++;
            
        }

        // Example: min 0.01 + upgrades 2.0 × max 0.05 = 0.11, scaled by a contribution of 1.5
        // gives a 0.165 bonus. A negative contribution subtracts power.
        burnoutgame_engineBonus = burnoutgame_minEngineBonus + (upgradesBonus * burnoutgame_maxEngineBonus);
        burnoutgame_engineBonus *= powerContribution;
        float frictionMultiplier;
        float kickStrengthPercentReduction;
        // Recomputes engine power including the new bonus and hands it, with the tire multipliers,
        // to StopBurnout.
        float finalEnginePower = refreshPlayerEnginePower( out frictionMultiplier, out kickStrengthPercentReduction );

        player.spawn.rigidbody.velocity = Vector3.zero;
        playerInput.StopBurnout( finalEnginePower, frictionMultiplier, kickStrengthPercentReduction );

        if ( opponent != null && opponent.spawn != null )
        {
            opponent.spawn.rigidbody.velocity = Vector3.zero;
        }
    }

    public void SetPlayerHasntFinishedTimer()
    {
        raceController.SetPlayerHasntFinishedTimer();
    }
	
    public void SetupMenuScene() // called in transitioning to gui from garage, end race menus 
    {
        // Tears down race, garage and previous menu cars before spawning a fresh menu car.
        // SpawnMenuCar also re-points player at the selected car.
        if (raceController != null)
        {
            raceController.DestroyVehicles();
        }

        if (opponent != null && opponent.spawn != null)
        {
            Destroy(opponent.spawn);
        }

        if (player != null && player.spawn != null)
        {
            Destroy(player.spawn);
        }
		
        UIController.Instance.despawnGarageVehicle();

        if (menuCar != null)
        {
            Destroy(menuCar);
        }
		
        menuCar = SpawnMenuCar();
        cams.activateMainMenuCamera();

        if (lightTree != null)
        {
            lightTree.reset();
        }
    }

    public IEnumerator reset()
    {
        // A crashed race leaves round and winner untouched.
        if (crashed == true)
            yield break;

        // you won
        if(winner == 1)
        {
            // Only a win draws a new opponent and advances the round, for example round 2 becomes
            // 3. After a final win playerCrossFinishline left round at 0, so it becomes 1.
            newOpponent();
            classes[currentClass].round++;
        }

        // you lost
        if (winner == 2)
        {
          classes[currentClass].round = 1;
        }

        if(winner == -1) // red light penalty
        {
            classes[currentClass].round = 1;
        }

        // Keeps round inside 1 to 4 whatever the earlier branches produced.
        if(getRound() > 4)
        {
            classes[currentClass].round = 1;
        }

        if (getRound() == 0)
        {
            classes[currentClass].round = 1;
        }

        // Clears the outcome so the next race starts undecided.
        winner = 0;

        yield return StartCoroutine(SetupSinglePlayer());
    }

    public IEnumerator SetupSinglePlayer()
    {
        DestroyAllVehicles();
        // A new controller is created per race, and CreateVehicles spawns the cars.
        // player.controller is used right after, so it relies on the player car now existing.
        raceController = new SinglePlayerRaceController( 1, 0, lightTree );
        raceController.CreateVehicles(null, null);

        player.controller.clutch = false;
        player.controller.input = false;

        if (camMode == 0)
        {
            cam00controller.LookAtForward();
        }
        
        if (camMode == 1)
        {
            player.controller.hideGlass();
        }
        else
        {
            player.controller.showGlass();
        }

        player_finishedRace = false;
        NPC_finishedRace = false;
        RT = 0.0f;
        legacyMode.racing = false;
        timer = 0.0f;

        // The opponent is shown on the left lane and the local player on the right.
        raceController.leftLanePlayerInfo = GetOpponentPlayerProperties();
        raceController.rightLanePlayerInfo = GetLocalPlayerProperties();
        yield return StartCoroutine( ui.showStartRaceUI( raceController.leftLanePlayerInfo, 
                                                         raceController.rightLanePlayerInfo,
                                                         false,
                                                         true,
                                                         -1 ) );

        // Opponent engine power is rolled after the start UI has finished.
        refreshOpponentEnginePower(); // init opponent engine power

        // Blue flames mark a blueprinted engine, red flames a normal one.
        if (player.blueprintPurchased)
        {
            player.controller.setFlamesToBlue();
        }
        else
        {
            player.controller.setFlamesToRed();
        }

        yield return null;
    }

    public IEnumerator SetupMultiplayer(PlayerInfo localPlayerInfo, MultiplayerOpponentInfo challengerInfo, int localPlayerLane, int challengerLane)
    {
        DestroyAllVehicles();
        raceController = new MultiplayerRaceController( localPlayerLane, challengerLane, lightTree );
	    // Records which lane the local player takes for other code to read.
	    localPlayerLaneId = localPlayerLane; 
        raceController.CreateVehicles(localPlayerInfo, challengerInfo);

        if (camMode == 0)
        {
            cam00controller.LookAtForward();
        }

        if (camMode == 1)
        {
            player.controller.hideGlass();
        }
        else
        {
            player.controller.showGlass();
        }

        player_finishedRace = false;
        NPC_finishedRace = false;
        RT = 0.0f;
        legacyMode.racing = false;
        timer = 0.0f;
        // Multiplayer clears winner here, while single-player relies on reset having done it.
        winner = 0;

        // Lane 0 is the left lane, so the local player's info goes left when it races in lane 0.
        if ( localPlayerLane == 0 )
        {
            raceController.leftLanePlayerInfo = localPlayerInfo;
            raceController.rightLanePlayerInfo = challengerInfo;
        }
        else
        {
            raceController.leftLanePlayerInfo = challengerInfo;
            raceController.rightLanePlayerInfo = localPlayerInfo;
        }

        yield return StartCoroutine( ui.showStartRaceUI( raceController.leftLanePlayerInfo, 
                                                         raceController.rightLanePlayerInfo,
                                                         true,
                                                         false,
                                                         4 ) );

        if (player.blueprintPurchased)
        {
            player.controller.setFlamesToBlue();
        }
        else
        {
            player.controller.setFlamesToRed();
        }

        yield return null;
    }

    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
       // Passing true includes inactive children, so hidden parts of the object also change layer.
       foreach (Transform trans in go.GetComponentsInChildren<Transform>(true)) 
       {
           trans.gameObject.layer = layerNumber;
       }
    }

    public bool IsMultiplayer()
    {
        if ( raceController == null )
        {
            return false;
        }

        // A null controller (before any race setup) reports single-player.
        return raceController is MultiplayerRaceController;
    }

    public void DestroyAllVehicles()
    {
        if ( opponent != null && opponent.spawn != null )
        {
            Destroy( opponent.spawn );
        }

        if ( player != null && player.spawn != null )
        {
            Destroy( player.spawn );
        }

        if ( menuCar != null )
        {
            Destroy( menuCar );
        }

        if ( raceController != null )
        {
            raceController.DestroyVehicles();
        }

        UIController.Instance.despawnGarageVehicle();
    }

    public GameObject SpawnMenuCar()
    {
        // Also re-points player at the selected car as a side effect.
        int car = classes[currentClass].carID;
        carBaseClass menucarObj = classes[currentClass].cars[car];
        player = classes[currentClass].cars[car];

        Vector3 t = spawnPoint[1].position;
        Quaternion r = spawnPoint[1].rotation;
        string classname = classes[currentClass].name;

        #region load prefab
        // Resource names are the class name plus " CAR" and a two-digit prefab id; prefabID 3
        // gives "<class> CAR03".
        string menucarstring = classname+" CAR" + menucarObj.prefabID.ToString("00");
        GameObject menucarprefab = (GameObject)Resources.Load(menucarstring, typeof(GameObject));
        var spawn = Instantiate(menucarprefab, t, r) as GameObject;
        spawn.name = "**spawn** MENU CAR "+spawn.name;
        var controller = spawn.GetComponent<VehicleEnginePlayer>();
        // The engine script, wheel colliders and rigidbody are disabled or removed, so the menu
        // car stays still.
        controller.enabled = false; // prevent physics on menu-only car

        foreach (Wheel w in controller.wheels)
        {
            w.collider.enabled = false;
        }

        Destroy(spawn.GetComponent<Rigidbody>());

        controller.Init();
        controller.groundShadow.transform.localPosition += Vector3.forward * 0.035f;
        #endregion

        #region init paintwork
        // Livery and glass textures follow the same naming scheme, with " LIVERY" or " GLASS" and
        // a two-digit id.
        string carliveryString = classname+" LIVERY" + menucarObj.liveryID.ToString("00");
        string glasstexString = classname+" GLASS" + menucarObj.windowLiveryID.ToString("00");

        var carLiveryTexture = (Texture)Resources.Load(carliveryString);
        var glassTexture = (Texture)Resources.Load(glasstexString);

        var shade = menucarObj.shader;
        var glassshade = menucarObj.glassShader;

        controller.initPaintwork(shade, carLiveryTexture, glassshade, glassTexture);

        #endregion

        controller.SwitchMeshType(menucarObj.mesh);
		
        // Releases assets no longer referenced after the prefab and textures load.
        Resources.UnloadUnusedAssets();

        return spawn;
    }

    public GameObject spawnPlayerVehicle(int lane)
    {
        // Lane 0 spawns at point 2 and any other lane at point 1.
        int spawnPointId = GetSpawnPointId( lane );

        int car = classes[currentClass].carID;
        player = classes[currentClass].cars[car];

        Vector3 t = spawnPoint[spawnPointId].position;
        Quaternion r = spawnPoint[spawnPointId].rotation;

        #region load PLAYER prefab
        string classname = classes[currentClass].name;
        string carstring = classname+" CAR" + player.prefabID.ToString("00");

        var carprefab = (GameObject)Resources.Load(carstring, typeof(GameObject));
        player.spawn = Instantiate(carprefab, t, r) as GameObject;
        player.spawn.name = "**spawn** PLAYER "+carprefab.name;
        player.controller = player.spawn.GetComponent<VehicleEnginePlayer>();
        player.controller.Init();
        player.soundContrllr = player.spawn.GetComponent<SoundController>();
        #endregion

        #region init paintwork
        int carlivery = player.liveryID;
        string carliveryString = classname+" LIVERY" + carlivery.ToString("00");
        Texture carLiveryTexture = (Texture)Resources.Load(carliveryString);

        int glasslivery = player.windowLiveryID;
        string glasstexString = classname+" GLASS" + glasslivery.ToString("00");
        Texture glassTexture = (Texture)Resources.Load(glasstexString);

        player.controller.initPaintwork(player.shader, carLiveryTexture, player.glassShader, glassTexture);
        #endregion

        player.controller.SwitchMeshType(player.mesh);
        player.controller.setFinishLine();

        // baseEnginePower must be set before the refresh below, which starts from the controller's
        // base value.
        player.controller.baseEnginePower = player.baseEnginePower;
        player.controller.shadowHeightIndicator = shadowHeightIndicator;
        player.controller.deviceSpecificKickOffset = deviceSpecificKickOffset;
        player.controller.deviceSpecificSteeringOffset = deviceSpecificSteeringOffset;
        
        ui.setPedalSprite(car);
        refreshPlayerEnginePower();
        ui.refreshPlayerHelmet(player.helmetID);
		
        Resources.UnloadUnusedAssets();
		
	    return player.spawn;
    }

    public GameObject spawnCPUvehicle (int lane)
    {
        // The opponent comes from the class's saved opponentID, so newOpponent must run before
        // this to change who races.
        int spawnPointId = GetSpawnPointId( lane );

        int opponentID = classes[currentClass].opponentID;
        opponent = classes[currentClass].opponents[opponentID];

        Vector3 t = spawnPoint[spawnPointId].position;
        Quaternion r = spawnPoint[spawnPointId].rotation;
        string classname = classes[currentClass].name;

        #region load OPPONENT prefab
        // CPU cars load " NPC" prefabs and take only a body livery; a missing livery is logged,
        // not fatal.
        string carstring = classname+" NPC" + opponent.prefabID.ToString("00");

        var carprefab = (GameObject)Resources.Load(carstring, typeof(GameObject));
        opponent.spawn = Instantiate(carprefab, t, r) as GameObject;
        opponent.spawn.name = "**spawn** OPPONENT "+opponent.name+" ("+carprefab.name+")";
        opponent.controller = opponent.spawn.GetComponent<VehicleEngineOpponent>();
        opponent.controller.init();
        opponent.controller.shadowHeightIndicator = shadowHeightIndicator;
        #endregion

        #region init paintwork
        int carlivery = opponent.liveryID;
        
        // NPC namestring prefix
        string carliveryString = classname+" LIVERY" + carlivery.ToString("00");

        Texture carLiveryTexture = (Texture)Resources.Load(carliveryString);

        if (!carLiveryTexture)
        {
            Debug.Log("WARNING opponent livery "+carliveryString+" was not found.");
        }

        opponent.controller.initPaintwork(opponent.shader, carLiveryTexture);
        #endregion

        opponent.controller.SwitchMeshType(opponent.mesh);
        opponent.controller.setFinishLine();
        opponent.controller.setFlamesToRed();
                
        // The CPU controller is always given spawn point 2, whichever lane it spawned in.
        opponent.controller.sp = spawnPoint[2];

        // The controller's difficulty is set first, then refreshOpponentEnginePower rolls its
        // engine power and reaction time.
        opponent.controller.setDifficulty();

		refreshOpponentEnginePower();
        
        return opponent.spawn;
    }

    public GameObject SpawnRemoteOpponentVehicle( int lane, int carID, int classID )
    {
        // Remote cars use the player-car prefabs and the default liveries of the given class and
        // car entry. The result is returned but not stored in opponent.
        int spawnPointId = GetSpawnPointId( lane );

        // Get car properties for remote vehicle name
        carBaseClass opponentCarData = classes[classID].cars[carID];

        Vector3 t = spawnPoint[spawnPointId].position;
        Quaternion r = spawnPoint[spawnPointId].rotation;

        string classname = classes[classID].name;

        #region load PLAYER prefab
        string carstring = classname+" CAR" + opponentCarData.prefabID.ToString("00");
        GameObject carprefab = (GameObject)Resources.Load(carstring, typeof(GameObject));

        var spawn = Instantiate(carprefab, t, r) as GameObject;
        spawn.name = "**spawn** REMOTE "+carprefab.name;
        var controller = spawn.GetComponent<VehicleEnginePlayer>();
        controller.Init();
        #endregion

        #region init paintwork
        string carliveryString = classname+" LIVERY" + opponentCarData.liveryID.ToString("00");
        Texture carLiveryTexture = (Texture)Resources.Load(carliveryString);

        if (!carLiveryTexture)
        {
            Debug.Log("WARNING remote vehicle livery "+carliveryString+" was not found.");
        }

        string glasstexString = classname+" GLASS" + opponentCarData.windowLiveryID.ToString("00");
        Texture glassTexture = (Texture)Resources.Load(glasstexString);

        if (!glassTexture)
        {
            Debug.Log("WARNING remote vehicle window livery "+glasstexString+" was not found.");
        }

        controller.initPaintwork(opponentCarData.shader, carLiveryTexture, opponentCarData.glassShader, glassTexture);
        #endregion

        controller.SwitchMeshType(opponentCarData.mesh);
        controller.setFinishLine();

        controller.baseEnginePower = opponentCarData.baseEnginePower;
        controller.shadowHeightIndicator = shadowHeightIndicator;
        controller.deviceSpecificKickOffset = deviceSpecificKickOffset;
        controller.deviceSpecificSteeringOffset = deviceSpecificSteeringOffset;

        // Kinematic, so the local physics does not move the remote car.
        spawn.rigidbody.isKinematic = true;

        Resources.UnloadUnusedAssets();

       return spawn;
    }

    private int GetSpawnPointId( int lane )
    {
        return ( lane == 0 ? 2 : 1 );
    }

    public void spawnTrack(int newTrackID, bool removeNPCColliders)
    {
        // trackID stores the class index, and the class's trackName picks the prefab.
        Destroy(track);

        trackID = newTrackID;
        string trackName = classes[trackID].trackName;
        GameObject trackprefab = (GameObject)Resources.Load(trackName, typeof(GameObject));
        track = Instantiate(trackprefab) as GameObject;

        track.name = "**spawn** TRACK "+trackprefab.name;

        // set track specific position for lighttree
        lightTree.gameObject.SendMessage("setPosition", camMode);


        // Removes whole GameObjects on two named layers, not just their colliders, and does so
        // immediately.
        if (removeNPCColliders)
        {
            Collider[] allChildColliders = track.GetComponentsInChildren<Collider>();
                foreach (Collider c in allChildColliders)
                {
                    if (
                              (c.gameObject.layer == LayerMask.NameToLayer("NPC shute col")) 
                            || (c.gameObject.layer == LayerMask.NameToLayer("16 player funnel"))
                       )
                    {
                        DestroyImmediate(c.gameObject);
                    }
                }
        }

        Resources.UnloadUnusedAssets();
    }

    public void despawnTrack()
    {
        Destroy(track);
    }
	
    public void despawnGarage()
    {
        Destroy(garage);
    }

	private GameObject garage;
	[HideInInspector] public GarageController garageController;
	
    public bool spawnGarage()
    {
        // Clears all vehicles before placing the garage, whose scale is copied from its spawn
        // point.
        DestroyAllVehicles();
        Vector3 t = garageSpawnpoint.position;
        Quaternion r = garageSpawnpoint.rotation;

        #region load GARAGE prefab
        string garageString = "garage prefab"; 
        GameObject garagePrefab = (GameObject)Resources.Load(garageString, typeof(GameObject));

        garage = Instantiate(garagePrefab, t, r) as GameObject;
        garage.transform.localScale = garageSpawnpoint.localScale;

        garage.name = "**spawn** Garage";
        garageController = garage.GetComponent<GarageController>();
        #endregion
        // Returns true even if the prefab fails to load.
        return true;
    } 

    public float refreshPlayerEnginePower()
    {
        // Convenience overload that discards the tire values.
        float frictionMult;
        float kickStrengthMult;
        return refreshPlayerEnginePower( out frictionMult, out kickStrengthMult );
    }

    public float refreshPlayerEnginePower( out float frictionMultiplier, out float kickStrengthPercentReduction )
    {
        // Normal power is base + engineUpgradePower × engineLevel + superchargerUpgradePower ×
        // superchargerLevel + burnout bonus. Example: 10 + 0.5×3 + 0.4×2 + 0.165 = 12.465.
        float carEnginePower = player.controller.baseEnginePower;
        float upgradesBonus = player.engineUpgradePower * player.engineLevel;
        float superchargerBonus = player.superchargerUpgradePower * player.superchargerLevel;
        float burnoutBonus = burnoutgame_engineBonus;
        float beforeBlueprints = carEnginePower + upgradesBonus + superchargerBonus + burnoutBonus;

        bool blueprintPurchased = player.blueprintPurchased;

        // A blueprinted car instead uses getBlueprintingPower, which counts both upgrades at their
        // maximum levels and adds the blueprint bonus.
        if (blueprintPurchased)
        {
            player.controller.enginePower = getBlueprintingPower();
        }
        else
        {
            player.controller.enginePower = carEnginePower + upgradesBonus + superchargerBonus + burnoutBonus;
        }

        if (blueprintPurchased)
        {
            Debug.Log("NORMAL ENINGE POWER: " + beforeBlueprints + " BLUEPRINTED ENGINE POWER: " + getBlueprintingPower());
        }	

        // The tire friction and kick-strength reduction both scale linearly with tireLevel and are
        // applied to the controller before being returned.
        frictionMultiplier = player.tireUpgradeFriction * player.tireLevel;
        kickStrengthPercentReduction = player.tireUpgrKickRedctnPercent * player.tireLevel;
        player.controller.setupFriction(frictionMultiplier);
        player.controller.setKickStrengthMultiplier(kickStrengthPercentReduction);

        return player.controller.enginePower;
    }

    public float getBlueprintingPower()
    {
        // Uses maxPipsEngine and maxPipsSupercharger instead of the car's current levels.
        float carEnginePower = player.controller.baseEnginePower; 
        float upgradesBonus = player.engineUpgradePower * player.maxPipsEngine;
        float superchargerBonus = player.superchargerUpgradePower * player.maxPipsSupercharger;
        float burnOutBonus = burnoutgame_engineBonus;
        float blueprintBonus = player.blueprintingPowerBonus;

        return (carEnginePower + upgradesBonus + superchargerBonus + burnOutBonus + blueprintBonus);
    }
		
    public void refreshOpponentEnginePower()
    {
        // Engine power is a random value in [engine_min, engine_max] plus a difficulty step.
        // Reaction time is a random value between reaction_min and reaction_max.
        float max = opponent.engine_max;
        float min = opponent.engine_min;
        float rand = Random.Range(min, max);

        float reactionMax = opponent.reaction_max;
        float reactionMin = opponent.reaction_min;

        // variable difficultyFactor
        float level = getLevel();
        float diffyCap = classes[currentClass].difficultyLevelCap;
        float trackFactor = classes[currentClass].trackDifficultyFactor;
        float diffyAfterCap = classes[currentClass].difficultyAfterCap;

        // Below the cap the step is level × trackFactor. Above it the rate changes: level 12, cap
        // 10, factor 0.2 and after-cap 0.05 give 10×0.2 + 2×0.05 = 2.1.
        float diffyStep = level * trackFactor;

        if(level > diffyCap)
        {
            diffyStep = diffyCap * trackFactor;
            diffyStep += (level - diffyCap) * diffyAfterCap;
        }

        opponent.controller.enginePower = rand + diffyStep;
        opponent.controller.reactionTime = Random.Range(reactionMin, reactionMax);
    }

    public IEnumerator purchaseBlueprinting()
    {
        // Returns at once if already blueprinted. The price and affordability go to the
        // confirmation dialog, and any answer other than NO proceeds.
        int price = getBlueprintingPrice();
        bool canAfford = CanAfford(price);
        bool purchased = player.blueprintPurchased;

        if (purchased)
        {
            yield break;
        }

        Debug.Log(getBlueprintingPrice());

        yield return StartCoroutine(ui.waitForConfirmation("ENGINE BLUEPRINTING", 
                                                           "Single-use blueprint rebuild for extreme performance", 
                                                           price, 
                                                           canAfford, 
                                                           true ));
        
        if ( ui.purchaseConfirmation == UIController.PurchaseConfirmation.NO)
        {
            yield break;
        }

        player.blueprintPurchased = true;
        ui.refreshBluepritingUI();
        // Engine power is refreshed straight away so the blueprint takes effect before the next
        // race.
        refreshPlayerEnginePower();

        buyAudio.PlayOneShot(buySound);
        deductCredits(price);

        savePrefs("purchase blueprinting");
        ui.refreshCredits((int)credits);
    }

    public void disableBlueprinting()
    {
        player.blueprintPurchased = false;
    }
    
    public int getBlueprintingPrice()
    {
        // Example: a final prize of 35000 is capped to 20000.
        int price = getPrize(4); // clamp to blueprintingPriceCap
        if (price > blueprintingPriceCap)
        {
            price = blueprintingPriceCap;
        }

        return price;
    }
      
    #region purchaseRemoveAds()
    public IEnumerator purchaseRemoveAds()
    {
        // Same flow as blueprinting. Once confirmed, ads are switched off and successfulPurchase
        // deducts credits and saves.
        int price = removeAdsPrice;
        bool canAfford = CanAfford(price);
        bool purchased = removeAdsPurchased;

        if (purchased)
        {
            yield break;
        }

        yield return StartCoroutine(ui.waitForConfirmation("REMOVE ADVERTISEMENTS", 
                                                           "Remove ads for", 
                                                           price, 
                                                           canAfford, 
                                                           true ));
        
        if ( ui.purchaseConfirmation == UIController.PurchaseConfirmation.NO)
        {
            yield break;
        }
        removeAdsPurchased = true;
        BannerAds.DeactivateAllAdvertisements();
        successfulPurchase(price);
        ui.refreshClassButtons();
    }
    #endregion

    public IEnumerator purchaseRacingClass(int i)
    {
        int price = classes[i].price;
        bool canAfford = CanAfford(price);
        bool unlocked = classes[i].unlocked;
        bool purchased = classes[i].purchased;

        // A class must be unlocked and not yet owned.
        if(purchased || !unlocked)
        {
            yield break;
        }

        int levelRequired = classes[i].levelRequiredToUnlock;
        int prevClassLevel = 0;

        // The previous class's level plus one is compared with the requirement; class 0 compares
        // 0. Example: previous level 4 and requirement 5 make the class free with no dialog.
        if (i > 0)
        {
          prevClassLevel = classes[i - 1].level + 1;
        }
        if (prevClassLevel >= levelRequired)
        {
            canAfford = true;
            price = 0;
        }
        else
        {
            string item_name = classes[i].name;
            item_name = "Unlock " + item_name + " class for";

            yield return StartCoroutine(ui.waitForConfirmation("NEW CLASS", 
                                                               item_name, 
                                                               price, 
                                                               canAfford, 
                                                               true ));

            if (ui.purchaseConfirmation == UIController.PurchaseConfirmation.NO)
            {
                yield break;
            }
        }

        classes[i].purchased = true;

        // unlock next class
        if (i < classes.Length - 1)
        {
            classes[i + 1].unlocked = true;
        }

        successfulPurchase(price);

        ui.refreshClassButtons();
    }

    public IEnumerator purchaseCar(int classID, int carID)
    {
        // Requires the class to be owned and the car not yet bought.
        int price = classes[classID].cars[carID].price;
        bool canAfford = CanAfford(price);
        bool carPurchased = classes[classID].cars[carID].purchased;
        bool classPurchased = classes[classID].purchased;

        if( carPurchased || !classPurchased )
        {
            yield break;
        }

        // When short of credits, a popup shows first, and the confirmation below is still shown
        // with canAfford false.
        if ( !canAfford )
        {
            yield return StartCoroutine( ui.waitForNotEnoughCreditsPopup() );
        }

        string item_name = classes[classID].name;

        // For classes 6 and 7 the last five characters are cut from the name, so those names must
        // have at least five.
        if (classID == 6 || classID == 7)
        {
            item_name = item_name.Substring(0, item_name.Length - 5);
        }

        item_name = "Buy " + item_name + " car for";

        yield return StartCoroutine(ui.waitForConfirmation("BUY CAR",item_name , price, canAfford, true ));
        if ( ui.purchaseConfirmation == UIController.PurchaseConfirmation.NO)
        {
            yield break;
        }

        classes[classID].cars[carID].purchased = true;
        successfulPurchase(price);
        ui.successfulCarPurchase();
    }

    public void successfulPurchase(int price)
    {
        // Deducts, plays the sound, saves, then refreshes the credit display.
        deductCredits(price);
        buyAudio.PlayOneShot(buySound);

        savePrefs("successful purchase");
        ui.refreshCredits((int)credits);
    }
    
    public IEnumerator DelayedAddCredits(int amount, float delay)
    {
        // Credits change immediately; only the display and the animation wait for the delay. A
        // save during the delay already includes the amount.
        credits = (int)credits + amount;
        yield return new WaitForSeconds(delay);
        ui.refreshCredits((int)credits);
        
        ui.creditsAnim(amount);
    }

    public void AddCredits(int amount)
    {
        credits = (int)credits + amount;
        ui.refreshCredits((int)credits);

        ui.creditsAnim(amount);
    }

    public void deductCredits(int amount)
    {
        credits = (int)credits - amount;
        ui.refreshCredits((int)credits);
        ui.creditsAnim(amount * -1);
    }

    public bool CanAfford(int cost)
    {
        // A cost equal to the balance counts as affordable.
        return (cost <= (int)credits ? true : false);
    }

    public void tryUnlockNextClass()
    {
        // The last class has no successor to unlock.
        if (currentClass == classes.Length - 1) // highest class unlocked
        {
            return;
        }

        int requiredLVL = classes[currentClass+1].levelRequiredToUnlock;  
        int prevClassLvl = (classes[currentClass].level + 1);
        bool purchased = classes[currentClass + 1].purchased;

        // Equality means the popup appears only when the level first reaches the requirement.
        // Example: after the level rises to 4, a requirement of 5 matches 4 + 1.
        if (prevClassLvl == requiredLVL && purchased == false)
        {
            ui.unlockNextClassPopup();
        }
    }
	
	public void UnlockEverything()
	{
	    // Marks every class and every car purchased, refreshes whichever panel is open, saves, and
	    // turns off ads.
	    EverythingUnlockedPurchased = true;
	
	    foreach (racingCatagory cat in classes)
	    {
	        cat.purchased = true;
            foreach (carBaseClass car in cat.cars)
            {
                car.purchased = true;
            }
	    }
	    
        UIController.Instance.buyCreditsMenu.OnProductDataLoaded();

        if (ui.garagePanel.activeInHierarchy)
        {
          ui.refreshGarage();
        }

        if (ui.chooseClassPanel.activeInHierarchy)
        {
          ui.refreshClassButtons();
        }
	  savePrefs("successful Unlock Everything purchased");
	  BannerAds.DeactivateAllAdvertisements();
	}

    public int getPrize(int round)
    {
        // Full prize is prizeCurve × level² + basePrize, then reduced and rounded per round.
        // Example for round 1: curve 2, level 3, base 100 gives 118. The gap to the floor of 20 is
        // 98, so each win subtracts 9.8; two wins give 98.4, which rounds to 98.
        float basePrize = classes[currentClass].basePrizeCredits[round];
        float prizeCurve = classes[currentClass].prizeCurves[round];
        float prize = 0.0f;
        float diffBestPrize;
        float prizeMod;
        int roundWins = 0;
        

        if(round == 1)
        {
                prize = prizeCurve*Mathf.Pow(getLevel(), 2) + basePrize;

            diffBestPrize = prize - r1MinPrize;
            prizeMod = diffBestPrize / diminishingPrizeWinsCount;

            roundWins = classes[currentClass].r1winCount;

            if (roundWins > 0)
            {
                prize -= prizeMod * roundWins;
            }

                // Rounds to whole credits and clamps to the floor, which also catches more than
                // ten wins pushing the prize below it.
                prize = Mathf.Round(prize);

                if (prize < r1MinPrize)
                    prize = r1MinPrize;
        }
        else if (round == 2) // curve 0.1
        {
            prize = prizeCurve*Mathf.Pow(getLevel(), 2) + basePrize;

            diffBestPrize = prize - r2MinPrize;
            prizeMod = diffBestPrize / diminishingPrizeWinsCount;

            roundWins = classes[currentClass].r2winCount;

            if (roundWins > 0)
            {
                prize -= prizeMod * roundWins;
            }

            // Rounds 2 and 3 round to tens: 237 becomes 23.7, then 24, then 240.
            prize = prize*0.1f;
          
            prize = Mathf.Round(prize);
            prize = prize*10.0f;
            
            if (prize < r2MinPrize)
            {
                prize = r2MinPrize;
            }
        }
        else if (round == 3) // curve 0.1
        {
            prize = prizeCurve*Mathf.Pow(getLevel(), 2) + basePrize;

            diffBestPrize = prize - r3MinPrize;
            prizeMod = diffBestPrize / diminishingPrizeWinsCount;

            roundWins = classes[currentClass].r3winCount;

            if (roundWins > 0)
            {
                prize -= prizeMod * roundWins;
            }

            prize = prize*0.1f;

            prize = Mathf.Round(prize);
            prize = prize*10.0f;

            if (prize < r3MinPrize)
            {
                prize = r3MinPrize;
            }
        }
        else if (round == 4) // curve 0.01
        {
            // The final has no win decay or floor and rounds to hundreds: 3470 becomes 34.7, then
            // 35, then 3500.
            prize = prizeCurve*Mathf.Pow(getLevel(), 2) + basePrize;
            prize = prize*0.01f;
            prize = Mathf.Round(prize);
            prize = prize*100.0f;
        }
        else if(round == 5)
        {
                // Round 5 is the losing payout: the full curve value with no decay and no floor.
                // Any other round number returns 0.
                prize = prizeCurve*Mathf.Pow(getLevel(), 2) + basePrize;

                prize = Mathf.Round(prize);
        }

        return Mathf.RoundToInt(prize);
    }

    public int getPrizeMultiplayer(int round)
    {
        int[] prizes = { 5, 20, 100, 400 };

        // Rounds outside 0 to 3 are clamped, so -1 pays 5 and 7 pays 400.
        return prizes[Mathf.Clamp(round, 0, prizes.Length - 1)];
    }
    
    public void deactiveTutorials()
    {
        tutorial = false;

        hide(ui.tutorial);
        hide(ui.tutorialB);
        hide(ui.tutorialC);
    }

    public int getRound()
    {
        return classes[currentClass].round;
    }

    public int getLevel()
    {
        return classes[currentClass].level;
    }

    public string getClassName()
    {
        return classes[currentClass].name;
    }

    public float getRT()
    {
        return RT;
    }

    public void setRT(float v)
    {
        RT = v;
    }

    /// <summary>
    /// These accessors read and write the current class's records, so their target changes whenever
    /// currentClass does.
    /// </summary>
    public float getBestRT()
    {
        return classes[currentClass].bestRT;
    }

    public void setBestRT(float v)
    {
        classes[currentClass].bestRT = v;
    }

    public float getET()
    {
        return ET;
    }

    public void setET(float v)
    {
        ET = v;
    }

    public float getBestET()
    {
        return classes[currentClass].bestET;
    }

    public void setBestET(float v)
    {
        classes[currentClass].bestET = v;
    }

    public float getTT()
    {
        return TT;
    }

    public void setTT(float v)
    {
        TT = v;
    }

    public float getBestTT()
    {
        return classes[currentClass].bestTT;
    }

    public void setBestTT(float v)
    {
        classes[currentClass].bestTT = v;
    }

    public float getSpeed()
    {
        return speed;
    }

    public void setSpeed(float v)
    {
        speed = v;
    }

    public float getBestSpeed()
    {
        return classes[currentClass].bestSpeed;
    }

    public void setBestSpeed(float v)
    {
        classes[currentClass].bestSpeed = v;
    }

    public int getWins()
    {
        return classes[currentClass].wins;
    }

    public void setWins(int v)
    {
        classes[currentClass].wins = v;
    }

    /// <summary>
    /// Persisted through ObscuredPrefs as a plain int.
    /// </summary>
    public ObscuredInt multiplayerWins { get; set; }

    public float getFollowCamDistance()
    {
        return (classes[currentClass].followCamDistance);
    }

    public float getCareerBestET()
    {
        // A first pass finds the largest best ET to seed the minimum, and a second takes the
        // lowest non-zero value. For {0, 6.2, 5.9} it returns 5.9; if every class is 0 it returns
        // 0.
        float highest = 0; 

        foreach (racingCatagory c in classes)
        {
            if (c.bestET > highest)
            {
                highest = c.bestET;
            }
        }

        float allClassesLowest = highest;

        // for each class    
        foreach (racingCatagory c in classes)
        {

            // if the class et is lower than the lowest et on all classes   
            if (c.bestET > 0 && c.bestET < allClassesLowest)

            {
                allClassesLowest = c.bestET;
            }
        }

        return allClassesLowest;
    }

    public float getCareerBestTT()
    {
        // Same two-pass rule as getCareerBestET: the lowest non-zero best TT, or 0 when none is
        // recorded.
        float highest = 0;

        foreach (racingCatagory c in classes)
        {
            if (c.bestTT > highest)
            {
                highest = c.bestTT;
            }
        }

        float allClassesLowest = highest;

        // for each class
        foreach (racingCatagory c in classes)
        {
            // if the class tt is lower than the lowest tt on all classes
            if (c.bestTT > 0 && c.bestTT < allClassesLowest)
            {
                allClassesLowest = c.bestTT;
            }
        }

        return allClassesLowest;
    }

    public float getCareerBestSpeed()
    {
        // Plain maximum of the class best speeds; 0 when none is recorded.
        float allClassesHighest = 0;

        // for each class
        foreach (racingCatagory c in classes)
        {
            // if the highest speed is greater than the highest speed on all classes
            if (c.bestSpeed > allClassesHighest)
            {
                allClassesHighest = c.bestSpeed;
            }
        }

        return allClassesHighest;
    }

    public float getCareerWins()
    {
        float wins = 0;

        foreach (racingCatagory c in classes)
        {
            wins += c.wins;
        }

        return wins;
    }

    public float getCareerRaceCount()
    {

        float raceCount = 0;

        foreach (racingCatagory c in classes)
        {
            raceCount += c.raceCount;
        }

        return raceCount;
    }

    public float getCareerFirstofflineRaceCount()
    {

        float firstofflineRaceCount = 0;

        foreach (racingCatagory c in classes)
        {
            firstofflineRaceCount += c.firstofflineRaceCount;
        }

        return firstofflineRaceCount;
    }

    public float getCareerFirstoffline()
    {
        float firstoffline = 0;

        foreach (racingCatagory c in classes)
        {
            firstoffline += c.firstoffline;
        }

        return firstoffline;
    }

    public void hide(GameObject go)
    {
        // Toggles through NGUITools rather than SetActive directly.
        NGUITools.SetActive(go, false);
    }

    public void show(GameObject go)
    {
        NGUITools.SetActive(go, true);
    }

    public void retrievePrefs()
    {
        freeCarOfferRedeemed = PlayerPrefsX.GetBool("AED31");
        freeCreditsOfferRedeemed = PlayerPrefsX.GetBool("EEED3");

        // Missing keys read as 0, so a fresh install starts in class 0 unless Awake's first-run
        // branch changes it.
        currentClass = PlayerPrefs.GetInt("currentClass");

        if (PlayerPrefs.GetInt("first run") == 0)
        {
            firstRun = true;
        }

        if (PlayerPrefs.GetInt("first run") == 1)
        {
            firstRun = false;
        }

        screenshotCount = PlayerPrefs.GetInt("screenshotCount");
        wins = PlayerPrefs.GetInt("wins");

        // savePrefs stores credits minus this constant, so adding it back restores the balance.
        // The addition is skipped on first run, so a fresh install keeps 0.
        credits = ObscuredPrefs.GetInt("8D7B4");
        if (!firstRun)
        {
            credits += 58204729;
        }

        gamecenter_active = PlayerPrefsX.GetBool("gamecenter_active");

        camMode = PlayerPrefs.GetInt("camera mode");

        // The stored vibration value is inverted: 0, the default when absent, means on.
        if (PlayerPrefs.GetInt("vibration") == 0)
        {
            vibration = true;
        }

        if (PlayerPrefs.GetInt("vibration") == 1)
        {
            vibration = false;
        }

        soundActive = PlayerPrefsX.GetBool("soundActive");
        playername = PlayerPrefs.GetString("playername");
        shownUpgradesHint = PlayerPrefsX.GetBool("shownUpgradesHint");
        // removeAdsPurchased is read from the key savePrefs writes with the same value.
        removeAdsPurchased = PlayerPrefsX.GetBool("shownMenuHint");
        EverythingUnlockedPurchased = ObscuredPrefs.GetBool("EverythingUnlockedPurchased");
        shownTrackHint = PlayerPrefsX.GetBool("shownTrackHint");
        speed = PlayerPrefs.GetFloat("speed");

        multiplayerWins = ObscuredPrefs.GetInt("multiplayerWins"); 

        // Per-class keys are a short tag followed by the class index, and each one matches a
        // SetInt or SetFloat in savePrefs.
        for (int i = 0; i < classes.Length; i++)
        {
            classes[i].unlocked = PlayerPrefsX.GetBool("DF5D9" + i);
            classes[i].finalsParticipated = PlayerPrefs.GetInt("B3757" + i); 
            classes[i].finalsWon = PlayerPrefs.GetInt("E8B16" + i);
            classes[i].firstofflineRaceCount = PlayerPrefs.GetInt("E2388" + i);
            classes[i].firstoffline = PlayerPrefs.GetInt("921FD" + i);
            classes[i].wins = PlayerPrefs.GetInt("E62C9" + i);
            classes[i].level = PlayerPrefs.GetInt("3BB47" + i);
            classes[i].round = PlayerPrefs.GetInt("9A248" + i);
            classes[i].carID = PlayerPrefs.GetInt("BB88D" + i);
            classes[i].opponentID = PlayerPrefs.GetInt("218A8" + i);
            classes[i].bestET = PlayerPrefs.GetFloat("1C59C" + i);
            classes[i].bestRT = PlayerPrefs.GetFloat("93E55" + i);
            classes[i].bestTT = PlayerPrefs.GetFloat("55E1F" + i);
            classes[i].bestSpeed = PlayerPrefs.GetFloat("57AD2" + i);
            classes[i].purchased = PlayerPrefsX.GetBool("65BFE" + i);
            classes[i].raceCount = PlayerPrefs.GetInt("6BED7" + i);
            classes[i].r1winCount = PlayerPrefs.GetInt("8D7B6" + i);
            classes[i].r2winCount = PlayerPrefs.GetInt("8C7B7" + i);
            classes[i].r3winCount = PlayerPrefs.GetInt("8D8B8" + i);

            // Per-car and per-opponent keys are the class index, then the car or opponent index,
            // then a tag.
            for (int c = 0; c < classes[i].cars.Length; c++)
            {
                string name = i.ToString() + c.ToString();

                classes[i].cars[c].purchased = PlayerPrefsX.GetBool(i.ToString() + c.ToString() + "5BE38");
                classes[i].cars[c].blueprintPurchased = PlayerPrefsX.GetBool(i + c.ToString() + "6C5A6");

                classes[i].cars[c].engineLevel = PlayerPrefs.GetInt(i + c.ToString() + "2BBFB");
                classes[i].cars[c].superchargerLevel = PlayerPrefs.GetInt(i + c.ToString() + "23B97");
                classes[i].cars[c].tireLevel = PlayerPrefs.GetInt(i + c.ToString() + "EEBDB");
            
                // Saved upgrade levels are raised to each car's minimum, so a missing key (0)
                // loads as the minimum.
                if (classes[i].cars[c].engineLevel < classes[i].cars[c].minPipsEngine)
                {
                    classes[i].cars[c].engineLevel = classes[i].cars[c].minPipsEngine;
                }

                if (classes[i].cars[c].superchargerLevel < classes[i].cars[c].minPipsSupercharger)
                {
                    classes[i].cars[c].superchargerLevel = classes[i].cars[c].minPipsSupercharger;
                }

                if (classes[i].cars[c].tireLevel < classes[i].cars[c].minPipsTire)
                {
                    classes[i].cars[c].tireLevel = classes[i].cars[c].minPipsTire;
                }

                string dialInTimeMemKeyName = name + "DF4CE";

                // Without a saved dial-in time the car starts from its base dial-in time.
                if ( PlayerPrefs.HasKey( dialInTimeMemKeyName ) )
                {
                
                classes[i].cars[c].userDialInTime = 
                            PlayerPrefs.GetFloat( dialInTimeMemKeyName ); 
                }
                else
                {
                    classes[i].cars[c].userDialInTime = classes[i].cars[c].baseDialInTime;
                }
            }

            for (int o = 0; o < classes[i].opponents.Length; o++)
            {
                classes[i].opponents[o].bestET = PlayerPrefs.GetFloat(i + o.ToString() + "C9D8F");
                classes[i].opponents[o].bestRT = PlayerPrefs.GetFloat(i + o.ToString() + "18E2B");
                classes[i].opponents[o].bestTT = PlayerPrefs.GetFloat(i + o.ToString() + "4877B");
                classes[i].opponents[o].bestSpeed = PlayerPrefs.GetFloat(i + o.ToString() + "8EFDF");
                classes[i].opponents[o].raceCount = PlayerPrefs.GetInt(i + o.ToString() + "174D2");
                classes[i].opponents[o].wins = PlayerPrefs.GetInt(i + o.ToString() + "174D1");
                classes[i].opponents[o].finalsParticipated = PlayerPrefs.GetInt(i + o.ToString() + "41627");
                classes[i].opponents[o].finalsWon = PlayerPrefs.GetInt(i + o.ToString() + "5D3BF");
            }

        } // loops back for next class data retrieval

        // These ownership and unlock flags are forced after loading, so saved values cannot remove
        // them.
        classes[0].purchased = true;
        classes[1].purchased = true;
        classes[2].purchased = true;
        classes[0].unlocked = true;
        classes[1].unlocked = true;
        classes[2].unlocked = true;
        classes[3].unlocked = true;

        // The first car of every class is always owned.
        for (int i = 0; i < classes.Length; i++)
        {
            classes[i].cars[0].purchased = true;
        }

        // A stored round of 0, including a missing key, becomes round 1.
        for (int i = 0; i < classes.Length; i++)
        {
            if (classes[i].round == 0)
            {
                classes[i].round = 1;
            }
        }

        // player is re-pointed after currentClass and carID are loaded.
        player = classes[currentClass].cars[classes[currentClass].carID];
    }

    public void savePrefs(string sender)
    {
        // If player no longer names the selected car, only a log line is written; the assignment
        // below still overwrites that slot with player.
        if (classes[currentClass].cars[classes[currentClass].carID].name != player.name)
        {
            Debug.Log("TELL SAM ABOUT THIS! vehicle-cache mis-match occured: " + classes[currentClass].cars[classes[currentClass].carID].name + " " + player.name);
        }

        classes[currentClass].cars[classes[currentClass].carID] = player;

        PlayerPrefsX.SetBool("AED31", freeCarOfferRedeemed);
        PlayerPrefsX.SetBool("EEED3", freeCreditsOfferRedeemed);

        PlayerPrefs.SetInt("currentClass", currentClass);
        PlayerPrefs.SetInt("screenshotCount", screenshotCount);
        PlayerPrefs.SetInt("wins", wins);

        PlayerPrefsX.SetBool("gamecenter_active", gamecenter_active);

        // Writing 1 here ends firstRun from the next launch on.
        PlayerPrefs.SetInt("first run", 1);

        PlayerPrefsX.SetBool("19957", true);
        PlayerPrefsX.SetBool("AB8FB", true);
        PlayerPrefsX.SetBool("3A752", true);
        PlayerPrefsX.SetBool("9F14CF4C856ECC25", false);
        PlayerPrefsX.SetBool("9EEA7145CD389388", true);
        PlayerPrefsX.SetBool("7A5DD8FFA17F184E", true);

        PlayerPrefs.SetInt("camera mode", camMode);

        // Stored inverted, matching retrievePrefs: 0 means vibration on.
        if (vibration == true)
        {
            PlayerPrefs.SetInt("vibration", 0);
        }

        if (vibration == false)
        {
            PlayerPrefs.SetInt("vibration", 1);
        }

        PlayerPrefsX.SetBool("soundActive", soundActive);

        PlayerPrefsX.SetBool("advertisments", removeAdsPurchased);
        ObscuredPrefs.SetBool("EverythingUnlockedPurchased", EverythingUnlockedPurchased);
        PlayerPrefs.SetInt("credits", (int)credits);

        PlayerPrefs.SetString("playername", playername);

        PlayerPrefsX.SetBool("shownUpgradesHint", shownUpgradesHint);
        PlayerPrefsX.SetBool("shownMenuHint", removeAdsPurchased);
        PlayerPrefsX.SetBool("shownTrackHint", shownTrackHint);
        
        PlayerPrefsX.SetBool("9F1D421432F7ABF1", true);
        PlayerPrefsX.SetBool("A87CAD887BFEEF76", true);
        PlayerPrefsX.SetBool("616C1B971DE1649B", true);
        PlayerPrefsX.SetBool("C81473C28AAF9821", false);
        PlayerPrefsX.SetBool("F1C233DB3C2CEC8E", false);
        PlayerPrefsX.SetBool("5735C3BE5A62A5B8", false);

        PlayerPrefs.SetFloat("speed", speed);
        
        ObscuredPrefs.SetInt("multiplayerWins", (int)multiplayerWins);

        PlayerPrefs.SetInt( "86862", ((int)credits-28206729));
        PlayerPrefs.SetInt( "FAE4A", ((int)credits-582729));
        // Stored minus the same constant retrievePrefs adds back.
        ObscuredPrefs.SetInt("8D7B4", ((int)credits-58204729));

        for (int i = 0; i < classes.Length; i++)
        {
            // Mirrors retrievePrefs key for key, so renaming a key on one side loses that data on
            // the next load.
            PlayerPrefsX.SetBool("DF5D9" + i, classes[i].unlocked);
            PlayerPrefs.SetInt("B3757" + i, classes[i].finalsParticipated);
            PlayerPrefs.SetInt("E8B16" + i, classes[i].finalsWon);
            PlayerPrefs.SetInt("E2388" + i, classes[i].firstofflineRaceCount);
            PlayerPrefs.SetInt("921FD" + i, classes[i].firstoffline);
            PlayerPrefs.SetInt("E62C9" + i, classes[i].wins);
            PlayerPrefs.SetInt("3BB47" + i, classes[i].level);
            PlayerPrefs.SetInt("9A248" + i, classes[i].round);
            PlayerPrefs.SetInt("BB88D" + i, classes[i].carID);
            PlayerPrefs.SetInt("218A8" + i, classes[i].opponentID);
            PlayerPrefs.SetFloat("1C59C" + i, classes[i].bestET);
            PlayerPrefs.SetFloat("93E55" + i, classes[i].bestRT);
            PlayerPrefs.SetFloat("55E1F" + i, classes[i].bestTT);
            PlayerPrefs.SetFloat("57AD2" + i, classes[i].bestSpeed);
            PlayerPrefsX.SetBool("65BFE" + i, classes[i].purchased);
            PlayerPrefs.SetInt("6BED7" + i, classes[i].raceCount);
            PlayerPrefs.SetInt("8D7B6" + i, classes[i].r1winCount);
            PlayerPrefs.SetInt("8C7B7" + i, classes[i].r2winCount);
            PlayerPrefs.SetInt("8D8B8" + i, classes[i].r3winCount);


            for (int c = 0; c < classes[i].cars.Length; c++)
            {
                string name = i.ToString() + c.ToString();
                PlayerPrefsX.SetBool(i.ToString() + c.ToString() + "5BE38", classes[i].cars[c].purchased);
                PlayerPrefsX.SetBool(i + c.ToString() + "6C5A6", classes[i].cars[c].blueprintPurchased);
                PlayerPrefs.SetInt(i + c.ToString() + "2BBFB", classes[i].cars[c].engineLevel);
                PlayerPrefs.SetInt(i + c.ToString() + "23B97", classes[i].cars[c].superchargerLevel);
                PlayerPrefs.SetInt(i + c.ToString() + "EEBDB", classes[i].cars[c].tireLevel);
                
                string dialInTimeMemKeyName = name + "DF4CE";
                PlayerPrefs.SetFloat( dialInTimeMemKeyName, classes[i].cars[c].userDialInTime );
                
            }

            for (int o = 0; o < classes[i].opponents.Length; o++)
            {
                PlayerPrefs.SetFloat(i + o.ToString() + "C9D8F", classes[i].opponents[o].bestET);
                PlayerPrefs.SetFloat(i + o.ToString() + "18E2B", classes[i].opponents[o].bestRT);
                PlayerPrefs.SetFloat(i + o.ToString() + "4877B", classes[i].opponents[o].bestTT);
                PlayerPrefs.SetFloat(i + o.ToString() + "8EFDF", classes[i].opponents[o].bestSpeed);
                PlayerPrefs.SetInt(i + o.ToString() + "174D2", classes[i].opponents[o].raceCount);
                PlayerPrefs.SetInt(i + o.ToString() + "174D1", classes[i].opponents[o].wins);
                PlayerPrefs.SetInt(i + o.ToString() + "41627", classes[i].opponents[o].finalsParticipated);
                PlayerPrefs.SetInt(i + o.ToString() + "5D3BF", classes[i].opponents[o].finalsWon);
            }

        } // end class loop


    }

    // calculate and return new averageTime
    public float SetAverageDialInTimeForCurrentPlayer( float latestTime )
    {
        return SetAverageDialInTime( currentClass, classes[ currentClass ].carID, latestTime );
    }

    /// <summary>
    /// Only a time faster than the car's base dial-in changes the stored value, by averaging the
    /// two: 7.0 and 6.6 give 6.8. Slower times leave it unchanged, and the stored value is
    /// returned.
    /// </summary>
    public float SetAverageDialInTime( int classID, int carID, float latestTime )
    {
        carBaseClass playerCar = classes[ classID ].cars[ carID ];

        Debug.Log("Updating average dial-in time for Class " + classID + ", Car " + carID + " with time " + latestTime);

        if ( latestTime < playerCar.baseDialInTime )
        {
            playerCar.userDialInTime = ( playerCar.userDialInTime + latestTime ) / 2;
        }

            return playerCar.userDialInTime;
    }

    public PlayerInfo GetLocalPlayerProperties()
    {
        int carID = classes[currentClass].carID;

        // Builds the local player's card from the current class's stats and the selected car's
        // dial-in time.
        var properties = new PlayerInfo
        {
            name = ui.getPlayername(),
            helmetID = player.helmetID,
            bestET = getBestET(),
            bestSpeed = getBestSpeed(),
            numWins = getWins(),
            winsPercentage = ui.getWinsPercentage(),
            careerWinsPercentage = ui.getCareerWinsPercentage(),
            finalsParticipated = classes[currentClass].finalsParticipated,
            finalsWon = classes[currentClass].finalsWon,
            dialInTime = classes[currentClass].cars[carID].userDialInTime,
            selectedClassIndex = currentClass,
            selectedCarID = classes[ currentClass ].carID
        };

        return properties;
    }

    public PlayerInfo GetOpponentPlayerProperties()
    {
        // The opponent card carries no dial-in time or class selection, only stats stored on the
        // opponent entry.
        var properties = new PlayerInfo
        {
            name = opponent.name,
            helmetID = opponent.helmetID,
            bestET = opponent.bestET,
            bestSpeed = opponent.bestSpeed,
            numWins = opponent.wins,
            winsPercentage = ui.getOpponentWinsPercentage(),
            finalsParticipated = opponent.finalsParticipated,
            finalsWon = opponent.finalsWon
        };

        return properties;
    }

    public PlayerRaceResults GetLocalPlayerResults( int round, float handicap )
    {
        PlayerRaceResults.Result result;

        // Maps winner to a result code. A round-4 win becomes WonAndLeveledUp, and any unlisted
        // code falls to Disqualified.
        switch ( winner )
        {
            case (0):
            {
                result = PlayerRaceResults.Result.Finished;
                break;
            }
            case (1):
            {
                result = ( round == 4 ? PlayerRaceResults.Result.WonAndLeveledUp : PlayerRaceResults.Result.Won );
                break;
            }
            case (2):
            {
                result = PlayerRaceResults.Result.Lost;
                break;
            }
            case -1:
            default:
            {
                result = PlayerRaceResults.Result.Disqualified;
                break;
            }
        }

        // Refreshes speed from the controller's maxSpeed before it is copied into the results.
        setSpeed(player.controller.maxSpeed);
        
        var results = new PlayerRaceResults
        {
            result = result,
            totalTime = getTT(),
            elapsedTime = getET(),
            reactionTime = getRT(),
            handicap = handicap,
            speed = getSpeed(),
            timeAtBegin = ETbeginTimePlayer,
            newBestET = ui.newBestET,
            newBestRT = ui.newBestRT,
            newBestTT = ui.newBestTT,
            newBestSPD = ui.newBestSPD
        };

        return results;
    }

    public PlayerRaceResults GetOpponentPlayerResults()
    {
        PlayerRaceResults.Result result;
        
        // Only winner 1 counts as an opponent loss, so 0 and -1 both report the opponent as the
        // winner.
        switch ( winner )
        {
            case (1):
                result = PlayerRaceResults.Result.Lost;
                break;
            default:
                result = PlayerRaceResults.Result.Won;
                break;
        }

        var results = new PlayerRaceResults
        {
            result = result,
            totalTime = opponent.TT,
            elapsedTime = opponent.ET,
            reactionTime = opponent.RT,
            speed = opponent.speed
        };

        return results;
    }

}
