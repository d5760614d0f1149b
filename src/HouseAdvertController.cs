using UnityEngine;

public class HouseAdvertController : MonoBehaviour {

	// assign a TweenColor to play when the advert appears
	public TweenColor advert;
	
	public BoxCollider button;
	
	public float respawnTime = 30;
	public int chance = 3;
	
	private float advertTime;
	private bool advertVisible = false;
	// Use this for initialization
	
	void Start () 
	{
		advertTime = Time.time;
		
		button.enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		float t = Time.time;

		if(t > advertTime+respawnTime)
		{
			advertTime = t;
			if(Random.Range(0,chance) == 0)
			{
				if(advertVisible == true)
				{
					advert.Play(true);
					advertVisible = false;
					button.enabled = false;
				}
		
				else
				{
					advert.Play(false);
					advertVisible = true;
					button.enabled = true;
				}
			}
		}
	}
}
