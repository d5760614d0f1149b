/*
 * Switches cameras by deactivating every camera object, then activating one. Driving cameras are
 * indexed by the manager's camMode. nextDrivingCamera cycles the mode, hides the windscreen for
 * mode 1, moves the light tree and retargets the intro camera. Menu cameras receive an init
 * message after they are activated. DoMultiplayerCamIntro shows the current driving camera and,
 * except in mode 1, starts the intro flight onto it.
 */
using UnityEngine;

public class CamController : MonoBehaviour {

    public Manager GameBrain;

    //cameras
    public GameObject[] drivingCams;

    public GameObject mainMenuCam;
    public GameObject storeCam;
    public GameObject multiplayerMenuCam;
    public CAM_multiplayerIntro multiplayerIntroCam;
	
    public void Reset(){
        //resets the intro cam - otherwise the menu cam
        //is at the place where the intro-cam had ended
        //when a 2nd race started
        multiplayerIntroCam.Reset();
    }

    public void deactiveAllCams(){
        foreach (GameObject cam in drivingCams){
            cam.SetActive(false);
        }

        mainMenuCam.SetActive(false);
        storeCam.SetActive(false);
        multiplayerMenuCam.SetActive(false);
    }

    public void nextDrivingCamera(){

        deactiveAllCams();
        GameBrain.camMode++;
        // Cycles 0 to 3, for example 3 becomes 4 and wraps to 0, so drivingCams needs at least
        // four entries.
        if (GameBrain.camMode > 3){
            GameBrain.camMode = 0;
        }

		// Hide the windscreen in the 3rd person driver cam.
		if (GameBrain.camMode == 1) {
			GameBrain.player.controller.hideGlass();
		}
	    else {
			GameBrain.player.controller.showGlass();
		}

        GameBrain.lightTree.SendMessage("setPosition",GameBrain.camMode);

        multiplayerIntroCam.target = drivingCams[GameBrain.camMode].transform;
        drivingCams[GameBrain.camMode].SetActive(true);
	}

    public void activateDrivingCamera(){
        deactiveAllCams();

        // Clamps to the last index, for example mode 3 with three cameras becomes 2.
        if (GameBrain.camMode > drivingCams.Length - 1){
            GameBrain.camMode = drivingCams.Length - 1;
        }

        drivingCams[GameBrain.camMode].SetActive(true);
    }

    public void activateMainMenuCamera(){
        deactiveAllCams();
        mainMenuCam.SetActive(true);
        // Activated first, since Unity does not deliver SendMessage to inactive objects.
        mainMenuCam.SendMessage("init");
    }

    public void gotoStoreCam(int camID){
        // Skips the reset when already showing, so repeated calls do not toggle the cameras.
        if (!storeCam.activeInHierarchy)
        {
            deactiveAllCams();
            storeCam.SetActive(true);
        }
    }

    public void activateMultiplayerMenuCamera()
    {
        deactiveAllCams();
        multiplayerMenuCam.SetActive(true);
        multiplayerMenuCam.SendMessage("init");
    }

    public void DoMultiplayerCamIntro() {
        activateDrivingCamera();

        int mode = GameBrain.camMode;
        if (mode != 1) { //not driver-cam
            Transform target = drivingCams[mode].transform;
            multiplayerIntroCam.Begin(target);
        }
    }
}
