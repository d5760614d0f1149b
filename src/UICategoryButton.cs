/*
 * Category button. setNormal shows the sprite, shows the icon at full alpha and hides the stage
 * markers. setDisabled hides the sprite, halves the icon alpha, and lets updateStageSprite show
 * the markers.
 */
using UnityEngine;

public class UICategoryButton : MonoBehaviour
{
    // Category button sprites
    public GameObject normalSprite;
    public GameObject disabledSprite;

    public UISprite iconSprite;
    public UISprite[] stageSprites;

    // Button State
    public button state = button.normal;

    public void setNormal()
    {
        state = button.normal;
        show(normalSprite);
        iconSprite.color = SetAlpha(iconSprite.color, 1.0f);
        foreach (UISprite ss in stageSprites)
        {
            ss.color = SetAlpha(ss.color, 0.0f);
        }
    }
    public void setDisabled()
    {
        state = button.disabled;
        hide(normalSprite);
        iconSprite.color = SetAlpha(iconSprite.color, 0.5f);
    }
    /// <summary>
    /// Ignored while the state is normal. Stage is 1-based, so stage 1 maps to stageSprites[0].
    /// Purchased stages get alpha 1 and others get 0.2.
    /// </summary>
    public void updateStageSprite(int stage, bool purchased)
    {
        if (this.state == button.normal)
            return;
        stage--;
            
        if (purchased == true)
        {    
            stageSprites[stage].color = SetAlpha(stageSprites[stage].color, 1.0f);
        }
        else
        {
            stageSprites[stage].color = SetAlpha(stageSprites[stage].color, 0.2f);
        }
    }

    public void hide(GameObject go)
    {
        NGUITools.SetActive(go, false);
    }
    public void show(GameObject go)
    {      
        NGUITools.SetActive(go, true);
    }
    /// <summary>
    /// Color is a struct, so the changed copy is returned and callers must assign it back.
    /// </summary>
    static Color SetAlpha(Color color, float a)
    {
        color.a = a;
        return color;
    }
}
