/*
 * Picks the in-game camera by sending named messages to components on its own object. changeCam
 * maps 1 to springy, 2 to driver, 3 to top view and 4 to smooth follow. It moves the light tree to
 * match, and outside menu mode it switches off every camera, asks the manager object to save
 * preferences, then switches on the chosen one. The manager is found by name in Awake.
 */
using UnityEngine;

public class CAMSwitcher : MonoBehaviour
{
    GameObject Game_Brain;
    Manager GameBrain;
    GameObject lightTree;

    void Awake()
    {
        Game_Brain = GameObject.Find("_manager");
        GameBrain = Game_Brain.GetComponent<Manager>();
    }

    public void deactiveAll()
    {
        gameObject.SendMessage("switchCam_smoothFollow", false);
        gameObject.SendMessage("switchCam_springy", false);
        gameObject.SendMessage("switchCam_driver", false);
        gameObject.SendMessage("switchCam_topView", false);
        gameObject.SendMessage("switchCam_menuBG", false);
    }

    public void menuCam()
    {
        deactiveAll();
        // The others are cleared first, so only the menu background camera is left on.
        gameObject.SendMessage("switchCam_menuBG", true);
    }

    public string changeCam(int cam)
    {
        string camStr = string.Empty;
        switch (cam)
        {
            case 1: camStr = "switchCam_springy"; break;
            case 2: camStr = "switchCam_driver"; break;
            case 3: camStr = "switchCam_topView"; break;
            case 4: camStr = "switchCam_smoothFollow"; break;
        }

        // This runs even in menu mode, where no camera changes and an empty string is returned.
        GameBrain.lightTree.setPosition(cam);
        if (!GameBrain.legacyMode.menu)
        {
            deactiveAll();
            Game_Brain.SendMessage("savePrefs", "CAMSwitcher");

            gameObject.SendMessage(camStr, true);
            return camStr;
        }

        return string.Empty;
    }
}
