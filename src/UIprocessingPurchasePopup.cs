/*
 * Shows a popup for an in-progress purchase. Open shows it in the connecting state, which loops a
 * dotted PROCESSING label through DotDotDot; SetAsCancelled stops that loop, shows the failure
 * text and the close button. The delayed overload shows connecting first, then switches to
 * cancelled after the delay if the popup is still active.
 */
using UnityEngine;
using System.Collections;

public class UIprocessingPurchasePopup : MonoBehaviour
{
	public UILabel connectingLabel;
    public UILabel failedLabel;
    public UILabel messageLabel;
    public GameObject closeBtn;
	
	public void Open()
	{
        gameObject.SetActive(true);
        SetAsConnecting();
	}
	
	public void Close()
	{
        gameObject.SetActive(false);
	}
	
	public void SetAsConnecting()
	{
        connectingLabel.alpha = 1f;
        failedLabel.alpha = 0;
        messageLabel.text = string.Empty;
        closeBtn.SetActive(false);
        
        // Unity can't start coroutines on an inactive object; stopping first keeps only one dot
        // loop running.
        if (gameObject.activeInHierarchy) {
            StopCoroutine("DotDotDot");
            StartCoroutine("DotDotDot");
        }
    }
    
    /// <summary>
	/// Method to display the cancelled state
	/// </summary>
	public void SetAsCancelled()
	{
        StopCoroutine("DotDotDot");
        connectingLabel.alpha = 0;
        failedLabel.alpha = 1;
        messageLabel.text = "YOUR PAYMENT WAS CANCELLED BEFORE IT WAS COMPLETED.";
        closeBtn.SetActive(true);
    }
    
    /// <summary>
	/// Cancel with delay
	/// </summary>
	public void SetAsCancelled(float delay)
	{
		gameObject.SetActive (true);
		SetAsConnecting ();
		// Started by name because delayedCancel is private and only reached through this call.
		StartCoroutine ("delayedCancel", delay);
	}
	
	private IEnumerator delayedCancel(float delay) {
		yield return new WaitForSeconds (delay);
		// Skips the switch if the popup is no longer active in the hierarchy when the delay ends.
		if (gameObject.activeInHierarchy) {
			SetAsCancelled ();
		}
	}

	private IEnumerator DotDotDot()
	{
		while (true) {
			// One cycle takes 1.6 seconds, with the first text appearing 0.4 seconds after the
			// loop starts.
			yield return new WaitForSeconds (0.40f);
			connectingLabel.text = "PROCESSING";
			yield return new WaitForSeconds (0.4f);
			connectingLabel.text = "PROCESSING.";
			yield return new WaitForSeconds (0.4f);
			connectingLabel.text = "PROCESSING..";
			yield return new WaitForSeconds (0.4f);
			connectingLabel.text = "PROCESSING...";
		}
	}
	
	public void OnCloseBtn()
	{
        Close();
	}
}
