/*
 * Shows a start light tree for two players by recolouring lamp objects and switching their flare
 * objects on or off. On Awake it registers itself with the Manager found on the "_manager" object,
 * clears every lamp and attaches to the first anchor. Callers then light stages per player through
 * stageA, stageB, yellow, green and red, and clear them with yellowOff or reset. The colours array
 * is read by fixed slot, so its order must match the inspector setup, and the mode picks which
 * slots the staging lamps use.
 */
using UnityEngine;

public class LightTreeController : MonoBehaviour {

	/// <summary>
	/// Selects the palette for staging lamps: globes read colours[0] and colours[1], LED reads
	/// colours[8] and colours[9].
	/// </summary>
	public enum lightTreeMode {globes, LED};
	
	/// <summary>
	/// Found in Awake, where this controller stores itself on it as lightTree.
	/// </summary>
	Manager m;
	
	public lightTreeMode type = lightTreeMode.globes;
	
	/// <summary>
	/// Lit and unlit colours for the staging A and B lamps, filled from colours by mode in Awake,
	/// reset and yellowOff; stageA and stageB read the lit one.
	/// </summary>
	Color stagingActiveColour, stagingInactiveColour;
	
	public Transform[] positions;
	/// <summary>
	/// Slots read by index: 0 lit yellow (and lit staging in globes mode), 1 unlit yellow (and
	/// unlit staging in globes mode), 2 lit green, 3 unlit green, 4 lit red, 5 unlit red, 6 lit
	/// staging B white, 7 unlit staging B white, 8 and 9 LED staging lit and unlit; reset reads up
	/// to slot 7 in globes mode and slot 9 in LED mode, so the array needs at least 8 or 10
	/// entries.
	/// </summary>
	public Color[] colours;
	/// <summary>
	/// Lamp objects per player and stage, recoloured through their renderer's material; an empty
	/// array just makes that stage do nothing.
	/// </summary>
	public GameObject[] _P1stagingA, _P1stagingB, _P1stagingBwhite, _P1yellow, _P1green, _P1red;
	public GameObject[] _P2stagingA, _P2stagingB, _P2stagingBwhite, _P2yellow, _P2green, _P2red;
	/// <summary>
	/// Flare objects paired with the lamps and only switched active or inactive; each group is
	/// toggled as a whole, except in the two-argument yellow, where flare j follows lamp j.
	/// </summary>
	public GameObject[] _flareP1stagingA, _flareP1stagingB, _flareP1stagingBwhite, _flareP1yellow, _flareP1green, _flareP1red;
	public GameObject[] _flareP2stagingA, _flareP2stagingB, _flareP2stagingBwhite, _flareP2yellow, _flareP2green, _flareP2red;
	
	void Awake() {
		// Both lookups are used without a check, so a missing "_manager" object or Manager
		// component makes this line throw.
		m = GameObject.Find("_manager").GetComponent<Manager>();
		m.lightTree = this;
		
		// Clearing here starts the tree dark, whatever state the lamps and flares were left in
		// within the scene.
		reset();
		setPosition(0);
		
		if (type == lightTreeMode.globes) {
			stagingActiveColour = colours[0];
			stagingInactiveColour = colours[1];
		}else{
			stagingActiveColour = colours[8];
			stagingInactiveColour = colours[9];
		}
		
	}
	

	
	/// <summary>
	/// Cam 1 picks positions[1]; any other value, including 0 or 2, picks positions[0].
	/// </summary>
	public void setPosition(int cam) {
		if (cam == 1) {
			transform.parent = positions[1]; 
		}else{
			transform.parent = positions[0];
		}
		// Reparenting keeps the world position, so the local offset is zeroed to snap the tree
		// onto the anchor.
		transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Returns both players' lamps to their unlit colours and hides every flare, including green
	/// and red, which no other method turns off.
	/// </summary>
	public void reset() {
		
		if (type == lightTreeMode.globes) {
			stagingActiveColour = colours[0];
			stagingInactiveColour = colours[1];
		}else{
			stagingActiveColour = colours[8];
			stagingInactiveColour = colours[9];
		}
		
		foreach(GameObject stagingA in _P1stagingA) stagingA.renderer.material.color=stagingInactiveColour;	
		foreach(GameObject stagingB in _P1stagingB) stagingB.renderer.material.color=stagingInactiveColour;	
		foreach(GameObject stagingBwhite in _P1stagingBwhite) stagingBwhite.renderer.material.color=colours[7];	
		foreach(GameObject yellow in _P1yellow) yellow.renderer.material.color=colours[1];	
		foreach(GameObject green in _P1green) green.renderer.material.color=colours[3];	
		foreach(GameObject red in _P1red) red.renderer.material.color=colours[5];	

		foreach(GameObject stagingA in _P2stagingA) stagingA.renderer.material.color=stagingInactiveColour;	
		foreach(GameObject stagingB in _P2stagingB) stagingB.renderer.material.color=stagingInactiveColour;	
		foreach(GameObject stagingBwhite in _P2stagingBwhite) stagingBwhite.renderer.material.color=colours[7];	
		foreach(GameObject yellow in _P2yellow) yellow.renderer.material.color=colours[1];	
		foreach(GameObject green in _P2green) green.renderer.material.color=colours[3];	
		foreach(GameObject red in _P2red) red.renderer.material.color=colours[5];	

		foreach(GameObject flareP1stagingA in _flareP1stagingA) flareP1stagingA.SetActive(false);
		foreach(GameObject flareP1stagingB in _flareP1stagingB) flareP1stagingB.SetActive(false);
		foreach(GameObject flareP1stagingBwhite in _flareP1stagingBwhite) flareP1stagingBwhite.SetActive(false);
		foreach(GameObject flareP1yellow in _flareP1yellow) flareP1yellow.SetActive(false);
		foreach(GameObject flareP1green in _flareP1green) flareP1green.SetActive(false);
		foreach(GameObject flareP1red in _flareP1red) flareP1red.SetActive(false);
		foreach(GameObject flareP2stagingA in _flareP2stagingA) flareP2stagingA.SetActive(false);
		foreach(GameObject flareP2stagingB in _flareP2stagingB) flareP2stagingB.SetActive(false);
		foreach(GameObject flareP2stagingBwhite in _flareP2stagingBwhite) flareP2stagingBwhite.SetActive(false);
		foreach(GameObject flareP2yellow in _flareP2yellow) flareP2yellow.SetActive(false);
		foreach(GameObject flareP2green in _flareP2green) flareP2green.SetActive(false);
		foreach(GameObject flareP2red in _flareP2red) flareP2red.SetActive(false);	
	}

	
	/// <summary>
	/// Clears one player's staging A, staging B, white and yellow lamps and flares but leaves green
	/// and red as they are; the palette is refreshed first so the unlit staging colour matches the
	/// current mode.
	/// </summary>
	public void yellowOff(int playerID) {
		if (type == lightTreeMode.globes) {
			stagingActiveColour = colours[0];
			stagingInactiveColour = colours[1];
		}else{
			stagingActiveColour = colours[8];
			stagingInactiveColour = colours[9];
		}
		
		// A playerID other than 1 or 2 changes nothing here or in any of the per-player methods
		// below.
		if (playerID == 1) {
			foreach(GameObject stagingA in _P1stagingA) stagingA.renderer.material.color=stagingInactiveColour;
			foreach(GameObject stagingB in _P1stagingB) stagingB.renderer.material.color=stagingInactiveColour;
			foreach(GameObject stagingBwhite in _P1stagingBwhite) stagingBwhite.renderer.material.color=colours[7];
			foreach(GameObject yellow in _P1yellow) yellow.renderer.material.color=colours[1];
			
			foreach(GameObject flareP1stagingA in _flareP1stagingA) flareP1stagingA.SetActive(false);
			foreach(GameObject flareP1stagingB in _flareP1stagingB) flareP1stagingB.SetActive(false);
			foreach(GameObject flareP1stagingBwhite in _flareP1stagingBwhite) flareP1stagingBwhite.SetActive(false);
			foreach(GameObject flareP1yellow in _flareP1yellow) flareP1yellow.SetActive(false);
		}
		if (playerID == 2) {
			foreach(GameObject stagingA in _P2stagingA) stagingA.renderer.material.color=stagingInactiveColour;
			foreach(GameObject stagingB in _P2stagingB) stagingB.renderer.material.color=stagingInactiveColour;
			foreach(GameObject stagingBwhite in _P2stagingBwhite) stagingBwhite.renderer.material.color=colours[7];
			foreach(GameObject yellow in _P2yellow) yellow.renderer.material.color=colours[1];
			
			foreach(GameObject flareP2stagingA in _flareP2stagingA) flareP2stagingA.SetActive(false);
			foreach(GameObject flareP2stagingB in _flareP2stagingB) flareP2stagingB.SetActive(false);
			foreach(GameObject flareP2stagingBwhite in _flareP2stagingBwhite) flareP2stagingBwhite.SetActive(false);
			foreach(GameObject flareP2yellow in _flareP2yellow) flareP2yellow.SetActive(false);		
		}			
	}

	
	/// <summary>
	/// Lights staging A for one player with the mode's active colour; like stageB, yellow, green
	/// and red, it only turns lamps on and leaves earlier stages lit.
	/// </summary>
	public void stageA (int playerID) {
	
		if (playerID == 1) {
			foreach(GameObject stagingA in _P1stagingA) stagingA.renderer.material.color=stagingActiveColour;			
			foreach(GameObject flareP1stagingA in _flareP1stagingA) flareP1stagingA.SetActive(true);
		}
		if (playerID == 2) {
			foreach(GameObject stagingA in _P2stagingA) stagingA.renderer.material.color=stagingActiveColour;			
			foreach(GameObject flareP2stagingA in _flareP2stagingA) flareP2stagingA.SetActive(true);
		}
	}

	public void stageB (int playerID) {
	
		if (playerID == 1) {
			foreach(GameObject stagingB in _P1stagingB) stagingB.renderer.material.color=stagingActiveColour;	
			foreach(GameObject flareP1stagingB in _flareP1stagingB) flareP1stagingB.SetActive(true);

			foreach(GameObject stagingBwhite in _P1stagingBwhite) stagingBwhite.renderer.material.color=colours[6];
			foreach(GameObject flareP1stagingBwhite in _flareP1stagingBwhite) flareP1stagingBwhite.SetActive(true);

			// In LED mode staging B hides the staging A flares, though the staging A lamps keep
			// their active colour; in globes mode both sets of flares stay on.
			if (type == lightTreeMode.LED) foreach(GameObject flareP1stagingA in _flareP1stagingA) flareP1stagingA.SetActive(false);
		}

		if (playerID == 2) {
			foreach(GameObject stagingB in _P2stagingB) stagingB.renderer.material.color=stagingActiveColour;	
			foreach(GameObject flareP2stagingB in _flareP2stagingB) flareP2stagingB.SetActive(true);

			foreach(GameObject stagingBwhite in _P2stagingBwhite) stagingBwhite.renderer.material.color=colours[6];
			foreach(GameObject flareP2stagingBwhite in _flareP2stagingBwhite) flareP2stagingBwhite.SetActive(true);

			if (type == lightTreeMode.LED) foreach(GameObject flareP2stagingA in _flareP2stagingA) flareP2stagingA.SetActive(false);
		}
	}

	public void yellow (int playerID) {
	
		if (playerID == 1) {
			foreach(GameObject yellow in _P1yellow) yellow.renderer.material.color=colours[0];	
			foreach(GameObject flareP1yellow in _flareP1yellow) flareP1yellow.SetActive(true);
		}
		if (playerID == 2) {
			foreach(GameObject yellow in _P2yellow) yellow.renderer.material.color=colours[0];	
			foreach(GameObject flareP2yellow in _flareP2yellow) flareP2yellow.SetActive(true);
		}		
	}

	/// <summary>
	/// Lights only the yellow lamp at index yellowID and dims the rest: with three lamps and
	/// yellowID 1, lamp 1 gets colours[0] while lamps 0 and 2 get colours[1]; a yellowID outside 0
	/// to Length-1 dims them all.
	/// </summary>
	public void yellow (int playerID, int yellowID) {
	
		if (playerID == 1) {
			for (int j = 0; j<_P1yellow.Length; j++) {
				if (j == yellowID){
					_P1yellow[j].renderer.material.color=colours[0];	
					// The flare array may be shorter than the lamp array, so a flare is touched
					// only where its index exists.
					if (j < _flareP1yellow.Length) _flareP1yellow[j].SetActive(true);
				}else {
					_P1yellow[j].renderer.material.color=colours[1];
					if (j < _flareP1yellow.Length) _flareP1yellow[j].SetActive(false);
				}
			}
		}
		if (playerID == 2) {
			for (int j = 0; j<_P2yellow.Length; j++) {
				if (j == yellowID) {
					_P2yellow[j].renderer.material.color=colours[0];	
					if (j < _flareP2yellow.Length) _flareP2yellow[j].SetActive(true);
				}else {
					_P2yellow[j].renderer.material.color=colours[1];	
					if (j < _flareP2yellow.Length) _flareP2yellow[j].SetActive(false);
				}
			}
		}
	}

		
	/// <summary>
	/// Lights the green lamps with colours[2]; only reset puts them back to colours[3] and hides
	/// their flares.
	/// </summary>
	public void green (int playerID) {
	
		if (playerID == 1) {
			foreach(GameObject green in _P1green) green.renderer.material.color=colours[2];	
			foreach(GameObject flareP1green in _flareP1green) flareP1green.SetActive(true);
		}
		if (playerID == 2) {
			foreach(GameObject green in _P2green) green.renderer.material.color=colours[2];	
			foreach(GameObject flareP2green in _flareP2green) flareP2green.SetActive(true);
		}		
	}

	
	/// <summary>
	/// Lights the red lamps with colours[4]; only reset puts them back to colours[5] and hides
	/// their flares.
	/// </summary>
	public void red (int playerID) {
	
		if (playerID == 1) {
			foreach(GameObject red in _P1red) red.renderer.material.color=colours[4];	
			foreach(GameObject flareP1red in _flareP1red) flareP1red.SetActive(true);
		}
		if (playerID == 2) {
			foreach(GameObject red in _P2red) red.renderer.material.color=colours[4];	
			foreach(GameObject flareP2red in _flareP2red) flareP2red.SetActive(true);
		}		
	}

}
