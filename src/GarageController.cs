using UnityEngine;

public class GarageController : MonoBehaviour {
	
	private Manager m;
	private UIController ui;
	
	
	// An array of game objects for all the trailer components
	public GameObject[] trailer_parts;
	
	// An array of game objects for all the truck components
	public GameObject[] truck_parts;
	
	// An array of gamem objects that represent additional stuff around the garage - things that get purchased
	public GameObject[] stuff;
	
	
	private int level;
	
	void Awake()
	{
		m = GameObject.Find("_manager").GetComponent<Manager>();
		
		ui = GameObject.Find("_interface").GetComponent<UIController>();
			
	}
	
	public void loadLevel (int newLevel)
	{
		level = newLevel;
		
		level++;
		
		for(int i = 0; i < level; i++ )
		{
			stuff[i].SetActive(true);
		}
		
		for(int i = level; i < stuff.Length; i++ )
		{
			stuff[i].SetActive(false);
		}
	}
	
	// Load the proper hand painted paintwork for a given class
	
	public void initPaintwork( int classID )
	{
		// Set the trailer texture
		for( int i = 0; i < trailer_parts.Length; i++ )
		{
			trailer_parts[i].renderer.materials[0].mainTexture = Resources.Load<Texture>("trailer " + classID.ToString("00"));
			
			
		}
		
		// Set the truck texture
		for( int i = 0; i < truck_parts.Length; i++ )
		{
			truck_parts[i].renderer.materials[0].mainTexture = Resources.Load<Texture>("truck " + classID.ToString("00"));
			
			
		}
		
	}
	

  
	
}
