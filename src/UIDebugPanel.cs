using UnityEngine;

public class UIDebugPanel : MonoBehaviour
{

    public UILabel textLabel;
    
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
