/*
 * Two-state buy button: setNormal shows the normal sprite and setDisabled hides it, and each
 * records the new state in `state`.
 */
using UnityEngine;

public class UIBuyButton : MonoBehaviour
{
    // Buy Cash button sprites
    public GameObject normalSprite;

    // Button State
    public button state = button.normal;

    public void setNormal()
    {
        state = button.normal;
        show(normalSprite);
    }
    public void setDisabled()
    {
        state = button.disabled;
        hide(normalSprite);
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
