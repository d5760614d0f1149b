/*
 * Car selection button. Thumbnail alpha marks a purchased car (1) or an available one (0.5), the
 * outline marks selection, and the credits label shows a price, UPGRADE or BUY.
 */
using UnityEngine;

public class UICarButton : MonoBehaviour
{
    public UISprite thumb;
    public UISprite outline;
    public UILabel  credits;
    public bool selected = false;

    public void setSelected()
    {
        this.selected        = true;
        show(outline.gameObject);
        show(credits.gameObject);
        credits.color        = Color.white;
    }

    public void setUnselected()
    {
        this.selected        = false;
        // Sets the label back to scale 37 after setUpgrade (30) or setBuy (66) changed it.
        credits.transform.localScale = Vector3.one * 37;
        hide(outline.gameObject);
    }

    public void setPurchased()
    {
        show(thumb.gameObject);
        Color color = thumb.color;
        color.a             = 1;
        thumb.color         = color;
        hide(credits.gameObject);
    }

    public void setAvailable()
    {
        show(thumb.gameObject);
        Color color = thumb.color;
        color.a             = 0.5f;
        thumb.color         = color;
        show(credits.gameObject);
    }

    public bool isSelected()
    {
        return selected;
    }

    /// <summary>
    /// A selected button keeps its label text. Otherwise the price is formatted with group
    /// separators, so 12500 shows as "12,500" under an English culture, white if affordable and red
    /// if not. A price below 1 ends as empty text in either case.
    /// </summary>
    public void setPrice(int price, bool canAfford)
    {
        if (price < 1)
        {
            credits.text = string.Empty;
        }
        if (selected == true)
            return;

        credits.text = price.ToString("N0");

        if (canAfford == true)
        {
            credits.color = Color.white;
        }
        else
        {
            credits.color = Color.red;
        }
        if (price < 1)
        {
            credits.text = string.Empty;
        }
    }

    public void setUpgrade()
    {
        credits.text = "UPGRADE";
        credits.transform.localScale = Vector3.one * 30;
    }
    public void setBuy()
    {
        credits.text = "BUY";
        credits.transform.localScale = Vector3.one * 66;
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
