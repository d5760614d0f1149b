/*
 * Runs one computer-driven drag-race car on Unity physics. Update reads race state into a 0-or-1
 * throttle once a reaction delay has passed, picks the gear from forward speed, drives the flame
 * effects and adds random mid-race kicks. FixedUpdate watches for the finish line, then applies
 * friction, drag, engine force and steering in that order. init must run first, because it caches
 * the rigidbody, transform and manager that every later method uses. resetVehicle must run between
 * races to put the car back at its spawn point and clear the per-race state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VehicleEngineOpponent : MonoBehaviour {

	public float enginePower;
	public bool hasFlames;
	public bool Parachute;

	private float[] skidmarkTime;

	/// <summary>
	/// Per-axis drag in the car's local space. UpdateDrag scales each axis by the square of the
	/// velocity on that axis.
	/// </summary>
	public Vector3 dragMultiplier = new Vector3(2, 5, 1);
	
	public Transform centerOfMass;

	public Animation anim;
	private Transform animT;
	
	private float currentSpeed;
	private float steer;
	private bool handbrake;
	private float wheelRadius = 0.4f;
	private WheelFrictionCurve wfc;
	/// <summary>
	/// Speed ceiling used by SetupGears, UpdateDrag and the turning helpers. setDifficulty can
	/// replace it.
	/// </summary>
	private float topSpeed = 2.52f;
	private int numberOfGears = 5;
	/// <summary>
	/// Extra drag added on top of dragMultiplier. FixedUpdate raises z after the finish, and
	/// resetVehicle clears it.
	/// </summary>
	private Vector3 brakingDrag;
	private float handbrakeXDragFactor = 0.5f;
	private float[] engineForceValues;
	private float[] gearSpeeds;
	private int currentGear;
	private float currentEnginePower;
	/// <summary>
	/// Copied from dragMultiplier.x in init. The drift branches in UpdateDrag and ApplySteering run
	/// only while dragMultiplier.x is below this copy.
	/// </summary>
	private float initialDragMultiplierX = 10;
	private float handbrakeTimer = 1;
	private float handbrakeTime;
	private Skidmarks skidmarks;
	private ParticleEmitter skidSmoke;
	private NPCSoundController sound;
	private bool canSteer;
	private Manager GameBrain;

	

	//DYNAMIC VALIABLES:
	private Vector3 randomSeed = new Vector3();
	/// <summary>
	/// Used as the exclusive upper bound of an integer draw. With 500, each racing frame has a
	/// 1-in-500 chance of a kick.
	/// </summary>
	public int midRaceKickChance = 500; //lower number ads more kicks. 
	public float midRaceKickStrength = 50;
	public float midRaceKickDecayRate = 0.01f;
	private int smokeCount;
	private int RandomLiftPower;
	private int RandomSteerPower;
	private int RandomRollPower;
	private int speedRandomOffset;
	
	int maximumTurn = 15;
	int minimumTurn = 10;
	
	//REACTION TIME FUNCTIONS
	private bool driverHasReacted = false;
	private float reactionTimer = 0;

	//ANIMATION
	public Animation parachute;
	
	//Finish line stuff
	private GameObject finishLine_marker;
	/// <summary>
	/// World z of the finish marker. It stays 0 until setFinishLine runs.
	/// </summary>
	private float finishLine;
	
	//future games var
	private float accelerationTimer;
	
	//speedo hide
	private float timer;
	
	private UIController ui;
	private bool lineCrossed;
	private float startDistance;
	private float distanceTraveled;

	private float maxDistSkids;
	private Transform t;
	private Rigidbody r;

	//loadout meshes
	public GameObject originalMesh;
	public MeshRenderer originalBody;
	public GameObject altMesh;

	public Transform[] frontWheels;

	public Wheel[] wheels;

	//MESH SHADOW STUFF
	public GameObject groundShadow;
	public Transform shadowHeightIndicator;//shadow reference for orientation
	public Material groundShadowMaterial;

	//new livery code
	public GameObject[] liveryParts;
	private float wheelIndex;

	//FLAMES FX
	public GameObject flameLight;
	public Color flameLightRed;
	public Color flameLightBlue;
	public Material flameMaterial;
	public Texture flamesRed;
	public Texture flamesBlue;
	public List<Renderer> flameSprites = new List<Renderer>();
	public Vector2[] flameFrames;
	public float flameTimeout;
	public GameObject flamesGroup;
	[HideInInspector]
	public Vector3 FlamesScale;

	//new boost stuff
	[HideInInspector]
	public Transform sp;
	[HideInInspector]
	public float throttle;
	[HideInInspector]
	public Transform FlamesT;
	public Transform flamesParent; //Flames parent, where the flames script sits
	[HideInInspector]
	public float maxSpeed;
	[HideInInspector]
	public float reactionTime;
	[HideInInspector]
	public bool canDrive;
	[HideInInspector]
	public int GUI_throttle;
	[HideInInspector]
	public bool GUI_reverse;
	[HideInInspector]
	public bool GUI_brake;

	/// <summary>
	/// Follows the car's height and pitch/roll, lifted by 0.027, while the shadow keeps its own x,
	/// z and yaw.
	/// </summary>
	private void LateUpdate() {
		if(shadowHeightIndicator==null) return;		
		groundShadow.transform.position=new Vector3(groundShadow.transform.position.x,shadowHeightIndicator.position.y+0.027f,groundShadow.transform.position.z);		
		groundShadow.transform.eulerAngles=new Vector3(shadowHeightIndicator.eulerAngles.x,groundShadow.transform.eulerAngles.y,shadowHeightIndicator.eulerAngles.z);			
	}
	/// <summary>
	/// Makes no change unless all three mesh references are set. The original type shows the original
	/// mesh and body, and any other type shows the alternate mesh.
	/// </summary>
	public void SwitchMeshType(VehicleEnginePlayer.meshType mesh)
	{
		if(altMesh != null && originalMesh != null && originalBody != null){
			if(mesh == VehicleEnginePlayer.meshType.original)
		  	{
				originalMesh.SetActive(true);
				originalBody.enabled = true;
				altMesh.SetActive(false);
				
		  	}
		  	else
		  	{
				originalMesh.SetActive(false);
				originalBody.enabled = false;
				altMesh.SetActive(true);
			}
		}
    }

	public void setFlamesToBlue() {
		// Reading material on each renderer changes that renderer's own instance, so the texture
		// swap reaches each flame sprite.
		flameLight.light.color = flameLightBlue;
		
		foreach (Renderer sprite in flameSprites)
		sprite.material.mainTexture = flamesBlue;
	}
	
	public void setFlamesToRed() {
		flameLight.light.color = flameLightRed;
		
		foreach (Renderer sprite in flameSprites)
		sprite.material.mainTexture = flamesRed;
	}
	
	/// <summary>
	/// Collects every renderer under flamesGroup, so repeated calls rebuild the list without
	/// duplicates. It stores the group's current scale as the "on" scale, because Update shrinks
	/// the group to zero whenever flames are off.
	/// </summary>
	public void setupFlames() {
		
		flameSprites.Clear();
		foreach (Renderer sprite in flamesGroup.GetComponentsInChildren<Renderer>()) {
			flameSprites.Add(sprite);
		}
		setFlamesToRed();
		flamesGroup.transform.parent = flamesParent;
		FlamesScale = flamesGroup.transform.localScale;
	}
	
	/// <summary>
	/// The manager and interface are looked up by object name and must exist. r is assigned before
	/// SetupCenterOfMass needs it. SetupGears reads topSpeed at this moment, so a later
	/// setDifficulty does not change gear limits unless SetupGears runs again.
	/// </summary>
	public void init() {
		
		//find var
		GameBrain = GameObject.Find("_manager").GetComponent<Manager>();
		ui = GameObject.Find("_interface").GetComponent<UIController>();
		sound = GetComponent<NPCSoundController>();
		
		//find components
		t = transform;
		r = rigidbody;
		
		//animation resets
		resetParachute();
		
		//DYANMIC VARIABLES RESETS
		resetRandomSeed();
		
		
		//FUTURE GAMES VARIABLES:
		accelerationTimer = Time.time;
		wfc = new WheelFrictionCurve();
		wfc.extremumSlip = 1;
		wfc.extremumValue = 50;
		wfc.asymptoteSlip = 2;
		wfc.asymptoteValue = 25;
		wfc.stiffness = 1;

		SetupCenterOfMass();
		
		// Makes the two values equal, so UpdateDrag and ApplySteering start on their non-drift
		// branches.
		initialDragMultiplierX = dragMultiplier.x;
		
		
		SetupGears();
		
		setupFlames();
	}
	
	public void setFinishLine() {
		finishLine_marker = GameObject.Find("finish line");
		finishLine = finishLine_marker.transform.position.z;
	}

	/// <summary>
	/// Assigns the shared material first, then sets the livery texture on the renderer's first
	/// material slot.
	/// </summary>
	public void initPaintwork(Material shader, Texture livery) {
		for (int i = 0; i < liveryParts.Length; i++) {
			liveryParts[i].renderer.material = shader;
			liveryParts[i].renderer.materials[0].mainTexture = livery;
		}
	}
	
	/// <summary>
	/// Linear ramp from 2.2 to 2.54 over handicapLimit wins. With handicapLimit 10 and 5 wins, the
	/// step is 0.034 and topSpeed becomes 2.37. Past the limit it returns early and keeps the
	/// previous topSpeed.
	/// </summary>
	public void setDifficulty() {
		int wins = GameBrain.getWins();
		if (wins > GameBrain.handicapLimit) return;
		
		float minSpeed = 2.2f;
		float maxSpeed = 2.54f;
		
		float diff = maxSpeed - minSpeed;
		
		diff /= GameBrain.handicapLimit;
		
		topSpeed = minSpeed + diff*wins;
		if (topSpeed < minSpeed) topSpeed = minSpeed;
		if (topSpeed>maxSpeed) topSpeed = maxSpeed;
	}

	/// <summary>
	/// Plays launch02 at normal speed, then crossfades to idle once it ends. playLaunchAnim does
	/// the same.
	/// </summary>
	public void playSkiddyAnim() {
		anim["launch01"].speed = 1;
		anim["launch02"].speed = 1;
		anim.Play("launch02");
			anim.CrossFadeQueued("idle", 0.3f, QueueMode.CompleteOthers);

	}
	
	public void playLaunchAnim() {
		anim["launch01"].speed = 1;
		anim["launch02"].speed = 1;
		anim.Play("launch02");
			anim.CrossFadeQueued("idle", 0.3f, QueueMode.CompleteOthers);

	}


	
	public void Update()
	{
		Vector3 relativeVelocity = t.InverseTransformDirection(r.velocity);
		
		// Get input
		GetInput();

		// Wheel graphics update only while the first livery part is on screen. Physics does not
		// depend on them.
		if (liveryParts[0].renderer.isVisible)
		{
			// Update the wheel graphics
			UpdateWheelGraphics(relativeVelocity);
		}
        UpdateGear(relativeVelocity);

		if(throttle>0 && hasFlames) {

			flameLight.light.intensity=5;
			flamesGroup.transform.localScale=FlamesScale;
			// Draws an index from 0 to 13, so flameFrames needs at least 14 entries.
			int frame = UnityEngine.Random.Range(0,14);
			foreach (Renderer flameSprite in flameSprites) {
				flameSprite.material.mainTextureOffset=flameFrames[frame];
			}
		} else {
			flameLight.light.intensity=0;
			flamesGroup.transform.localScale=Vector3.zero;
		}

        if (GameBrain.legacyMode.racing&&!GameBrain.NPC_finishedRace) timer += Time.deltaTime * 1.0f;
        if (GameBrain.legacyMode.racing)
        {
            distanceTraveled = t.position.z - startDistance;

            //DYNAMIC RANDOMNESS:
            if (randomSeed.magnitude < 1 && randomSeed.magnitude > -1)
            {
                randomSeed = Vector3.zero;
                smokeCount = 0;
            }
            else
            {
                randomSeed = Vector3.Lerp(randomSeed, Vector3.zero, midRaceKickDecayRate);
                smokeCount = (int)(Mathf.Lerp(2, 200, 0.2f));
            }

            if (throttle > 0.0f)
            {
                // currentSpeed is the forward speed doubled. maxSpeed keeps the peak value until
                // resetVehicle zeroes it.
                currentSpeed = relativeVelocity.z * 2.0f;

                if (currentSpeed > maxSpeed)
                {
                    maxSpeed = currentSpeed;
                }
            }
                // No kicks occur after the car crosses the finish line.
                int kickRoll = UnityEngine.Random.Range(0, midRaceKickChance);
                if (kickRoll == 0 && !lineCrossed)
                {
                    resetRandomSeedMidRace();
                }
        }		
	}

	/// <summary>
	/// With minMax at 0 every component comes out 0, so each run starts with no kick.
	/// </summary>
	public void resetRandomSeed() {
		int minMax = 0;
		randomSeed.x =UnityEngine.Random. Range(-minMax, minMax);
		randomSeed.y =UnityEngine.Random. Range(-minMax, minMax);
		randomSeed.z =UnityEngine.Random. Range(-minMax, minMax);
	}

	/// <summary>
	/// Must be started as a coroutine. The body is made kinematic while it is moved to spawn point
	/// 2, then physics returns after a 0.01 s wait with zero velocity. startDistance is the spawn z
	/// that distanceTraveled is measured from.
	/// </summary>
	public IEnumerator resetVehicle(int delay) {
		resetParachute();
		r.isKinematic = true;
		t.position = GameBrain.spawnPoint[2].position;
		brakingDrag = Vector3.zero;
		t.rotation = Quaternion.identity;
		startDistance = GameBrain.spawnPoint[2].position.z;
		resetRandomSeed();
		reactionTimer = 0;
		driverHasReacted = false;
		timer = 0;
		yield return new WaitForSeconds(0.01f);
		r.isKinematic = false;
		r.velocity = Vector3.zero;
		
		//Line crossigng:
		maxSpeed = 0;
		lineCrossed = false;
		anim.Stop();
		anim.Play("idle", PlayMode.StopAll);
	}

	/// <summary>
	/// Does nothing on cars without a parachute. Plays the deploy clip, then loops into deployed
	/// after it.
	/// </summary>
	public void deployParachute() {
		if (!Parachute) return;
		parachute["deploy"].speed = 1;	
		parachute["deployed"].speed = 1;			
		parachute.Play("deploy");    
		parachute.PlayQueued("deployed", QueueMode.CompleteOthers);    
	}
	
	/// <summary>
	/// Holding both clips at time 0 with speed 0 freezes the parachute on the first frame of
	/// deploy.
	/// </summary>
	public void resetParachute() {
		parachute["deploy"].time = 0;
		parachute["deploy"].speed = 0;
		parachute["deployed"].time = 0;
		parachute["deployed"].speed = 0;
		parachute.Play("deploy");    
	}

	void FixedUpdate()
	{

		// Fires once per run, guarded by lineCrossed. A braking z of 3 makes the forward drag
		// multiplier 1 + 3 = 4 with the default dragMultiplier.
		if(t.position.z>finishLine && !lineCrossed) {
			deployParachute();
			brakingDrag.z = 3;
			lineCrossed = true;
			GameBrain.opponentCrossFinishline();
		}

		Vector3 relativeVelocity = t.InverseTransformDirection(r.velocity);
		
		// Gather normalized input, and determine the state of
		// this vehicle
		CalculateState();
		
		// Update functions
		UpdateFriction(relativeVelocity);
		UpdateDrag(relativeVelocity);
		CalculateEnginePower(relativeVelocity);
		ApplyThrottle(canDrive, relativeVelocity);
		ApplySteering(canSteer, relativeVelocity);
	}

	// Apply changes to the center of mass
	public void SetupCenterOfMass()
	{
		if (centerOfMass != null)
		{
			r.centerOfMass = centerOfMass.localPosition;
		}
	}
	
	// Initialize the gears and their associated engien forces
	public void SetupGears()
	{
		// Temporary values
		engineForceValues = new float[numberOfGears];
		// Each gear adds a quarter of the remaining span. With topSpeed 2.52 the limits are about
		// 0.63, 1.10, 1.46, 1.72 and 1.92. speedExponent is then 2.52 / 1.92 ≈ 1.31, and
		// first-gear force is 0.63² × 1.31 ≈ 0.52.
		gearSpeeds = new float[numberOfGears];
		
		// The value for the delta speed (each gear's relative freedom)
		float remainingSpeed = topSpeed;
		
        // Calculate the speed limit for each gear
        for(int i = 0; i < numberOfGears; i++)
        {
                if(i > 0)
                        gearSpeeds[i] = remainingSpeed / 4.0f + gearSpeeds[i - 1];
                else
                        gearSpeeds[i] = remainingSpeed / 4.0f;
                remainingSpeed -= remainingSpeed / 4.0f;
        }
        
        // Determine how strong the engine should be at each gear. This is
        // necessary due to the fact that wheel torque would otherwise make the top
        // speed different in first gear than in fifth gear.
        float speedExponent = topSpeed / gearSpeeds[gearSpeeds.Length - 1];
        for(int i = 0; i < numberOfGears; i++)
        {
                float gearSpeedSquared = gearSpeeds[i] * gearSpeeds[i];
                engineForceValues[i] = gearSpeedSquared * speedExponent;
        }
	}

	// Determine throttle from race state and the driver's reaction time
	public void GetInput()
	{
		bool canRace = false;
		if (GameBrain.legacyMode.racing) canRace = true;
		
		// The reaction delay counts only while racing and stops once the driver has reacted.
		if (canRace&&!driverHasReacted) reactionTimer+=Time.deltaTime;
		
		if (reactionTimer>reactionTime) {
			// This block runs on the first frame past the delay only. It starts the take-off
			// sound, records the reaction time, marks the start of elapsed-time timing and plays
			// the launch animation.
			if (!driverHasReacted) {
				sound.takeOff(true);
				GameBrain.opponent.RT = reactionTime;
				ui.updateOpponentScoreboard();
				GameBrain.ETbeginTimeOpponent = Time.time;
				playLaunchAnim();
			}
			driverHasReacted = true;
		}
		// Throttle is all-or-nothing. It stays 0 after the manager marks the NPC finished.
		if (canRace && driverHasReacted && !GameBrain.NPC_finishedRace) throttle = 1;
		else throttle = 0;
	}
	
	// Update the graphics of the wheel colliders
	public void UpdateWheelGraphics(Vector3 relativeVelocity)
	{
		wheelIndex = -1;
		// For each wheel...
		foreach(Wheel wheelInfo in wheels)
		{
			wheelIndex++;
			// Create a temporary hit value, then check if the wheel is grounded
            WheelCollider wheelCollider = wheelInfo.collider;
            WheelHit hit = new WheelHit();
			// A grounded wheel takes the rigidbody's velocity at the contact point in the wheel
			// graphic's frame. An airborne wheel keeps its last groundSpeed and only decays
			// wheelVelo.
			if (wheelCollider.GetGroundHit(out hit))
			{
				// Determine the velocity of the wheel graphic on the ground
				wheelInfo.wheelVelo = r.GetPointVelocity(hit.point);
				
				// Transform the ground velocity so we can lock the axis we don't
				// want it to be effected by...
				wheelInfo.groundSpeed = wheelInfo.wheelGraphic.InverseTransformDirection(wheelInfo.wheelVelo);
				
			}
			else
			{
                if (wheelInfo.steerWheel)
                {
                    wheelInfo.wheelVelo *= 0.9f;
                }
                else
                {
                    wheelInfo.wheelVelo *= 0.9f * (1.0f - throttle);
                }
			}
			
			// Calculate the wheel's rotation, and spin it accordingly to it's speed
		if (wheelInfo.steerWheel)
			{
				Vector3 localAngles = wheelInfo.wheelGraphic.parent.localEulerAngles;
				localAngles.y = steer * maximumTurn;
				wheelInfo.wheelGraphic.parent.localEulerAngles = localAngles;
				// The y component of the local velocity divided by the radius gives radians per
				// second, which are converted to degrees and scaled by 0.6. Steered wheels also
				// yaw by steer × 15°.
				wheelInfo.tireGraphic.Rotate (Vector3.left * (wheelInfo.groundSpeed.y / wheelRadius) * Time.deltaTime * 180/Mathf.PI * 0.6f);
			}
			else if(!handbrake && wheelInfo.driveWheel)
			{
				wheelInfo.tireGraphic.Rotate (Vector3.left * (wheelInfo.groundSpeed.y / wheelRadius) * Time.deltaTime * 180/Mathf.PI * 0.6f);
			}
		}

	}
	
	// Update the gear we are in
	public void UpdateGear(Vector3 relativeVelocity)
	{
		// Counts thresholds passed among the first four limits, so the gear ranges from 0 to 4.
		// For example, 1.2 passes 0.63 and 1.10 but not 1.46, which gives gear 2.
		currentGear = 0;
		for(int i = 0; i < numberOfGears - 1; i++)
		{
			if(relativeVelocity.z > gearSpeeds[i])
			{
				currentGear = i + 1;
			}	
		}
	}

	// Update how much the vehicle will drag in this state. This helps
	// create drift / needed speed.
	public void UpdateDrag(Vector3 relativeVelocity)
	{
		// Each component is the negative velocity times its absolute value, so drag always opposes
		// motion and grows with the square of speed.
		Vector3 relativeVelocityPow2 = new Vector3(
		                                           -relativeVelocity.x * Mathf.Abs(relativeVelocity.x),
		                                           -relativeVelocity.y * Mathf.Abs(relativeVelocity.y),
		                                           -relativeVelocity.z * Mathf.Abs(relativeVelocity.z));
		Vector3 dragForce = Vector3.Scale(dragMultiplier + brakingDrag, relativeVelocityPow2);
		if (initialDragMultiplierX > dragMultiplier.x)
		{
			dragForce.x /= relativeVelocity.magnitude / (topSpeed / (1 + 2 * handbrakeXDragFactor));
			
            dragForce.z *= (1 + Mathf.Abs(Vector3.Dot(r.velocity.normalized, t.forward)));
			
			dragForce += r.velocity * Mathf.Clamp01(r.velocity.magnitude / topSpeed);
		}
		else
		{
			dragForce.x *= topSpeed / relativeVelocity.magnitude;
		}
		
		// At under 5 lateral speed without handbrake, sideways drag becomes linear so small slides
		// settle.
		if (Mathf.Abs(relativeVelocity.x) < 5 && handbrake == false)
		{
			dragForce.x = -relativeVelocity.x * dragMultiplier.x;
		}
		
		// The force is converted back to world space and scaled by mass and frame time.
		r.AddForce(t.TransformDirection(dragForce) * r.mass * Time.deltaTime);
	}

	// Update how grippy the car is. As we go faster, the slideage and traction should
	// decrease.
	public void UpdateFriction(Vector3 relativeVelocity)
	{
		// Grip drops with the square of lateral speed. At 10 sideways, extremum is 300 − 100 = 200
		// and asymptote is 150 − 50 = 100, and both reach 0 at about 17.3 sideways.
		float lateralSpeedSq = relativeVelocity.x * relativeVelocity.x;
		wfc.extremumValue = Mathf.Clamp(300 - lateralSpeedSq, 0, 300);
		wfc.asymptoteValue = Mathf.Clamp(150 - lateralSpeedSq / 2, 0, 150);
		
        foreach (Wheel wheelInfo in wheels)
		{
			wheelInfo.collider.sidewaysFriction = wfc;
            wheelInfo.collider.forwardFriction = wfc;
		}
	}

	public void CalculateEnginePower(Vector3 relativeVelocity)
	{
		if (throttle == 0.0f)
		{
			// With throttle off, power decays by 200 per second down to 0. Any throttle restores
			// full enginePower immediately.
			currentEnginePower -= Time.deltaTime * 200;
			if (currentEnginePower < 0)
				currentEnginePower = 0;
			return;
		}
		currentEnginePower = enginePower;
	}
	
	// Calculate if we can drive or steer based on wheel state
	public void CalculateState()
	{
		// Driving or steering counts as possible if at least one grounded wheel of that kind
		// exists.
		canDrive = false;
		canSteer = false;
        foreach (Wheel wheelInfo in wheels)
		{
			if (wheelInfo.collider.isGrounded)
			{
				if (wheelInfo.steerWheel) canSteer = true;
				if (wheelInfo.driveWheel) canDrive = true;
			}
		}
	}

	public void resetRandomSeedMidRace() {
		// The kick is only along world z and never positive, so it slows the car. With strength 50
		// it adds up to −10 acceleration through the 0.2 factor in ApplyThrottle.
		randomSeed.z = UnityEngine.Random.Range(-midRaceKickStrength, 0);
		playSkiddyAnim();
	}
	
	// Apply forces and torque to the vehicle to make it
	// move.
	public void ApplyThrottle(bool canDrive, Vector3 relativeVelocity)
	{
		// If we're allowed to drive, create the correct forces depending on which
		// way the vehicle is supposed to drive
		if (canDrive == true && throttle != 0.0f)
		{
			// Throttle and brake forces
			float throttleForce = 0;
			float brakeForce = 0;
			
			// If we are driving the same way we are relatively traveling, use the
			// current engine power, otherwise use the current gear's power.
			if (HaveTheSameSign(relativeVelocity.z, throttle))
			{
				if (handbrake == false)
				{
					throttleForce = Mathf.Sign(throttle) * currentEnginePower * r.mass;
				}
			}
			else
			{
				brakeForce = Mathf.Sign(throttle) * engineForceValues[0] * r.mass;
			}
			r.AddForce(randomSeed*0.2f+t.forward*Time.deltaTime* (throttleForce + brakeForce), ForceMode.Acceleration);
		}
	}
	
	// Apply rotation to the vehicle to make it turn.
	public void ApplySteering(bool canSteer, Vector3 relativeVelocity)
	{
		if (canSteer)
		{
			// The vehicle turns based on the steering, current speed, and current
			// time.
			float steeringRadius = 3 / Mathf.Sin((90 - steer * 30) * Mathf.Deg2Rad);
			float turnAngle = EvaluateSpeedToTurn(r.velocity.magnitude);
			
			// Turn rate follows forward speed over the radius, limited to a tenth of the
			// speed-based turn value.
			float turnRate = Mathf.Clamp(relativeVelocity.z / steeringRadius, (-turnAngle / 10), (turnAngle / 10));
			
			// Apply the turning
			t.RotateAround(
			                  t.position + t.right * steeringRadius * steer,
			                  t.up,
			                  turnRate * Mathf.Rad2Deg * Time.deltaTime * steer);
			
			
			Vector3 center = t.position + t.right * steeringRadius * steer;
			Vector3 point = center + Vector3.up * 5;
			Debug.DrawLine( center, point,Color.red );
			
			if (initialDragMultiplierX > dragMultiplier.x)
			{	
				// With no steer input, drift direction is random while yaw rate is under 1,
				// otherwise it follows the current yaw rate. The car pivots around the midpoint of
				// the first two front wheels.
				float drift = Mathf.Sign(steer);
				
				if (steer == 0)
				{
					if (r.angularVelocity.y < 1)
					{
						drift = UnityEngine.Random. Range(-1f, 1f);
					}
					else
					{
						drift = r.angularVelocity.y;
					}
				}
				t.RotateAround(
				                  t.TransformPoint((frontWheels[0].localPosition + frontWheels[1].localPosition) * 0.5f),
				                  t.up,
				                  r.velocity.magnitude * Mathf.Clamp01(1 - r.velocity.magnitude / topSpeed) * drift * Time.deltaTime * 2);
			}
		}
	}
	
	public bool HaveTheSameSign(float first, float second)
	{
		return Mathf.Sign(first) == Mathf.Sign(second);
	}
	
	// Get an input as between maximumTurn (lowest speed) and minimumTurn
	// (highest speed)
	public float EvaluateSpeedToTurn(float speed)
	{
		// Returns 10 above half topSpeed, 15 at rest and 12.5 at a quarter of topSpeed.
		if (speed > topSpeed / 2)
		{
			return minimumTurn;
		}
		var normalizedTurn = 1 - speed / (topSpeed / 2);
		return minimumTurn + normalizedTurn * (maximumTurn - minimumTurn);
	}
	
	// Limit an input to 1, take the remaining and add it to the regular
	// value.
	public float EvaluateNormPower(float normPower)
	{
		// The two branches meet at 1: 10 − 9 = 1 and 1.9 − 0.9 = 1. An input of 0.5 gives 5.5, and
		// 2 gives 0.1.
		if (normPower < 1)
		{
			return 10 - normPower * 9;
		}
		else
		{
			return 1.9f - normPower * 0.9f;
		}
	}

	public float GetGearState()
	{
			Vector3 relativeVelocity = t.InverseTransformDirection(r.velocity);
		
			// Uses the lower speed limit of the current gear, or 0 in first, and the fraction of the
			// current gear's span above it. Each gear adds 0.1 to the result, and the fraction is
			// scaled by 1 − 0.1 × gear.
			float gearLowerSpeed = currentGear == 0 ? 0 : gearSpeeds[currentGear - 1];
			
			return (relativeVelocity.z - gearLowerSpeed) / (gearSpeeds[currentGear] - gearLowerSpeed) * (1.0f - currentGear * 0.1f) + currentGear * 0.1f;
	}
	

}
