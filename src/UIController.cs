/*
 * Drives the game's menu and race UI: it switches panels on and off, runs fade-to-loading
 * transitions around scene changes, and forwards button presses to the shared Manager, which holds
 * the class, car, career and credit data. The controller is a lazily found singleton reached
 * through Instance. init must run first because it caches Manager.Instance in m, which nearly
 * every other method reads. The garage browses its own selection in garageClass and garageCarID,
 * spawns a display copy of that car, and commits the selection back to the Manager only when
 * leaving with an owned class and car. Purchase prompts are coroutines that spin until a button
 * callback sets a shared flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class UIController : MonoBehaviour {

    /// <summary>
    /// Backing field for Instance; stays null until the first Instance read finds a UIController in
    /// the scene.
    /// </summary>
    static UIController instance;
    /// <summary>
    /// Resolves lazily. The first read searches the scene and, when a controller exists, marks its
    /// object to survive scene loads; later reads return the cached one. When no controller exists
    /// it returns null and searches again on the next read.
    /// </summary>
    public static UIController Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<UIController>();
                if (instance != null) {
                    DontDestroyOnLoad(instance.gameObject);
                }
            }
            return instance;
        }
    }

    public UILabel top_careerStarts;
    public UILabel top_wins;
    public UILabel top_et;
    public UILabel top_speed;

    public GameObject blockInput;

    public GameObject mainmenuPanel;
    public GameObject garagePanel;
    public GameObject optionsPanel;
    public GameObject steeringPanel;
    public GameObject storePanel;
    public GameObject chooseRaceTypePanel;
    public GameObject chooseClassPanel;
    /// <summary>
    /// When true, the single-player button opens the class chooser. garage_race sets it false so
    /// the next single-player start races the current class directly, and openMainMenu sets it back
    /// to true.
    /// </summary>
    public bool ShowSelectClassMenu { get; set; }

    public UIBuyCash buyCreditsMenu;
    public GameObject confirmationPanel;
    public GameObject notEnoughCreditsPanel;
    public GameObject upgradesPanel;
    public GameObject advertisingPanel;
    public UIHudController HUDmenu;
    public UIRaceInfoPanel raceinfoPanel;
    public GameObject tutorial;
    public GameObject tutorialB;
    public GameObject tutorialC;
    public GameObject loading;

    public UICategoryButton tireButton;
    public UICategoryButton engineButton;
    public UICategoryButton chassisButton;

    public UICarButton[] stageButtons;
    public UIBuyButton buyButton;
    public UIClassButton[] classButtons;

    public UICarButton liveryPrice;
    public UIBuyButton liveryBuyBtn;
    public int liverySelUI;
    public int liverySel;

    /// <summary>
    /// Manager cached by init; init must run before any method that reads it.
    /// </summary>
    Manager m;
    public CamController _camController;
    public UICheckbox[] checkboxes;
    public UILabel OptionsGameServicesLabel;
    public UILabel[] creditLabels;
    public UILabel name_title;
    public UILabel name_content;
    public UILabel info01_title;
    public UILabel info01_content;
    public UILabel info02_title;
    public UILabel info02_content;

    public GameObject addCreditsAnimPrefab;
    public GameObject deductCreditsAnimPrefab;
    /// <summary>
    /// The one add-credits animation currently alive; addCredits destroys it before spawning the
    /// next.
    /// </summary>
    GameObject creditsAnimGO;

    public UIImageButton accelPedal;
    public string[] pedals_up;
    public string[] pedals_down;
    public UILabel[] raceInfoUPPER;
    public UILabel[] topinfopanel;
    public UILabel[] scoreboard_reaction;
    public GameObject topinfopanellower;
    public GameObject disqualifiedPopup;

    public UILabel disqualifiedLabel;
    public GameObject HintUpgrades;
    public GameObject HintTracks;
    
    /// <summary>
    /// Flags for new personal bests; showEndRaceUI clears all four after handing results to the
    /// race info panel.
    /// </summary>
    [HideInInspector] public bool newBestET;
    [HideInInspector] public bool newBestRT;
    [HideInInspector] public bool newBestTT;
    [HideInInspector] public bool newBestSPD;

    public UICarButton[] garage_carButtons;

    public UILabel garage_className;
    public GameObject garage_lockedClass;

    public Material blackoutMaterial;

    public UILabel[] confirmation_textline;
    public TweenScale confirmation_box;
    public TweenColor confirmation_bg;
    /// <summary>
    /// Result of the confirmation popup: -1 while waitForConfirmation is waiting, then a
    /// PurchaseConfirmation value set by confirmationCancel (NO) or confirmationBuy (YES).
    /// </summary>
    [HideInInspector]
    public int purchaseConfirmation;
    public static class PurchaseConfirmation { public const int NO = 0, YES = 1; }

    public TweenScale notEnoughCredits_box;
    public TweenColor notEnoughCredits_bg;
    /// <summary>
    /// True while the not-enough-credits popup is open; waitForNotEnoughCreditsPopup spins until a
    /// popup button clears it.
    /// </summary>
    bool notEnoughCreditsPopup;

    public TweenScale upgrades_box;
    public TweenColor upgrades_bg;

    public UISprite upgrades_btntext;

    /// <summary>
    /// Car entry currently on display in the garage; spawnGarageVehicle points it at the selected
    /// car and stores the spawned object and its controller on it.
    /// </summary>
    carBaseClass garageCar = new carBaseClass();
    /// <summary>
    /// Class index being browsed in the garage. It can differ from m.currentClass until the garage
    /// is left through back or race with an owned class and car.
    /// </summary>
    int garageClass;
    [HideInInspector]
    public int garageCarID;
    bool garage;

    public UISprite blueprintingSprite;
    public GameObject blueprintingButton;
    public GameObject HintBlueprinting;
    public UISlider burnoutBar;
    public UILabel burnoutPercent;

    public GameObject upperBanner;

    public UIMultiplayerController multiplayerController;

    /// <summary>
    /// Set by OnFadeComplete when the loading tween finishes; the fade coroutines reset it and poll
    /// it to learn when a fade is done.
    /// </summary>
    private bool fadeComplete;

    public UIprocessingPurchasePopup processingPurchasePopup;
    public UIRemoveAdsButton raceTypeRemoveAdsButton;

    public GameObject trackMenuHint;
    public UIRemoveAdsButton removeAdsButton;

    public GarageCamInteraction garageCam;
    public UILabel garage_playerName;
    public UISprite preview_thumb;

    public GameObject DALNENOR_FREECREDITS_POPUP;
    public GameObject DALNENOR_PROSTOCK01_POPUP;
    public GameObject DALNENOR_PROSTOCK02_POPUP;
    public GameObject DALNENOR_FUNNYCAR01_POPUP;

    public GameObject DALNENOR_PROSTOCK01_BANNER;
    public GameObject DALNENOR_PROSTOCK02_BANNER;
    public GameObject DALNENOR_FUNNYCAR01_BANNER;

    public GameObject DALNENOR_car01;
    public GameObject DALNENOR_car02;

    public Texture blackoutTexture;
    public UISprite[] preview_enginePips;
    public UISprite[] preview_superchargerPips;
    public UISprite[] preview_tirePips;
    public Color enginePipActive;
    public Color enginePipInactive;
    public Color SuperchargerPipActive;
    public Color SuperchargerPipInactive;
    public Color tiresPipActive;
    public Color tiresPipInactive;
    public Color pipDisabled;
    public Color pipBlueprinting;
    public UISprite[] enginePips;
    public UISprite[] superchargerPips;
    public UISprite[] tirePips;
    public UILabel enginePrice;
    public UILabel superchargerPrice;
    public UILabel tiresPrice;
    public UISprite upgrades_thumb;
    public GameObject burnoutHint;
    public GameObject freeCreditsBtn;



    public UISprite[] playerHelmets;
    public UIAtlas[] helmetAtlases;
    /// <summary>
    /// refreshBurnoutHint shows the burnout hint once this passes 4, then resets it to 0.
    /// </summary>
    public int badBurnoutCount;
    public GameObject[] garageBadges;
    public GameObject confirmation_okbtn;
    public GameObject confirmation_buycreditsbtn;
    public UILabel confirmation_okbtnlabel;
    public GameObject confirmation_cancelBtn;
    public GameObject confirmation_creditsIcon;
    public UISprite confirmation_thumb;

    public GameObject HUD_top_info;

    public GameObject dalnenorBanner;

    private bool sendingTweet = false;
    private bool sendingFB = false;

    /// <summary>
    /// Must be called once the Manager exists and before other members are used, since it fills m.
    /// Hides the three tutorial overlays, initialises the HUD and ends by opening the main menu.
    /// </summary>
    public void init() {
        tutorial.SetActive(false);
        tutorialB.SetActive(false);
        tutorialC.SetActive(false);

        HUDmenu.Init();
        m = Manager.Instance;
        // Starts true so the first FadeOutToLoading does not wait for a fade that never started.
        fadeComplete =true;

        // The upper banner stays visible only until the free credits offer has been redeemed.
        if (m.freeCreditsOfferRedeemed)
            upperBanner.SetActive(false);
        else
            upperBanner.SetActive(true);	
		
        openMainMenu();
    }

    /// <summary>
    /// Returns to the main menu state. It switches the Manager to menu mode, shuts down any
    /// multiplayer session, hides every panel before showing the main one, and re-enables the class
    /// chooser for the next single-player start. Garage badges are refreshed so they match current
    /// credits.
    /// </summary>
    public void openMainMenu() {
        Manager.Instance.mode = GameMode.menus;
        UIMultiplayerController.Instance.ShutDownMultiplayer();
        HideAllMenus();
        show(mainmenuPanel);
        refreshGarageBadges();
        ShowSelectClassMenu=true;

        dalnenorBanner.SetActive(true);

        // Records the screen view with the analytics service.
        GoogleAnalytics.LogScreen("Main Menu");
    }

	public void leaderboardBTN() {
        GameServices.Instance.ShowLeaderboard();
    }

    public void optionsBTN() {
        initOptionsPanel();
    } 

    /// <summary>
    /// Runs as a coroutine because the garage is built behind the loading screen: fade out, build,
    /// fade in, each awaited in turn.
    /// </summary>
    public void garageBTN() {
        StartCoroutine(garageMenu());
    }
    IEnumerator garageMenu() {
        yield return StartCoroutine(FadeOutToLoading());
        yield return StartCoroutine(initGarage());
        yield return StartCoroutine(FadeIn());
    }


	public void mainmenu_raceBTN() {
		OpenChooseRaceTypeMenu();
		hide(mainmenuPanel);
	}

    /// <summary>
    /// Single-player entry point. Either shows the class chooser with fresh button states, or, when
    /// ShowSelectClassMenu is false after the garage race button, goes straight to a race in
    /// m.currentClass.
    /// </summary>
    public void RaceOrClassSelector() {
        if (ShowSelectClassMenu) {
            HideAllMenus();
            show(chooseClassPanel);
            refreshClassButtons();
        } else {
            StartCoroutine(beginRaceWithClass(m.currentClass));
        }
    }

    /// <summary>
    /// Single-player race start. Ads are turned off first when removal was bought, and the class is
    /// stored so later Manager lookups use it. Behind the loading screen, old vehicles are
    /// destroyed and a 0.1 second wait lets Unity finish the deferred destruction before the track
    /// and new cars are spawned. The tutorial overlay appears only when the help option is on and
    /// no network session is connected.
    /// </summary>
    public IEnumerator beginRaceWithClass(int newClassID) {
        Manager.Instance.mode = GameMode.singleplayer;

        DeactivateAdsIfPurchased();

        m.currentClass = newClassID;

        //spawn stage
        yield return StartCoroutine(FadeOutToLoading());
        m.DestroyAllVehicles();
        yield return new WaitForSeconds(0.1f);
        
        HideAllMenus();
        HUDmenu.ShowSinglePlayer();
        m.spawnTrack(newClassID, false);

        // Single player always places the local car in the right lane; showEndRaceUI plays the
        // level-up cash sound from the right lane's result.
        m.localPlayerLaneId = (int)MultiplayerLaneId.Right;

	    yield return StartCoroutine(m.SetupSinglePlayer());

        //put camera at race start
        _camController.activateDrivingCamera();
        if (m.tutorial && !PhotonNetwork.connected) {
            show(tutorial);
        }
        //drop fade screen
        yield return StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Multiplayer race start. The track is picked from the higher of the two players' class
    /// indices while m.currentClass keeps the local class; for example local class 2 and challenger
    /// class 5 give track 5. The lobby is closed and the multiplayer HUD shown behind the loading
    /// screen. Here the track spawns before old vehicles are destroyed, and the opponent reference
    /// is cleared so setup starts fresh. The camera intro runs before fading back in.
    /// </summary>
    public IEnumerator BeginMultiplayerRace(PlayerInfo localPlayerInfo, MultiplayerOpponentInfo challengerInfo, int localPlayerLane, int challengerLane) {
        Debug.Log("[BeginMultiplayerRace] local lane = " + localPlayerLane + ", challenger lane = " + challengerLane);
        Manager.Instance.mode = GameMode.multiplayer;
        DeactivateAdsIfPurchased();
        int chosenTrackId = Mathf.Max(localPlayerInfo.selectedClassIndex, challengerInfo.selectedClassIndex);
        m.currentClass = localPlayerInfo.selectedClassIndex;  // hack, show proper track
        
        yield return StartCoroutine(FadeOutToLoading());
        HideAllMenus();
        multiplayerController.lobbyMenu.Close();
        HUDmenu.ShowMultiplayer();

        m.spawnTrack(chosenTrackId, true);
        m.opponent = null;

        m.DestroyAllVehicles();
        yield return new WaitForSeconds(0.1f);
        
	    yield return StartCoroutine(m.SetupMultiplayer(localPlayerInfo, challengerInfo, localPlayerLane, challengerLane));

        _camController.DoMultiplayerCamIntro();
        yield return StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Hides the advertising panel only when the player owns the remove-ads purchase.
    /// </summary>
    private void DeactivateAdsIfPurchased() {
        if (m.removeAdsPurchased) {
            deactivateAdvertising();
        }
    }

    public void OpenChooseRaceTypeMenu() {
        HideAllMenus();
        show(chooseRaceTypePanel);
    }
    
    /// <summary>
    /// Back from the race type chooser to the main menu.
    /// </summary>
    public void raceType_BackBTN() {
        hide(chooseRaceTypePanel);
        openMainMenu();
	}
	
    public void raceType_chooseSinglePlayerBTN() {
        RaceOrClassSelector();
    }

    /// <summary>
    /// Hands multiplayer entry to the multiplayer controller, which shows its own lobby.
    /// </summary>
    public void raceType_chooseMultiPlayerBTN() {
        multiplayerController.InitMultiplayer();
    }

    public void chooseClassBackBTN() {
        OpenChooseRaceTypeMenu();
    }

    /// <summary>
    /// Class buttons 00 to 06 map one to one onto class indices 0 to 6.
    /// </summary>
    public void chooseClass00BTN() {
        loadClass(0);
    }

    public void chooseClass01BTN() {
        loadClass(1);
    }

    public void chooseClass02BTN() {
        loadClass(2);
    }

    public void chooseClass03BTN() {
        loadClass(3);
    }

    public void chooseClass04BTN() {
        loadClass(4);
    }

    public void chooseClass05BTN() {
        loadClass(5);
    }

    public void chooseClass06BTN() {
        loadClass(6);
    }

    /// <summary>
    /// The 07 button opens an external store page instead of loading a class.
    /// </summary>
    public void chooseClass07BTN() {
        DragsterMayhemAdvert();
    }

    /// <summary>
    /// The 08 button loads class index 7, so from here on button numbers run one ahead of class
    /// indices.
    /// </summary>
    public void chooseClass08BTN() {
        loadClass(7);
    }

    /// <summary>
    /// The remove-ads purchase runs in the Manager as a coroutine.
    /// </summary>
    public void removeAdsBTN() {
        StartCoroutine(m.purchaseRemoveAds());
    }

    /// <summary>
    /// A purchased class starts a race directly; an unpurchased one goes through the Manager's
    /// class purchase flow. newClassID must be a valid index into m.classes.
    /// </summary>
    public void loadClass(int newClassID) {
        if (m.classes[newClassID].purchased) {
            StartCoroutine(beginRaceWithClass(newClassID));
        } else {
            StartCoroutine(m.purchaseRacingClass(newClassID));
        }
    }

    /// <summary>
    /// Returns the camera to the main menu view via SendMessage and saves preferences with a label
    /// naming this button.
    /// </summary>
    public void storeSeriesBackBTN () {
        _camController.SendMessage("activateMainMenuCamera");
        m.savePrefs("choose class back button");
    }

    /// <summary>
    /// Rebuilds every class button from Manager data, so classButtons needs at least as many
    /// entries as m.classes. Each button gets its price and affordability first. Unlocked classes
    /// then show the previous class's level against the level needed, and locked ones show the
    /// locked state. Purchased classes are handled last so their own level and purchased state
    /// override the available view. Stored levels are zero-based, hence the +1: a stored level of 3
    /// shows as 4.
    /// </summary>
    public void refreshClassButtons() {
        for (int n=0; n<m.classes.Length; n++) {
            int price = m.classes[n].price;
            bool canAfford = m.CanAfford(price);
            bool purchased = m.classes[n].purchased;
            bool unlocked = m.classes[n].unlocked;
            int level = m.classes[n].level + 1;
            int levelRequired = m.classes[n].levelRequiredToUnlock;

            // Class 0 has no predecessor, so its progress display uses 0.
            int prevClassLevel = 0;
            if (n > 0)
                prevClassLevel = m.classes[n-1].level + 1;

            classButtons[n].setPrice(price, canAfford);

            if (unlocked) {
                classButtons[n].setLevelWhileAvailable(prevClassLevel, levelRequired);
                classButtons[n].setAvailable();
            }
            else
                classButtons[n].setLocked();

            if (purchased) {
                classButtons[n].setLevelWhilePurchased(level);
                classButtons[n].setPurchased();
            }
        }

        // The remove-ads button on the same screen is configured with its own price and
        // affordability.
        removeAdsButton.Setup(
            m.removeAdsPurchased, 
            m.removeAdsPrice, 
            m.CanAfford(m.removeAdsPrice));
    }


    /// <summary>
    /// Opens an external store page in the system browser.
    /// </summary>
    public void DragsterMayhemAdvert() {
        Application.OpenURL("http://itunes.apple.com/app/dragster-mayhem-top-fuel-simulator/id432278570");
    }

    /// <summary>
    /// Called after a level-up; announces and grants the class after m.currentClass, and does
    /// nothing when the current class is the last one. Example: current class 2 at stored level 4
    /// shows "reaching level 5", marks class 3 purchased, unlocks class 4 if it exists, then saves.
    /// The popup has no cancel button, so OK is centred and the class thumbnail is shown.
    /// </summary>
    public void unlockNextClassPopup() {
        int levelnumber = m.classes[m.currentClass].level +1;
        int newclass = m.currentClass +1;

        if(newclass >= m.classes.Length) {
            return;
        }


        string classname =  m.classes[newclass].name;

        confirmation_textline[0].text = "NEW CLASS UNLOCKED!";
        confirmation_textline[1].text = "Congratulations on reaching level "+levelnumber.ToString()+"! \n"+classname+" unlocked!";

        // The price line is blanked with a space, as no cost applies to this popup.
        confirmation_textline[2].text = " ";

        showConfirmationPopup(false);
        hide(confirmation_buycreditsbtn);
        show(confirmation_okbtn);
        
        confirmation_okbtnlabel.color = Color.white;
        show(confirmation_thumb.gameObject);
        // The sprite name is built from the class name, so the atlas needs a "class thumb <name>"
        // sprite for each class.
        confirmation_thumb.spriteName = "class thumb "+classname;

        m.classes[newclass].purchased = true;
        if(newclass < m.classes.Length-1)
            m.classes[newclass+1].unlocked = true;

        m.savePrefs(  "auto unlock class via level" );
    }


    public void garage_backBTN() {
        StartCoroutine(garage_back());
    }

    /// <summary>
    /// Leaving the garage for the menu. The browsed class and car become the current selection only
    /// when both are purchased; otherwise the garage selection is reset to the Manager's current
    /// class and its car, so nothing unowned is committed. The menu is opened and the garage torn
    /// down behind the loading screen.
    /// </summary>
    public IEnumerator garage_back() {
        bool carPurchased = m.classes[garageClass].cars[garageCarID].purchased;
        bool classPurchased = m.classes[garageClass].purchased;

        if(classPurchased && carPurchased) {
            m.classes[garageClass].carID = garageCarID;
            m.currentClass = garageClass;
        } else {
            garageClass = m.currentClass;
            garageCarID = m.classes[garageClass].carID;
        }

        yield return StartCoroutine(FadeOutToLoading());
        openMainMenu();
        exitGarage();
        yield return StartCoroutine(FadeIn());
    }

    public void garage_raceBTN() {
        StartCoroutine(garage_race());
    }

    /// <summary>
    /// Same commit rule as garage_back, but the race type chooser opens afterwards.
    /// ShowSelectClassMenu is cleared so choosing single player races the committed class without
    /// asking again.
    /// </summary>
    IEnumerator garage_race() {
        bool carPurchased = m.classes[garageClass].cars[garageCarID].purchased;
        bool classPurchased = m.classes[garageClass].purchased;

        if(classPurchased && carPurchased) {
            m.classes[garageClass].carID = garageCarID;
            m.currentClass = garageClass;
        } else {
            garageClass = m.currentClass;
            garageCarID = m.classes[garageClass].carID;
        }

        ShowSelectClassMenu = false;

        yield return StartCoroutine(FadeOutToLoading());
        OpenChooseRaceTypeMenu();
        exitGarage();
        yield return StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Builds the garage. It shuts multiplayer down, starts browsing from the current class and its
    /// chosen car, and waits on the Manager's garage spawn. Then it sets the player's helmet, moves
    /// both cameras, swaps panels and draws the car through refreshGarage. garageClass must be set
    /// before refreshGarage, which reads that class's car selection and respawns the display car.
    /// </summary>
    public IEnumerator initGarage() {
        UIMultiplayerController.Instance.ShutDownMultiplayer();

        garage = true;

        garageClass = m.currentClass;
        garageCarID = m.classes[garageClass].carID;

        yield return m.spawnGarage();

        refreshPlayerHelmet(m.player.helmetID);

        garageCam.pushCam(3.0f);

        _camController.SendMessage("gotoStoreCam", 4);
        
        HideAllMenus();

        show(garagePanel);
        refreshGarage();


		// The banner ad is removed while in the garage unless ads were bought off; exitGarage
		// shows it again under the same condition.
		if(!m.removeAdsPurchased)
            BannerAds.DestroyBannerAd();

		// Once the free credits offer is redeemed, the advertising panel is shown and the upper
		// banner hidden.
		if(m.freeCreditsOfferRedeemed) {
            advertisingPanel.SetActive(true);
            upperBanner.SetActive(false);
        }

        // All three DALNENOR banners start hidden; garage_carButton shows one for specific car
        // slots.
        DALNENOR_PROSTOCK01_BANNER.SetActive(false);
        DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        DALNENOR_FUNNYCAR01_BANNER.SetActive(false);
    }

    /// <summary>
    /// Tears the garage down: despawns its environment and display car, rebuilds the menu scene,
    /// restores the menu camera, hides the panel and saves. Callers commit or revert the garage
    /// selection before this, as garage_back and garage_race do.
    /// </summary>
    public void exitGarage() {
        garage = false;

        m.despawnGarage();
        despawnGarageVehicle();
        m.SetupMenuScene();

        _camController.SendMessage("activateMainMenuCamera");

        hide(garagePanel);

        m.savePrefs("exitGarage");

        // Restores the banner ad hidden by initGarage, unless ads were bought off.
        if(!m.removeAdsPurchased)
            BannerAds.ShowBannerAd();
    }

    /// <summary>
    /// Car slot buttons 0 to 5 map directly onto car indices in the browsed class.
    /// </summary>
    public void car0BTN() {
        garage_carButton(0);
    }

    public void car1BTN() {
        garage_carButton(1);
    }

    public void car2BTN() {
        garage_carButton(2);
    }

    public void car3BTN() {
        garage_carButton(3);
    }

    public void car4BTN() {
        garage_carButton(4);
    }

    public void car5BTN() {
        garage_carButton(5);
    }

    /// <summary>
    /// Handles a tap on a car slot. A first tap selects the car: buttons are refreshed, stat bars
    /// redrawn and the slot marked selected, with an upgrade or buy state where it applies. A
    /// second tap on the already selected slot acts: it buys the car when the class is owned and
    /// the car is not, or opens upgrades when both are owned and upgrades remain. Either way the
    /// display car is respawned, and the upgrade button is enabled only for an owned car with
    /// upgrades left.
    /// </summary>
    public void garage_carButton(int buttonID) {

        garageCarID = buttonID;
        bool purchased = m.classes[garageClass].cars[garageCarID].purchased;
        // Read before the buttons are refreshed, so it tells whether this slot was already
        // selected before the tap.
        bool alreadySelected = garage_carButtons[garageCarID].isSelected();
        bool classPurchased = m.classes[garageClass].purchased;

        // The helmet follows the tapped car's own helmet id, not the player's.
        int helmetID = m.classes[garageClass].cars[garageCarID].helmetID;
        refreshPlayerHelmet(helmetID);



        // DALNENOR banners appear only for unowned cars in an owned class. Slot 1 of class 2 shows
        // one whenever that holds. Slot 2 of class 2 and slot 1 of class 6 show one only while
        // neither the free credits nor the free car offer is redeemed. Any other case hides all
        // three.
        if (garageCarID == 1 && garageClass == 2 && !purchased && classPurchased) {
            DALNENOR_PROSTOCK01_BANNER.SetActive(true);
            DALNENOR_PROSTOCK02_BANNER.SetActive(false);
            DALNENOR_FUNNYCAR01_BANNER.SetActive(false);
        }
        else if (garageCarID == 2 && garageClass == 2 && !purchased && classPurchased && !m.freeCreditsOfferRedeemed && !m.freeCarOfferRedeemed) {
                DALNENOR_PROSTOCK02_BANNER.SetActive(true);
                DALNENOR_PROSTOCK01_BANNER.SetActive(false);
                DALNENOR_FUNNYCAR01_BANNER.SetActive(false);
        }
        else if (garageCarID == 1 && garageClass == 6 && !purchased && classPurchased && !m.freeCreditsOfferRedeemed && !m.freeCarOfferRedeemed) {
                DALNENOR_FUNNYCAR01_BANNER.SetActive(true);
                DALNENOR_PROSTOCK01_BANNER.SetActive(false);
                DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        }
        else {
            DALNENOR_FUNNYCAR01_BANNER.SetActive(false);
            DALNENOR_PROSTOCK01_BANNER.SetActive(false);
            DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        }

        if(alreadySelected) {
            if (!purchased && classPurchased) {
                buyCar();
            }
            if (purchased && classPurchased && !isMaxedUpgrades())
                upgrades_open();
        }
        else {
            //NOT YET SELECTED
            garage_refreshCarButtons();
            refreshStatbars();
            garage_carButtons[garageCarID].setSelected();

            if (classPurchased && purchased && !isMaxedUpgrades()) {
                garage_carButtons[garageCarID].setUpgrade();
            }

            if (classPurchased && !purchased) {
                garage_carButtons[garageCarID].setBuy();
            }
        }
        

        // The old display car is destroyed and the tapped one spawned before garage_refreshClass,
        // which silhouettes the new spawn when the class is not owned.
        despawnGarageVehicle();
        spawnGarageVehicle();
        garage_refreshClass();

        if (purchased && classPurchased && !isMaxedUpgrades())
            enableUpgradeBtn();
        else
            disableUpgradeBtn();
    }

    public void dalnenorBanner_freeCredits() {
    }

    /// <summary>
    /// Buys the car selected in the garage, which is the slot the banner was shown for.
    /// </summary>
    public void dalnenorBanner_prostock01() {
        buyCar();
    }

    public void dalnenorBanner_prostock02() {
        buyCar();
    }

    public void dalnenorBanner_funnycar01() {
        buyCar();
    }

    public void dalnenorPopup_freeCredits_join() {
    }

    public void dalnenorPopup_freeCredits_cancel() {
    }

    public void dalnenorPopup_prostock01_buy() {
    }
	
    public void dalnenorPopup_prostock01_join() {
    } 
    
    public void dalnenorPopup_prostock01_cancel() {
    }


    public void dalnenorPopup_prostock02_buy() {
    }
	
    public void dalnenorPopup_prostock02_join() {
    } 
    
    public void dalnenorPopup_prostock02_cancel() {
    }


    public void dalnenorPopup_funnycar01_buy() {
    }
	
    public void dalnenorPopup_funnycar01_join() {
    } 
    
    public void dalnenorPopup_funnycar01_cancel() {
    }


    /// <summary>
    /// True only when the engine, supercharger and tire levels have each reached their pip maximum
    /// for the selected garage car; any part below its maximum gives false. Example: maxima 5, 5
    /// and 3 with levels 5, 5 and 2 return false.
    /// </summary>
    public bool isMaxedUpgrades() {
        int engineLevel = m.classes[garageClass].cars[garageCarID].engineLevel;
        int superchargerLevel = m.classes[garageClass].cars[garageCarID].superchargerLevel;
        int tireLevel = m.classes[garageClass].cars[garageCarID].tireLevel;
        int maxPipsEngine = m.classes[garageClass].cars[garageCarID].maxPipsEngine;
        int maxPipsSupercharger = m.classes[garageClass].cars[garageCarID].maxPipsSupercharger;
        int maxPipsTire = m.classes[garageClass].cars[garageCarID].maxPipsTire;

        bool engineIsMaxed = true;
        bool superchargerIsMaxed = true;
        bool tireIsMaxed = true;

        if (engineLevel < maxPipsEngine)
            engineIsMaxed = false;
        if (superchargerLevel < maxPipsSupercharger)
            superchargerIsMaxed = false;
        if (tireLevel < maxPipsTire)
            tireIsMaxed = false;
        if (engineIsMaxed && superchargerIsMaxed && tireIsMaxed)
            return true;
        return false;
    }

    /// <summary>
    /// Steps to the next class, wrapping from the last index back to 0; with 8 classes, 7 goes to
    /// 0. Banners are hidden and the player's helmet restored before refreshGarage respawns the
    /// car. Unused assets are then released to free what the previous class loaded from Resources.
    /// </summary>
    public void garage_nextClass () {
        bool purchased = m.classes[garageClass].cars[garageCarID].purchased;
        bool classPurchased = m.classes[garageClass].purchased;
        
        DALNENOR_PROSTOCK01_BANNER.SetActive(false);
        DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        DALNENOR_FUNNYCAR01_BANNER.SetActive(false);

        refreshPlayerHelmet(m.player.helmetID);

        int nextclass = garageClass + 1;
        int length = m.classes.Length;
        if (nextclass == length)
            nextclass = 0;
        garageClass = nextclass;

        refreshGarage();
        m.savePrefs("next class");

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Steps to the previous class, wrapping from 0 to the last index; otherwise it mirrors
    /// garage_nextClass.
    /// </summary>
    public void garage_prevClass () {
        bool purchased = m.classes[garageClass].cars[garageCarID].purchased;
        bool classPurchased = m.classes[garageClass].purchased;
        
        DALNENOR_PROSTOCK01_BANNER.SetActive(false);
        DALNENOR_PROSTOCK02_BANNER.SetActive(false);
        DALNENOR_FUNNYCAR01_BANNER.SetActive(false);

        refreshPlayerHelmet(m.player.helmetID);

        int nextclass = garageClass - 1;
        int length = m.classes.Length;
        if (nextclass < 0)
            nextclass = length-1;
        garageClass = nextclass;

        refreshGarage();
        m.savePrefs("prev class");

        Resources.UnloadUnusedAssets();

    }


    /// <summary>
    /// Redraws the garage for garageClass. It selects the class's stored car, refreshes buttons and
    /// stat bars, respawns the display car, applies the class paintwork and refreshes the class
    /// header. DALNENOR car objects show for class 2 (both) and class 6 (the first only).
    /// </summary>
    public void refreshGarage() {
        garageCarID = m.classes[garageClass].carID;

        garage_refreshCarButtons();
        refreshStatbars();

        despawnGarageVehicle();
        spawnGarageVehicle();

        m.garageController.initPaintwork(garageClass);

        garage_refreshClass();

        if (garageClass == 2) {
            DALNENOR_car01.SetActive(true);
            DALNENOR_car02.SetActive(true);
        }
        else if (garageClass == 6) {
            DALNENOR_car01.SetActive(true);
            DALNENOR_car02.SetActive(false);
        }
        else {
            DALNENOR_car01.SetActive(false);
            DALNENOR_car02.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the class name and, for an unowned class, the locked overlay with a darkened display
    /// car. The spawned car must already exist, so both callers run this after spawnGarageVehicle.
    /// </summary>
    public void garage_refreshClass() {
        bool classPurchased = m.classes[garageClass].purchased;

        string className = m.classes[garageClass].name.ToUpper();
        string nextClassLevel = (m.classes[garageClass].level + 1).ToString();
        
        garage_className.text = className;

        if (classPurchased) {
            hide(garage_lockedClass);
        }
        else {
            show(garage_lockedClass);
            silhouetteCar();
        }

        m.garageController.loadLevel(garageClass);
    }

    /// <summary>
    /// Turns the display car into a black silhouette by switching every material on every child
    /// renderer to an unlit shader with blackoutTexture, then resets the car's shadow.
    /// Renderer.materials returns per-renderer material instances, so the shared material assets
    /// are left as they were.
    /// </summary>
    public void silhouetteCar() {
        foreach (Renderer r in garageCar.spawn.GetComponentsInChildren<Renderer>()) {
            foreach (Material mat in r.materials) {
                mat.shader = Shader.Find("Unlit/Texture");
                mat.mainTexture = blackoutTexture;
            }
        }
        garageCar.controller.resetShadow();
    }

    /// <summary>
    /// Two passes over the car buttons. The first clears selection and sets each price. The second
    /// sets thumbnails and state: in an owned class each slot shows its car thumbnail, for example
    /// slot 3 uses "thumb " + class name + " 03", and is purchased or available; in an unowned
    /// class every slot shows the class silhouette with no price. The selected car is marked last,
    /// with no price when fully upgraded or the upgrade state otherwise. The class's cars array
    /// needs at least as many entries as garage_carButtons.
    /// </summary>
    public void garage_refreshCarButtons() {
        bool purchased = false;
        int price;
        bool canAfford;

        bool classPurchased = false;
        for (int n = 0; n < garage_carButtons.Length; n++) {
            price = m.classes[garageClass].cars[n].price;
            canAfford = m.CanAfford(price);

            garage_carButtons[n].setUnselected();
            garage_carButtons[n].setPrice(price, canAfford);
        }

        for (int n = 0; n < garage_carButtons.Length; n++) {
            purchased = m.classes[garageClass].cars[n].purchased;
            price = m.classes[garageClass].cars[n].price;
            canAfford = m.CanAfford(price);
            classPurchased = m.classes[garageClass].purchased;

            if (classPurchased) {
                garage_carButtons[n].thumb.spriteName = "thumb " + m.classes[garageClass].name + " 0" + n.ToString();
                garage_carButtons[n].setPrice(price, canAfford);

                if (purchased) {
                    garage_carButtons[n].setPurchased();
                } else {
                    garage_carButtons[n].setAvailable();
                }
            }
            else {
                garage_carButtons[n].thumb.spriteName = "thumb " + m.classes[garageClass].name + " silhouette";
                garage_carButtons[n].setPrice(0, false);
                garage_carButtons[n].setAvailable();
            }
        }

        // classPurchased holds the last loop value, which is the same for every slot since all
        // belong to garageClass.
        if (classPurchased) {
            preview_thumb.spriteName ="thumb " + m.classes[garageClass].name + " 0" + garageCarID.ToString();
            garage_carButtons[garageCarID].setSelected();
            
            if (isMaxedUpgrades()) {
                garage_carButtons[garageCarID].setPrice(0, false);
            } else {
                garage_carButtons[garageCarID].setUpgrade();
                enableUpgradeBtn();
            }
        }
        else {
            preview_thumb.spriteName ="thumb " + m.classes[garageClass].name + " silhouette";
            disableUpgradeBtn();
        }
    }

    /// <summary>
    /// Redraws the preview pips in three layers, each overwriting the last: all pips disabled, then
    /// indices 0 to the maximum inactive, then indices 0 to the current level active. Both bounds
    /// are inclusive, so a maximum of 4 at level 1 gives five inactive pips, two of them lit. Each
    /// pip array needs more entries than the largest maximum or level.
    /// </summary>
    public void refreshStatbars() {
        int n;

        int engineLevel = m.classes[garageClass].cars[garageCarID].engineLevel;
        int superchargerLevel = m.classes[garageClass].cars[garageCarID].superchargerLevel;
        int tireLevel = m.classes[garageClass].cars[garageCarID].tireLevel;
        int maxPipsEngine = m.classes[garageClass].cars[garageCarID].maxPipsEngine;
        int maxPipsSupercharger = m.classes[garageClass].cars[garageCarID].maxPipsSupercharger;
        int maxPipsTire = m.classes[garageClass].cars[garageCarID].maxPipsTire;

        garage_playerName.text = getPlayername();
        
        for (n = 0; n < preview_enginePips.Length; n++) {
            preview_enginePips[n].color = pipDisabled;
        }

        for (n = 0; n < preview_superchargerPips.Length; n++) {
            preview_superchargerPips[n].color = pipDisabled;
        }

        for (n = 0; n < preview_tirePips.Length; n++) {
            preview_tirePips[n].color = pipDisabled;
        }

        for (n = 0; n <= maxPipsEngine; n++) {
            preview_enginePips[n].color = enginePipInactive;
        }

        for (n = 0; n <= maxPipsSupercharger; n++) {
            preview_superchargerPips[n].color = SuperchargerPipInactive;
        }

        for (n = 0; n <= maxPipsTire; n++) {
            preview_tirePips[n].color = tiresPipInactive;
        }

        for (n = 0; n <= engineLevel; n++) {
            preview_enginePips[n].color = enginePipActive;
        }

        for (n = 0; n <= superchargerLevel; n++) {
            preview_superchargerPips[n].color = SuperchargerPipActive;
        }

        for (n = 0; n <= tireLevel; n++) {
            preview_tirePips[n].color = tiresPipActive;
        }
    }

    /// <summary>
    /// The Manager runs the car purchase for the garage's class and slot; successfulCarPurchase
    /// updates the buttons afterwards.
    /// </summary>
    public void buyCar() {
        StartCoroutine(m.purchaseCar(garageClass, garageCarID));
    }

    /// <summary>
    /// Updates the garage after a car is bought. It hides the DALNENOR banner tied to that slot, if
    /// any, and marks the slot purchased and selected. It then offers upgrades, or shows no price
    /// when the car is already maxed.
    /// </summary>
    public void successfulCarPurchase() {
        if (garageCarID == 1 && garageClass == 2) {
            hide(DALNENOR_PROSTOCK01_BANNER);
        }
        else if (garageCarID == 2 && garageClass == 2) {
            hide(DALNENOR_PROSTOCK02_BANNER);
        }
        else if (garageCarID == 1 && garageClass == 6) {
            hide(DALNENOR_FUNNYCAR01_BANNER);
        }
        garage_carButtons[garageCarID].setPurchased();
        garage_carButtons[garageCarID].setSelected();
        
        if (!isMaxedUpgrades()) {
            garage_carButtons[garageCarID].setUpgrade();
            enableUpgradeBtn();
        }
        else {
            garage_carButtons[garageCarID].setPrice(0, false);
        }
    }

    /// <summary>
    /// Dims the upgrade button text to half alpha and disables the parent's collider so taps no
    /// longer reach the button.
    /// </summary>
    public void disableUpgradeBtn() {
        upgrades_btntext.color = SetAlpha(upgrades_btntext.color, 0.5f);
        upgrades_btntext.transform.parent.collider.enabled = false;
    }

    /// <summary>
    /// Restores full alpha and re-enables the parent's collider.
    /// </summary>
    public void enableUpgradeBtn() {
        upgrades_btntext.color = SetAlpha(upgrades_btntext.color, 1f);
        upgrades_btntext.transform.parent.collider.enabled = true;
    }

    /// <summary>
    /// Spawns the display car for garageClass and garageCarID from Resources. Prefab, livery and
    /// glass paths join the class name, a kind and a two-digit id; prefabID 4 gives "&lt;class
    /// name&gt; CAR04". A missing livery or glass texture is only logged and passed on as null. The
    /// VehicleEnginePlayer is disabled and the rigidbody made kinematic, so the car stays still in
    /// the showroom. The ground shadow is reparented onto the car.
    /// </summary>
    public void spawnGarageVehicle() {
        garageCar = m.classes[garageClass].cars[garageCarID];

        //spawn the car
        Vector3 pos = m.garageVehicleSpawnpoint.position;
        Quaternion rot = m.garageVehicleSpawnpoint.rotation;
        string className = m.classes[garageClass].name;
        string prefabPath = className + " CAR" + garageCar.prefabID.ToString("00");
        GameObject prefab = Resources.Load(prefabPath) as GameObject;
        garageCar.spawn = Instantiate(prefab, pos, rot) as GameObject;
        garageCar.spawn.name = "**spawn** "+prefab.name;
        garageCar.controller = garageCar.spawn.GetComponent<VehicleEnginePlayer>();
        garageCar.controller.Init();

        //paint the car
        int liveryID = garageCar.liveryID;
        string livPath = className + " LIVERY"+ liveryID.ToString("00");
        Texture liv = Resources.Load(livPath) as Texture;
        if (liv == null) {
            Debug.Log("WARNING garge car livery "+livPath+" was not found.");  
        }

        int glassLiveryID = garageCar.windowLiveryID;
        string glassPath = className + " GLASS" + glassLiveryID.ToString("00");
        Texture glassLiv = Resources.Load(glassPath) as Texture;
        if (glassLiv == null) {
            Debug.Log("WARNING player window livery "+ glassPath +" was not found.");  
        }

        garageCar.controller.initPaintwork(garageCar.shader, liv, garageCar.glassShader, glassLiv);    

        garageCar.controller.SwitchMeshType(garageCar.mesh);

        garageCar.controller.setupFlames();


        garageCar.controller.groundShadow.transform.parent = garageCar.spawn.transform;

        garageCar.controller.enabled = false;
                
        garageCar.spawn.rigidbody.isKinematic = true;
    }

    /// <summary>
    /// Destroys the display car if one exists. Unity applies Destroy at the end of the frame, and a
    /// destroyed object then compares equal to null.
    /// </summary>
    public void despawnGarageVehicle() {
        if (garageCar.spawn != null) {
            Destroy(garageCar.spawn);
        }
    }

    /// <summary>
    /// Fills the upgrades panel with the next-step price of each part, the car thumbnail and the
    /// pips. Later pip loops overwrite earlier ones: disabled, inactive up to the maximum,
    /// blueprint colour up to the maximum when blueprinting was bought, and active up to the
    /// current level. The bounds are inclusive, so pip 0 is lit even at level 0.
    /// </summary>
    public void refreshUpgradesPanel() {
        // "N0" formats with the current culture's group separator and no decimals, so 12500 shows
        // as "12,500" in an English culture.
        enginePrice.text = getEnginePrice().ToString("N0");
        superchargerPrice.text = getSuperchargerPrice().ToString("N0");
        tiresPrice.text = getTirePrice().ToString("N0");

        int n;

        int engineLevel = m.classes[garageClass].cars[garageCarID].engineLevel;
        int superchargerLevel = m.classes[garageClass].cars[garageCarID].superchargerLevel;
        int tireLevel = m.classes[garageClass].cars[garageCarID].tireLevel;
        int maxPipsEngine = m.classes[garageClass].cars[garageCarID].maxPipsEngine;
        int maxPipsSupercharger = m.classes[garageClass].cars[garageCarID].maxPipsSupercharger;
        int maxPipsTire = m.classes[garageClass].cars[garageCarID].maxPipsTire;
        bool blueprintPurchased = m.classes[garageClass].cars[garageCarID].blueprintPurchased;
        string className = m.classes[garageClass].name.ToUpper();
        string carName = m.classes[garageClass].cars[garageCarID].name.ToUpper();
        string classLevel = (m.classes[garageClass].level + 1).ToString();

        upgrades_thumb.spriteName = "thumb " + m.classes[garageClass].name + " 0" + garageCarID.ToString();
        
        for (n = 0; n < enginePips.Length; n++) {
            enginePips[n].color = pipDisabled;
        }

        for (n = 0; n < superchargerPips.Length; n++) {
            superchargerPips[n].color = pipDisabled;
        }

        for (n = 0; n < tirePips.Length; n++) {
            tirePips[n].color = pipDisabled;
        }

        for (n = 0; n <= maxPipsEngine; n++) {
            enginePips[n].color = enginePipInactive;
        }

        for (n = 0; n <= maxPipsSupercharger; n++) {
            superchargerPips[n].color = SuperchargerPipInactive;
        }

        for (n = 0; n <= maxPipsTire; n++) {
            tirePips[n].color = tiresPipInactive;
        }

        if (blueprintPurchased) {
            for (n = 0; n <= maxPipsEngine; n++) {
                enginePips[n].color = pipBlueprinting;
            }

            for (n = 0; n <= maxPipsSupercharger; n++) {
                superchargerPips[n].color = pipBlueprinting;
            }

            for (n = 0; n <= maxPipsTire; n++) {
                tirePips[n].color = pipBlueprinting;
            }
        }

        for (n = 0; n <= engineLevel; n++) {
            enginePips[n].color = enginePipActive;
        }

        for (n = 0; n <= superchargerLevel; n++) {
            superchargerPips[n].color = SuperchargerPipActive;
        }

        for (n = 0; n <= tireLevel; n++) {
            tirePips[n].color = tiresPipActive;
        }
    }

    /// <summary>
    /// Shows the upgrades panel with current data and plays its open tweens forward.
    /// </summary>
    public void upgrades_open() {
        show(upgradesPanel);
        refreshUpgradesPanel();
        
        upgrades_box.Play(true);
        upgrades_bg.Play(true);
    }

    /// <summary>
    /// Only redraws the garage stat pips, so they reflect any upgrades just bought.
    /// </summary>
    public void upgrades_close() {
        refreshStatbars();
    }

    /// <summary>
    /// Buys one engine step for the selected garage car. The price is taken at the current level
    /// before the increment, so the player pays for the step being bought. A maxed part stops with
    /// a log message. An unaffordable one starts the not-enough-credits popup and ends without
    /// waiting for it. On success the level rises, the panel is redrawn and the charge goes to the
    /// Manager.
    /// </summary>
    public IEnumerator buyEngineUpgrade() {

        int price = (int)getEnginePrice();
        float level = m.classes[garageClass].cars[garageCarID].engineLevel;
        int maxLevel = m.classes[garageClass].cars[garageCarID].maxPipsEngine;
        bool canAfford = m.CanAfford(price);

        if (level >= maxLevel) {
            Debug.Log("Engine upgrades maxed out!");
            yield break;
        }

        if (!canAfford) {
            StartCoroutine(waitForNotEnoughCreditsPopup());
            yield break;
        }

        m.classes[garageClass].cars[garageCarID].engineLevel++;
        refreshUpgradesPanel();
        m.successfulPurchase(price);
    }

    /// <summary>
    /// Same flow as buyEngineUpgrade, for the supercharger level and its maximum.
    /// </summary>
    public IEnumerator buySuperchargerUpgrade() {

        int price = (int)getSuperchargerPrice();
        float level = m.classes[garageClass].cars[garageCarID].superchargerLevel;
        int maxLevel = m.classes[garageClass].cars[garageCarID].maxPipsSupercharger;
        bool canAfford = m.CanAfford(price);

        if (level >= maxLevel) {
            Debug.Log("Supercharger upgrades maxed out!");
            yield break;
        }

        if (!canAfford) {
            StartCoroutine(waitForNotEnoughCreditsPopup());
            yield break;
        }

        m.classes[garageClass].cars[garageCarID].superchargerLevel++;
        refreshUpgradesPanel();
        m.successfulPurchase(price);
    }

    /// <summary>
    /// Same flow as buyEngineUpgrade, for the tire level and its maximum.
    /// </summary>
    public IEnumerator buyTireUpgrade() {

        int price = (int)getTirePrice();
        float level = m.classes[garageClass].cars[garageCarID].tireLevel;
        int maxLevel = m.classes[garageClass].cars[garageCarID].maxPipsTire;
        bool canAfford = m.CanAfford(price);

        if (level >= maxLevel) {
            Debug.Log("Tire upgrades maxed out!");
            yield break;
        }

        if (!canAfford) {
            StartCoroutine(waitForNotEnoughCreditsPopup());
            yield break;
        }

        m.classes[garageClass].cars[garageCarID].tireLevel++;
        refreshUpgradesPanel();
        m.successfulPurchase(price);
    }

    /// <summary>
    /// Next engine step price: base + increase × level × delta, rounded to tens. Example: base
    /// 1000, increase 2, delta 150 at level 3 gives 1000 + 900 = 1900. All three parts share the
    /// base and factors, so parts at equal levels cost the same.
    /// </summary>
    public float getEnginePrice() {
        float level = m.classes[garageClass].cars[garageCarID].engineLevel;
        float basePrice = m.classes[garageClass].cars[garageCarID].upgradePriceBase;
        float priceDelta = m.classes[garageClass].cars[garageCarID].upgradePriceDelta;
        float priceIncrease = m.classes[garageClass].cars[garageCarID].upgradePriceIncrease;

        float final = basePrice + (priceIncrease * level * priceDelta);
        return getCleanerPrice(final);
    }

    /// <summary>
    /// Same formula as getEnginePrice with the supercharger level.
    /// </summary>
    public float getSuperchargerPrice() {
        float level = m.classes[garageClass].cars[garageCarID].superchargerLevel;
        float basePrice = m.classes[garageClass].cars[garageCarID].upgradePriceBase;
        float priceDelta = m.classes[garageClass].cars[garageCarID].upgradePriceDelta;
        float priceIncrease = m.classes[garageClass].cars[garageCarID].upgradePriceIncrease;

        float final = basePrice + (priceIncrease * level * priceDelta);
        return getCleanerPrice(final);
    }

    /// <summary>
    /// Same formula as getEnginePrice with the tire level.
    /// </summary>
    public float getTirePrice() {
        float level = m.classes[garageClass].cars[garageCarID].tireLevel;
        float basePrice = m.classes[garageClass].cars[garageCarID].upgradePriceBase;
        float priceDelta = m.classes[garageClass].cars[garageCarID].upgradePriceDelta;
        float priceIncrease = m.classes[garageClass].cars[garageCarID].upgradePriceIncrease;

        float final = basePrice + (priceIncrease * level * priceDelta);
        return getCleanerPrice(final);
    }

    /// <summary>
    /// Rounds to the nearest multiple of 10 by scaling down, rounding and scaling back: 1234
    /// becomes 123.4, then 123, then 1230, and 1237 becomes 1240.
    /// </summary>
    public float getCleanerPrice(float input) {
        input *= .1f;
        input = Mathf.Round(input);
        input *= 10f;
        return input;
    }

    /// <summary>
    /// The blueprinting purchase runs in the Manager.
    /// </summary>
    public void blueprintBTN() {
        StartCoroutine(m.purchaseBlueprinting());
    }

    /// <summary>
    /// Started by method name, so it can also be stopped by name.
    /// </summary>
    public void ExitRace() {
        StartCoroutine("exitRace");
    }

    /// <summary>
    /// Leaves a race for the main menu. The Manager's race start sequence is aborted and progress
    /// saved before fading out. legacyMode.menu is false only after tapToContinue has started a
    /// race, and in that case the class goes back to round 1; leaving from a pre-race or post-race
    /// screen keeps the round. Advertising is restored for the menus.
    /// </summary>
    IEnumerator exitRace() {
        m.AbortBeginRaceSequence();

        m.savePrefs("racing HUD home button");

        yield return StartCoroutine(FadeOutToLoading());


        if (!m.legacyMode.menu) {
            m.classes[m.currentClass].round = 1;
        }

        Manager.Instance.SetupMenuScene();
        openMainMenu();
        HUDmenu.Hide();
        hide(raceinfoPanel.gameObject);
        activateAdvertising();

        yield return StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Same exit steps as exitRace, but it ends in the garage instead of the main menu.
    /// </summary>
    public IEnumerator upgradesHUDBTN () {
        m.savePrefs("racing HUD home button");
        m.AbortBeginRaceSequence();

        yield return StartCoroutine(FadeOutToLoading());
       
        if(!m.legacyMode.menu)
        m.classes[m.currentClass].round = 1;

        Manager.Instance.SetupMenuScene();
        HideAllMenus();
        yield return StartCoroutine(initGarage());
        activateAdvertising();

        yield return StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Clears the winner to -1 and lets the Manager reset the race.
    /// </summary>
    public void restartBTN () {
        m.winner = -1;
        StartCoroutine(m.reset());
    }

    public void cameraBTN () {
        _camController.nextDrivingCamera();
    }

    /// <summary>
    /// Holds the throttle while the on-screen pedal is pressed; does nothing when the player has no
    /// car controller.
    /// </summary>
    public void accellPRESS() {
        if (m.player.controller != null) {
            m.player.controller.GUI_throttle = true;
        }
    }

    public void accellRELEASE() {
        if (m.player.controller != null) {
            m.player.controller.GUI_throttle = false;
        }
    }

    /// <summary>
    /// Tap handler for the race info panel. Once the player has finished, it resets the race
    /// through the Manager. Otherwise it leaves the pre-race menu state and starts the race: the
    /// pedal is shown, the blueprint button hidden, and the free credits button shown unless that
    /// offer was redeemed.
    /// </summary>
    public void tapToContinue() {
        if (m.player_finishedRace) {
            StartCoroutine(m.reset());
        }
        else {
            m.legacyMode.menu = false;

            hide(raceinfoPanel.gameObject);

            show(accelPedal.gameObject);

            hide(blueprintingButton);
            if(!m.freeCreditsOfferRedeemed)
                show(freeCreditsBtn);
            m.BeginRace();
        }
    }

    /// <summary>
    /// Applies the helmet to every helmet sprite in the UI.
    /// </summary>
    public void refreshPlayerHelmet(int helmetID) {
        foreach (UISprite sprite in playerHelmets)
            SetHelmetSpriteFromIndex(helmetID, sprite);
    }

    /// <summary>
    /// Looks the helmet up by its two-digit id, so 7 looks for "07", in each atlas in order, and
    /// uses the first atlas that has it. When no atlas has it, it logs, returns false and leaves
    /// the target sprite unchanged.
    /// </summary>
    public bool SetHelmetSpriteFromIndex(int helmetID, UISprite targetSprite) {
        string newSpriteName = helmetID.ToString("00");
        int atlasIndex = -1;

        for (int n=0; n<helmetAtlases.Length; n++) {
            if (helmetAtlases[n].spriteList.Find(s => s.name == newSpriteName) != null) {
                atlasIndex = n;
                break;                
            }          
        }

        if (atlasIndex == -1) {
            Debug.Log("*******HELMET LOOKUP ERROR: Could not find helmet " + newSpriteName);
            return false;
        }

        targetSprite.atlas = helmetAtlases[atlasIndex];
        targetSprite.spriteName = newSpriteName;
        return true;
    }

    /// <summary>
    /// Shows the burnout hint once more than 4 bad burnouts are counted, i.e. 5 or more, and resets
    /// the count, so the next hint needs another 5; otherwise the hint stays hidden.
    /// </summary>
    public void refreshBurnoutHint() {
        if (badBurnoutCount>4) {
            show(burnoutHint);
            badBurnoutCount = 0;
        }
        else {
            hide(burnoutHint);
        }
    }

    /// <summary>
    /// Prepares the pre-race screen. It forces a garbage collection, clears reaction times and any
    /// disqualification, and sets legacyMode.menu so a later tap or timeout starts the race. The
    /// burnout display resets to zero, and the blueprint button replaces the free credits button
    /// when requested. After one frame the info panels, badges and pre-race panel are filled. A
    /// positive timeout starts AutoTapToContinue.
    /// </summary>
    public IEnumerator showStartRaceUI(PlayerInfo leftLanePlayerInfo, PlayerInfo rightLanePlayerInfo, bool useHandicaps, bool showBlueprinting, float timeoutSeconds) {
        System.GC.Collect();
        
        clearScoreboards();
        hideDisqualifiedPopup();
        m.legacyMode.menu = true;

        refreshBurnoutHint();
        burnoutBar.sliderValue = 0;
        burnoutPercent.text = "0.00%";
        
        if (showBlueprinting) {
            show(blueprintingButton);
            hide(freeCreditsBtn);
            refreshBluepritingUI();
        }


        hideAccellPedal();
        hideHintUpgrades();
        hideHintTracks();
        hideHintBlueprinting();
        
        yield return new WaitForSeconds(0);
       
        refreshTopInfoPanel();
        refreshUpperInfoPanel();
        refreshGarageBadges();

        raceinfoPanel.ShowPreRace(leftLanePlayerInfo, rightLanePlayerInfo, useHandicaps);

        if (timeoutSeconds > 0) {
            StartCoroutine(AutoTapToContinue(timeoutSeconds));
        }
    }

    /// <summary>
    /// Starts the race automatically after the timeout, but only if the pre-race screen is still
    /// up. A manual tap clears legacyMode.menu first, so the race is not started twice.
    /// </summary>
    public IEnumerator AutoTapToContinue(float seconds) {
        yield return new WaitForSeconds(seconds);
        if (m.legacyMode.menu) {
            tapToContinue();
        }
    }

    /// <summary>
    /// Shows the post-race screen for single player or multiplayer and hands both lanes' results to
    /// the info panel. It then clears the new-best flags and returns to menu state. The cash sound
    /// plays only when the right lane's result is WonAndLeveledUp. The free credits button is
    /// hidden, and the blueprint button shown only when the HUD asks for it.
    /// </summary>
    public void showEndRaceUI(
        int round, 
        bool rematchAvailable, 
        PlayerInfo leftLanePlayer,
        PlayerInfo rightLanePlayer,
        PlayerRaceResults leftLaneResults, 
        PlayerRaceResults rightLaneResults) {

        bool multiplayer = m.IsMultiplayer();

        refreshBluepritingUI();

		if(multiplayer){
            HUDmenu.ShowPostRaceMultiplayer();
		}
        else {
            HUDmenu.ShowPostRaceSinglePlayer();
        }

        raceinfoPanel.ShowRaceResults(rematchAvailable, multiplayer, leftLanePlayer, rightLanePlayer, leftLaneResults, rightLaneResults);
        
        newBestTT = false;
        newBestET = false;
        newBestRT = false;
        newBestSPD = false;

        hide(burnoutHint);

        m.legacyMode.menu = true;

        hideHintUpgrades();
        hideHintTracks();
        hideHintBlueprinting();

        if (rightLaneResults.result == PlayerRaceResults.Result.WonAndLeveledUp)
            StartCoroutine(cashAudio(1f));

        if (HUDmenu.showBluePrinting) {
            show(blueprintingButton);
        }
        hide(freeCreditsBtn);

        hideAccellPedal();

        refreshTopInfoPanel();
        refreshUpperInfoPanel();
        refreshGarageBadges();
    }

    /// <summary>
    /// Coins sound for 0.8 seconds, then the cash register, only when sound is enabled.
    /// </summary>
    public IEnumerator cashAudio(float volume) {
        if (m.soundActive) {
            AudioController.Play("Coins27", volume, 0, 0);
            yield return new WaitForSeconds(0.8f);
            AudioController.Stop("Coins27");
            AudioController.Play("Cash Register", volume, 0, 0);
        }
    }

    /// <summary>
    /// Fills the top info panel with name, career win rate and the getCareerFirstofflinePercent
    /// text. Then come either the single-player level, round name and prize, or the multiplayer
    /// round and prize, and finally career best ET and speed. The single-player round is one-based,
    /// so round 1 maps to round name index 0 while the prize uses the one-based value. Credits are
    /// refreshed at the end.
    /// </summary>
    public void refreshTopInfoPanel() {
        topinfopanel[0].text = getPlayername();
        topinfopanel[1].text = getCareerWinsPercentageText();
        topinfopanel[2].text = getCareerFirstofflinePercent();

        if (!Manager.Instance.IsMultiplayer()) {
            topinfopanel[3].text = "LEVEL " + getTrackLevel();
            topinfopanel[4].text = getRoundName(m.getRound() - 1);
            topinfopanel[5].text = m.getPrize(m.getRound()).ToString("N0");
        }
        else {
            int roundIndex = UIMultiplayerController.Instance.CurrentRoundIndex;
            topinfopanel[3].text = string.Empty;
            topinfopanel[4].text = getRoundName(roundIndex);
            topinfopanel[5].text = m.getPrizeMultiplayer(roundIndex).ToString("N0");
        }

        // ET shows three decimals, 6.5 as "6.500"; speed pads to three integer digits with two
        // decimals, 98.4 as "098.40".
        topinfopanel[6].text = m.getCareerBestET().ToString("0.000");
        topinfopanel[7].text = m.getCareerBestSpeed().ToString("000.00");

        refreshCredits((int)m.credits);
    }

    /// <summary>
    /// Fills the upper race info strip with the round, the class or multiplayer label, the level
    /// and the prize, chosen the same way as the top panel.
    /// </summary>
    private void refreshUpperInfoPanel() {
        if (!Manager.Instance.IsMultiplayer()) {
            raceInfoUPPER[0].text = getRoundName(m.getRound() - 1);
            raceInfoUPPER[1].text = m.getClassName().ToUpper();
            raceInfoUPPER[2].text = "  LEVEL " + getTrackLevel();
            raceInfoUPPER[3].text = m.getPrize(m.getRound()).ToString("N0");
        }
        else {
            int roundIndex = UIMultiplayerController.Instance.CurrentRoundIndex;
            raceInfoUPPER[0].text = getRoundName(roundIndex);
            raceInfoUPPER[1].text = "MULTIPLAYER HANDICAP";
            raceInfoUPPER[2].text = string.Empty;
            raceInfoUPPER[3].text = m.getPrizeMultiplayer(roundIndex).ToString("N0");
        }
    }
		
	/// <summary>
	/// Shows a badge only when credits cover at least one of the three next upgrade prices and the
	/// badge's parent tab is active. Example: 1,500 credits against prices 2,000, 1,200 and 3,000
	/// shows it. Prices come from garageClass and garageCarID, so outside the garage they reflect
	/// the last garage selection.
	/// </summary>
	public void refreshGarageBadges() {
        int price_enginePips = (int)getEnginePrice();
        int price_superchargerPips = (int)getSuperchargerPrice();
        int price_tirePips = (int)getTirePrice();

        foreach (GameObject badge in garageBadges) {
			GameObject tabIcon = badge.transform.parent.gameObject;
            bool tabIconIsActive = (tabIcon.activeInHierarchy  && tabIcon.activeSelf);

                if (((int)m.credits >= price_enginePips || (int)m.credits >= price_superchargerPips || (int)m.credits >= price_tirePips) && tabIconIsActive) {
                        show(badge);
                } else {
                    hide(badge);
                }
        }
	}

    /// <summary>
    /// Current class win rate as a whole percent, clamped to 0 to 100 and floored: 3 wins in 8
    /// races gives 37.5, returned as 37.
    /// </summary>
    public int getWinsPercentage() {
        int wins = m.getWins();
        float raceCount = m.classes[m.currentClass].raceCount;
        float val = Mathf.Clamp((wins / raceCount) * 100f, 0, 100);
        return Mathf.FloorToInt(val);
    }

    /// <summary>
    /// Pads to two digits, so 7 shows as "07%".
    /// </summary>
    public string getWinsPercentageText() {
        return getWinsPercentage().ToString("00") + "%";
    }

    /// <summary>
    /// Career win rate, clamped and floored like getWinsPercentage.
    /// </summary>
    public int getCareerWinsPercentage() {
        float wins = m.getCareerWins();
        float raceCount = m.getCareerRaceCount();
        float val = Mathf.Clamp((wins / raceCount) * 100f, 0, 100);
        return Mathf.FloorToInt(val);
    }

    public string getCareerWinsPercentageText() {
        int val = getCareerWinsPercentage();
        val = Mathf.Clamp(val, 0, 100);
        return val.ToString("0") + "%";
    }

    /// <summary>
    /// Opponent win rate from the opponent's stored counts; m.opponent must be set.
    /// </summary>
    public int getOpponentWinsPercentage() {
        float wins = m.opponent.wins;
        float raceCount = m.opponent.raceCount;
        float val = Mathf.Clamp((wins / raceCount) * 100f, 0, 100);
        if (val < 1f) {
            val = 0f;
        }
        return Mathf.FloorToInt(val);
    }

    public string getOpponentWinsPercentageText() {
        return getOpponentWinsPercentage().ToString("00") + "%";
    }

    /// <summary>
    /// Returns an empty string when no races were counted; otherwise 3 of 12 gives "25%". The "00"
    /// format rounds the float, so 33.3 shows as "33".
    /// </summary>
    public string getCareerFirstofflinePercent() {
        float raceCount = m.getCareerFirstofflineRaceCount();

        if (raceCount == 0)
            return string.Empty;

        float firstoffline = m.getCareerFirstoffline();

        return ((firstoffline / raceCount) * 100f).ToString("00") + "%";
    }

    /// <summary>
    /// Levels are stored zero-based and shown one-based.
    /// </summary>
    public string getTrackLevel() {
        int val = m.getLevel();
        val++;
        return val.ToString();
    }

    /// <summary>
    /// Display name: "PLAYER" for an empty name, otherwise at most its first 10 characters in upper
    /// case.
    /// </summary>
    public string getPlayername() {
        string name = m.playername;        
        if (name == string.Empty)
            return "PLAYER";

        if (name.Length > 10)
            name = name.Substring(0, 10);
        
        name = name.ToUpper();
        return name;
    }

    /// <summary>
    /// Indexes 0 to 3 name the four rounds; any other index, negatives included, is a bonus round.
    /// </summary>
    public string getRoundName(int roundIndex) {
        string roundName = string.Empty;        

        switch (roundIndex) {
            case 0:
                roundName = "ROUND 1 QUALIFYING";
                break;
            case 1:
                roundName = "ROUND 2 QUARTER-FINAL";
                break;
            case 2:
                roundName = "ROUND 3 SEMI-FINAL";
                break;
            case 3:
                roundName = "ROUND 4 FINAL";
                break;
            default:
                roundName = "BONUS ROUND";
                break;
        }
        return roundName;
    }

    /// <summary>
    /// Releases the throttle while hiding, so a pedal hidden mid-press does not leave the throttle
    /// on, and resets the sprite to its unpressed look.
    /// </summary>
    public void hideAccellPedal() {
        hide(accelPedal.gameObject);
        accellRELEASE();
        accelPedal.target.spriteName = accelPedal.normalSprite;
    }

    public void updatePlayerScoreboard() {
        UpdateScoreboard(1, m.getRT());
    }

    public void updateOpponentScoreboard() {
        UpdateScoreboard(0, m.opponent.RT);
    }

    /// <summary>
    /// The Left lane writes to label 1 and every other lane to label 0. Reactions above 1 second
    /// are not shown and leave the label as it was. ".000" prints three decimals with no leading
    /// zero, so 0.456 shows as ".456".
    /// </summary>
    public void UpdateScoreboard(int lane, float reaction) {
        int index = (lane == (int)MultiplayerLaneId.Left ? 1 : 0);

        if (reaction <= 1) {
            scoreboard_reaction[index].text = reaction.ToString(".000");
        }
    }

    public void clearScoreboards() {
        scoreboard_reaction[0].text = string.Empty;
        scoreboard_reaction[1].text = string.Empty;
    }

    /// <summary>
    /// Shows the disqualification popup with its reason and hides the lower top info panel;
    /// hideDisqualifiedPopup reverses both.
    /// </summary>
    public void crossCentreline() {
        disqualifiedLabel.text = "CENTRELINE CROSSED";
        show(disqualifiedPopup);
        hide(topinfopanellower);
    }

    public void redlighted() {
        disqualifiedLabel.text = "REDLIGHTED";
        show(disqualifiedPopup);
        hide(topinfopanellower);
    }

    public void hideDisqualifiedPopup() {
        show(topinfopanellower);
        hide(disqualifiedPopup);
    }

    public void hideHintUpgrades() {
        hide(HintUpgrades);
    }

    public void showHintUpgrades() {
        show(HintUpgrades);
    }

    public void hideHintTracks() {        
        hide(HintTracks);
    }

    public void showHintTracks() {        
        show(HintTracks);
    }

    public void hideHintBlueprinting() {
        hide(HintBlueprinting);
    }

    public void showHintBlueprinting() {
        show(HintBlueprinting);
    }

    /// <summary>
    /// carID indexes both pedal sprite arrays, which need an entry for each id used.
    /// </summary>
    public void setPedalSprite(int carID) {
        accelPedal.normalSprite = pedals_up[carID];
        accelPedal.hoverSprite = pedals_up[carID];
        accelPedal.pressedSprite = pedals_down[carID];
        accelPedal.target.MakePixelPerfect();
    }

    /// <summary>
    /// Purchase prompt coroutine. It fills the heading, item and price, then shows OK when
    /// affordable, or a buy-credits button with a red price when not. It then waits a frame at a
    /// time until purchaseConfirmation leaves -1. Callers read purchaseConfirmation once it ends,
    /// and nothing else ends the wait.
    /// </summary>
    public IEnumerator waitForConfirmation(string heading, string item, int price, bool canAfford, bool showCancelBtn) {
        confirmation_textline[0].text = heading;
        confirmation_textline[1].text = item;
        confirmation_textline[2].text = price.ToString("N0");

        showConfirmationPopup(showCancelBtn);
        hide(confirmation_thumb.gameObject);

        if (canAfford) {
            hide(confirmation_buycreditsbtn);
            show(confirmation_okbtn);
            
            confirmation_okbtnlabel.color = Color.white;
            confirmation_textline[2].color = Color.white;
        } else {
            show(confirmation_buycreditsbtn);
            hide(confirmation_okbtn);

            confirmation_textline[2].color = Color.red;
        }

        purchaseConfirmation = -1;
        while (purchaseConfirmation==-1) {
            yield return null;
        }
    }

    /// <summary>
    /// Without a cancel button, the credits icon and cancel are hidden and OK is centred at x 0;
    /// with one, OK moves to x 332 beside cancel. The open tweens play forward.
    /// </summary>
    public void showConfirmationPopup(bool showCancelBtn) {
        
        show(confirmationPanel);

        if (!showCancelBtn) {
            hide(confirmation_creditsIcon);
            hide(confirmation_cancelBtn);            
            confirmation_okbtn.transform.localPosition = new Vector3(0f, confirmation_okbtn.transform.localPosition.y, confirmation_okbtn.transform.localPosition.z);
        } else {
            show(confirmation_creditsIcon);
            show(confirmation_cancelBtn);
            confirmation_okbtn.transform.localPosition = new Vector3(332f, confirmation_okbtn.transform.localPosition.y, confirmation_okbtn.transform.localPosition.z);
        }

        confirmation_box.Play(true);
        confirmation_bg.Play(true);
    }

    /// <summary>
    /// Records NO and plays the closing tweens in reverse, which releases waitForConfirmation.
    /// </summary>
    void confirmationCancel() {
        purchaseConfirmation = 0;

        confirmation_box.Play(false);
        confirmation_bg.Play(false);
    }
    /// <summary>
    /// Records YES and closes the same way.
    /// </summary>
    void confirmationBuy() {
        purchaseConfirmation = 1;

        confirmation_box.Play(false);
        confirmation_bg.Play(false);
    }

    void hideConfirmationPanel() {
        hide(confirmationPanel);
    }

    /// <summary>
    /// Shows the popup and waits until one of its buttons clears notEnoughCreditsPopup.
    /// </summary>
    public IEnumerator waitForNotEnoughCreditsPopup() {
        notEnoughCredits_showPopup();
                
        while (notEnoughCreditsPopup) {
            yield return null;
        }
    }

    public void notEnoughCredits_showPopup() {
        show(notEnoughCreditsPanel);
        
        notEnoughCreditsPopup = true;
        notEnoughCredits_box.Play(true);
        notEnoughCredits_bg.Play(true);
    }

    public void notEnoughCredits_cancel() {
        notEnoughCreditsPopup = false;

        notEnoughCredits_box.Play(false);
        notEnoughCredits_bg.Play(false);
    }

    /// <summary>
    /// Closes the popup, then opens the buy credits menu.
    /// </summary>
    public void notEnoughCredits_buy() {
        notEnoughCreditsPopup = false;

        notEnoughCredits_box.Play(false);
        notEnoughCredits_bg.Play(false);

        buyCreditsMenu.Open();
    }
    public void dollarBTN() {
        buyCreditsMenu.Open();
    }
    /// <summary>
    /// Credit labels are refreshed before closing so they show any credits just bought.
    /// </summary>
    public void closeBuyCredits() {        
        refreshCredits((int)m.credits);
        buyCreditsMenu.Close();
    }

    /// <summary>
    /// Two seconds of coins followed by the cash register, without the sound setting check that
    /// cashAudio makes.
    /// </summary>
    public IEnumerator BuyCashAudioSequence() {
        AudioController.Play("Coins27");
        yield return new WaitForSeconds(2f);
        AudioController.Stop("Coins27");
        AudioController.Play("Cash Register");
    }



    public void _purchaseCancelled(string error) {
    }

    public void _purchaseError(string error) {
    }

    /// <summary>
    /// Plays the add-credits animation over each credit label active in the hierarchy, and only for
    /// positive amounts.
    /// </summary>
    public void creditsAnim(int amount) {
        foreach (UILabel lbl in creditLabels) {
            GameObject go = lbl.gameObject;
            if (go.activeInHierarchy && amount > 0) {
                addCredits(amount, go.transform);
            }
        }
    }

    /// <summary>
    /// Spawns the add-credits animation at the parent's position and world scale, writes the amount
    /// and plays it through BroadcastMessage. Any previous animation is destroyed immediately
    /// first, so only one exists at a time.
    /// </summary>
    public void addCredits(int amount, Transform _parent) {
        if (creditsAnimGO != null) {
            UnityEngine.Object.DestroyImmediate(creditsAnimGO);
        }
        creditsAnimGO = Instantiate(addCreditsAnimPrefab, _parent.position, _parent.rotation) as GameObject;
        creditsAnimGO.transform.localScale = _parent.lossyScale;
        UILabel amountLabel = creditsAnimGO.GetComponentInChildren<UILabel>();
        amountLabel.text = amount.ToString("N0");
        creditsAnimGO.BroadcastMessage("Play", true);
    }

    /// <summary>
    /// Sets the checkbox states from current settings: game services, tutorial, and sound, which
    /// counts as on for any listener volume above 0.
    /// </summary>
    public void initOptionsPanel() {
        string playServices;
        playServices = "GAME CENTER";
		playServices = "PLAY GAMES";
        OptionsGameServicesLabel.text = playServices;

        show(optionsPanel);
        if (m.gamecenter_active) {
            checkboxes[0].isChecked = true;
        } else {
            checkboxes[0].isChecked = false;
        }

        if (m.tutorial) {
            checkboxes[1].isChecked = true;
        } else {
            checkboxes[1].isChecked = false;
        }

        if (AudioListener.volume > 0) {
            checkboxes[2].isChecked = true;
        } else {
            checkboxes[2].isChecked = false;
        }

        hide(optionsPanel);
    }

    /// <summary>
    /// Checking the box turns game services on and starts a login; either way the setting is saved.
    /// </summary>
    public void gamecenterCHECKBOX(GameObject sender) {
        UICheckbox cb = sender.GetComponent<UICheckbox>();
        bool isChecked = cb.isChecked;
        if (isChecked) {
            m.gamecenter_active = true;
            GameServices.Instance.Login();
        } else {
            m.gamecenter_active = false;
        }
        m.savePrefs("game center checkbox");
        Debug.Log("gamecenter checkbox" +isChecked);
    }

    public void helpCHECKBOX(GameObject sender) {

        UICheckbox cb = sender.GetComponent<UICheckbox>();
        bool isChecked = cb.isChecked;
        if (isChecked == true) {
            m.tutorial = true;
        } else {
            m.tutorial = false;
        }
        m.savePrefs("help checkbox");
        Debug.Log("help checkbox detected");
    }

    /// <summary>
    /// Sound on sets the listener volume to 1 and off sets it to 0, which initOptionsPanel reads
    /// back.
    /// </summary>
    public void soundCHECKBOX(GameObject sender) {

        UICheckbox cb = sender.GetComponent<UICheckbox>();
        bool isChecked = cb.isChecked;
        if (isChecked == true) {
            m.soundActive = true;
            AudioListener.volume = 1f;
        } else {
            m.soundActive = false;
            AudioListener.volume = 0f;
        }
        m.savePrefs("sound checkbox");
        Debug.Log("sound checkbox detected");
    }

    public void vibrationCHECKBOX(GameObject sender) {

        UICheckbox cb = sender.GetComponent<UICheckbox>();
        bool isChecked = cb.isChecked;
        if (isChecked) {
            m.vibration = true;
        } else {
            m.vibration = false;
        }
        m.savePrefs("vibration checkbox");
        Debug.Log("vibration checkbox detected");
    }

    public void ShowDalnenorBanner() {
        show(dalnenorBanner);
    }

    public void HideDalnenorBanner() {
        hide(dalnenorBanner);
    }

    /// <summary>
    /// Shows the advertising panel, with the upper banner only until the free credits offer is
    /// redeemed, and puts HUD top info at y 0.
    /// </summary>
    public  void activateAdvertising(){
        advertisingPanel.SetActive(true);
        if(m.freeCreditsOfferRedeemed)
            upperBanner.SetActive(false);
        else
            upperBanner.SetActive(true);

        HUD_top_info.transform.localPosition = new Vector3(HUD_top_info.transform.localPosition.x,0F,HUD_top_info.transform.localPosition.z);
    }

    /// <summary>
    /// Hides the advertising panel and sets the HUD top info y to 0.
    /// </summary>
    public void deactivateAdvertising(){
        advertisingPanel.SetActive(false);
        HUD_top_info.transform.localPosition = new Vector3(HUD_top_info.transform.localPosition.x,0F,HUD_top_info.transform.localPosition.z);
    }


    /// <summary>
    /// Waits one frame and ends.
    /// </summary>
    public IEnumerator tweetBTN(){
        yield return null;
    }

    /// <summary>
    /// True when a file exists at path.
    /// </summary>
    public bool screenshotExists(string path) {
        FileInfo file = new FileInfo(path);
        if (file == null || !file.Exists) {
            return false;
        } else {
            return true;
        }
    }

    public IEnumerator facebookBTN(){
        yield return null;
    }

    /// <summary>
    /// Hides each listed panel and popup, skipping unassigned entries, so callers can then show
    /// exactly one screen. The loading overlay is not in the list, so a fade stays on screen
    /// through menu changes.
    /// </summary>
    public void HideAllMenus() {
        GameObject[] list = new GameObject[] {
            mainmenuPanel,
            blockInput,
            garagePanel,
            optionsPanel,
            steeringPanel,
            storePanel,
            chooseRaceTypePanel,
            chooseClassPanel,
            buyCreditsMenu.gameObject,
            processingPurchasePopup.gameObject,
            confirmationPanel,
            notEnoughCreditsPanel,
            upgradesPanel,
            advertisingPanel,
            HUDmenu.gameObject,
            raceinfoPanel.gameObject,
            tutorial,
            tutorialB,
            tutorialC,
            DALNENOR_FREECREDITS_POPUP,
            DALNENOR_PROSTOCK01_POPUP,
            DALNENOR_PROSTOCK02_POPUP,
            DALNENOR_FUNNYCAR01_POPUP,
        };
        
        foreach (GameObject go in list) {
            if (go != null)
                hide(go);  
        }
    }

    /// <summary>
    /// Uses the glowing blueprint icon when the player bought blueprinting and resizes it to its
    /// sprite. When a player car exists, its flames are set blue or red to match.
    /// </summary>
    public void refreshBluepritingUI() {
        bool purchased = m.player.blueprintPurchased;

        blueprintingSprite.spriteName = (purchased ? "blueprinting glowing icon" : "blueprinting icon");
        blueprintingSprite.MakePixelPerfect();

        if (m.player != null && m.player.controller != null) {
            if (m.player.blueprintPurchased) {
                m.player.controller.setFlamesToBlue();
            } else {
                m.player.controller.setFlamesToRed();
            }
        }
    }

    /// <summary>
    /// Writes the amount to every credits label with group separators and no decimals.
    /// </summary>
    public void refreshCredits(int _credits) {
        foreach (UILabel lbl in creditLabels) {
            lbl.text = _credits.ToString("N0");
        }        
    }

    /// <summary>
    /// Splits seconds into minutes, seconds and milliseconds, each truncated: 75.25 gives
    /// "1:15.250".
    /// </summary>
    public string getTimeFormatted(float input) {
        int minutes = (int)(input / 60f);
        int seconds = (int)(input % 60f);
        int milli = (int)((input * 1000) % 1000);
        return string.Format("{0:0}:{1:00}.{2:000}", minutes, seconds, milli);
    }

    /// <summary>
    /// Fades to the loading screen. It first waits for any fade in progress, then plays the loading
    /// tween forward and waits for OnFadeComplete. Both waits share one budget of 320 frames, so a
    /// tween that never reports back cannot stall the caller for ever. A 0.1 second pause follows.
    /// The tween is the first TweenColor under loading, inactive ones included.
    /// </summary>
    public IEnumerator FadeOutToLoading() {
        int maxLoops = 320;
        
        while (!fadeComplete && maxLoops-- > 0) {
            yield return new WaitForEndOfFrame();
        }

        TweenColor tween = loading.GetComponentsInChildren<TweenColor>(true)[0];
        tween.onFinished = OnFadeComplete;

        show(loading);
        
        tween.Play(true);
        // Reset after Play so the following wait lasts until this tween finishes.
        fadeComplete = false;
        
        while (!fadeComplete && maxLoops-- > 0) {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Plays the loading tween backwards and waits, after a 0.1 second pause, up to 320 frames for
    /// it to finish, then hides the loading object.
    /// </summary>
    public IEnumerator FadeIn() {
        TweenColor tween = loading.GetComponentsInChildren<TweenColor>(true)[0];
        tween.onFinished = OnFadeComplete;

        tween.Play(false);
        fadeComplete = false;

        int maxLoops = 320;
        yield return new WaitForSeconds(0.1f);
        
        while (!fadeComplete && maxLoops-- > 0) {
            yield return new WaitForEndOfFrame();
        }
        
        hide(loading);
    }

    /// <summary>
    /// Finish callback of the loading tween, shared by both fades.
    /// </summary>
    public void OnFadeComplete(UITweener tween) {
        fadeComplete = true;
    }

    /// <summary>
    /// Shows and hides objects through NGUITools.SetActive, which every method here uses instead of
    /// calling SetActive directly.
    /// </summary>
    public static void hide(GameObject go) { NGUITools.SetActive(go, false); }
    public static void show(GameObject go) { NGUITools.SetActive(go, true); }

    /// <summary>
    /// Color is a struct, so this changes a copy and returns it; callers must assign the result.
    /// </summary>
    public static Color SetAlpha(Color color, float a) {
        color.a = a;
        return color;
    }
}
