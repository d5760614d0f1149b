/*
 * Tutorial panel in a chain: a press shows the next panel, or at the end of the chain tells the
 * manager to deactivate tutorials, and then this panel hides itself.
 */
using UnityEngine;

public class TutorialController : MonoBehaviour
{
    Manager GameBrain;
    public GameObject nextTutorial;

    void Awake()
    {
        GameBrain = GameObject.Find("_manager").GetComponent <Manager>();
    }
    public void OnPress(bool isPressed)
    {
        if (nextTutorial != null)
        {
            show(nextTutorial);
        }
        else
        {
            GameBrain.deactiveTutorials();
        }
        hide(gameObject);
    }
    public void hide(GameObject go)
    {
        NGUITools.SetActive(go, false);
    }
    public void show(GameObject go)
    {      
        NGUITools.SetActive(go, true);
    }
}
