using UnityEngine;

public class UIMultiplayerHUDMessage : MonoBehaviour
{
    public static UIMultiplayerHUDMessage Instance { get; private set; }
    public UILabel label;
    private float currentMessageTimeout;
    public bool uppercaseOnly = true;

    void Awake()
    {
        label.text = string.Empty;
        Instance = this;
    }

    void Update()
    {
        // Decaying message timeout:
        if(currentMessageTimeout > 0)
        {
            currentMessageTimeout -= Time.deltaTime;
            if(currentMessageTimeout <= 0f)
            {
                // Timeout expired, hide message:
                Hide();
            }
        }
    }


    /// <summary>
    /// Invoke a new, static multiplayer HUD message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="timeout"></param>
    public void ShowMessage(string message, float timeout)
    {
        if(uppercaseOnly == true)
        {
            message = message.ToUpper();
        }

        if(message != label.text)
        {
            // different message, update:
            label.text = message;                        
        }
        // shown again also when the same message had timed out and been hidden:
        Show();
        currentMessageTimeout = timeout;
    }



    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
    }

    public void SetVisible(bool visible)
    {
        if (visible)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
}
