/*
 * Simulates a rigidbody drag car and keeps its visuals in step with the physics. Init resets the
 * car for a run, launch or PlayBurnoutAnim start it, and StopBurnout then sets engine power, tyre
 * grip and kick strength. Each physics step, FixedUpdate finds which wheels touch the ground, then
 * applies friction, drag, throttle with random sideways and yaw kicks, and steering, in that
 * order. Each frame, Update drives wheel spin, skid marks, smoke, rev sounds and exhaust flames,
 * and decays the kick seed that ApplyThrottle reads. Finish, flip and stuck checks report to the
 * Manager found on the "_manager" object.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class VehicleEnginePlayer : MonoBehaviour
{
    public float frontFriction = 4;
    public float rearFriction = 2;

    /// <summary>
    /// Per-axis drag factors in the car's local space (x sideways, y vertical, z forward), used by
    /// UpdateDrag; the tiny z value leaves forward speed almost free until brakingDrag adds to it.
    /// </summary>
    public Vector3 dragMultiplier = new Vector3(10, 10, 0.001f);
    public float SteeringSensitivity = 7f;
    public float maximumTurn = 15;
    public float minimumTurn = 5;
    public int SteeringSpeedDecay = 1000;
    /// <summary>
    /// Base kick strengths. The physics reads the underscore copies made by
    /// setKickStrengthMultiplier, so a change here has no effect until that method runs again.
    /// </summary>
    public int launchKickSteering = 400;
    public float launchKickSideways = 0.2f;
    public float launchKickMax = 50;
    public float allKicksFalloff = 0.02f;
    public float midRaceKickStrength = 50f;
    /// <summary>
    /// Larger values make mid-race kicks rarer: at about 30 frames a second, roughly one frame in
    /// this many re-rolls the kick seed.
    /// </summary>
    public int midRaceKickChance = 500;
	public int rollDampening = 10;

	public List<Renderer> flameSprites = new List<Renderer>();

	/// <summary>
	/// Engine power at which the launch kick is least amplified in ApplyThrottle; power above it
	/// scales the sideways kick up.
	/// </summary>
	[HideInInspector] public float baseEnginePower = 5.3f;

    /// <summary>
    /// Given in miles per hour; Init converts it to metres per second in topSpeed, which
    /// EvaluateSpeedToTurn and UpdateDrag read, so a second Init gives the same value.
    /// </summary>
    private float topSpeedMilesPerHour = 5;
    private float topSpeed;
    private int numberOfGears = 5;
    private float resetTime = 5f;

    /// <summary>
    /// Scaled copies of the public kick fields. They stay zero until setKickStrengthMultiplier
    /// runs, so before that the sideways kick, the yaw kick and the mid-race seed range are all
    /// zero.
    /// </summary>
    private int _launchKickSteering;
    private float _launchKickSideways;
    private float _midRaceKickStrength;

    private float handbrakeXDragFactor = 0.5f;

    private float handbrakeTimer = 1f;
    private float wheelRadius = 0.9f;

    private bool sparks = true;
    /// <summary>
    /// Starts far below any position FixedUpdate compares against, so the first tracked step never
    /// matches it.
    /// </summary>
    private float lastZ = -99999f;
    public enum meshType {original, alternative};

    /// <summary>
    /// Shows either the original mesh with its body renderer or the alternative mesh, never both;
    /// if any of the three references is missing, nothing changes.
    /// </summary>
    public void SwitchMeshType(meshType mesh)
    {
       // check if references aren't null
       if(altMesh == null || originalMesh == null || originalBody == null)
       {
           return;
       }
        
        if(mesh == meshType.original)
        {
            originalMesh.SetActive (true);
            originalBody.enabled = true;
            altMesh.SetActive (false);
        }
        else
        {
            originalMesh.SetActive (false);
            originalBody.enabled = false;
            altMesh.SetActive (true);
        }
    }

    /// <summary>
    /// This allows us to setup bonused kick percentages globally by subtracting the percentage and THEN
    /// using the main copy of kick strength to run the numbers
    /// </summary>
    /// <param name="percentReduction"></param>
    public void setKickStrengthMultiplier(float percentReduction)
    {
        // Turns a percent reduction into a factor: 25 gives (100 - 25) * 0.01 = 0.75, so
        // launchKickSteering 400 becomes 300, launchKickSideways 0.2 becomes 0.15 and
        // midRaceKickStrength 50 becomes 37.5. Because the public fields are read each time,
        // repeated calls do not compound.
        float multiplier = (100f - percentReduction) * 0.01f;

        _launchKickSteering = Mathf.RoundToInt (launchKickSteering * multiplier);
        _launchKickSideways = launchKickSideways * multiplier;
        _midRaceKickStrength = midRaceKickStrength * multiplier;
    }

    public void setFlamesToBlue()
    {
        // Changes the light colour and every flame renderer's texture together; flameSprites must
        // already be filled, which setupFlames does.
        flameLight.light.color = flameLightBlue;

        foreach (Renderer flame in flameSprites)
        {
            flame.material.mainTexture = flamesBlue;
        }
    }

    public void setFlamesToRed()
    {
        flameLight.light.color = flameLightRed;

        foreach (Renderer flame in flameSprites)
        {
            flame.material.mainTexture = flamesRed;
        }
    }

    public void setupFlames()
    {
        // Rebuilds the list from flamesGroup's child renderers, so calling this again does not
        // duplicate entries.
        flameSprites.Clear();

        Renderer[] flameRenderers = flamesGroup.GetComponentsInChildren<Renderer>();

        foreach (Renderer flame in flameRenderers)
        {
            flameSprites.Add(flame);
        }

        setFlamesToRed();

        // Saves the authored scale, then collapses it to zero. Update restores FlamesScale while
        // throttle is held and zeroes it otherwise, so the flames start hidden.
        flamesGroup.transform.parent = flamesParent;
        FlamesScale = flamesGroup.transform.localScale;
        flamesGroup.transform.localScale = Vector3.zero;
    }

    public void OnCollisionEnter(Collision hit)
    {
        int hitLayer = hit.gameObject.layer;
        float hitSpeed = hit.relativeVelocity.magnitude;

        // Sparks and the crash sound need a hit on layer 11, faster than sparksTheshold, with at
        // least one contact; the first contact point places the emitter.
        if (hitSpeed > sparksTheshold && sparks && hit.contacts.Length > 0 && hitLayer == 11)
        {
            sound.smallCrash();
            sparksEmitter.transform.position = hit.contacts[0].point;
            sparksEmitter.Explode();
        }
    }

    public void setFinishLine()
    {
        // The finish position is just the z of the object named "finish line". CheckForFinishLine
        // compares the car's z against it, so this must run first.
        finishLine_marker = GameObject.Find("finish line");
        finishLine = finishLine_marker.transform.position.z;
    }

    public void setupFriction(float multiplier)
    {
        // The multiplier is a bonus on top of the base: 0.5 becomes 1.5, so front stiffness 4
        // becomes 6 and rear stiffness 2 becomes 3.
        multiplier += 1f;
        setFrontWFC(frontFriction * multiplier);
        setRearWFC(rearFriction * multiplier);
    }

    public void setFrontWFC(float scale)
    {
        // The front and rear curves have the same shape and differ only in stiffness.
        fwfc = new WheelFrictionCurve();
        fwfc.extremumSlip = 15f;
        fwfc.extremumValue = 100f;
        fwfc.asymptoteSlip = 20f;
        fwfc.asymptoteValue = 50f;
        fwfc.stiffness = scale;
    }

    public void setRearWFC(float scale)
    {
        rwfc = new WheelFrictionCurve();
        rwfc.extremumSlip = 15f;
        rwfc.extremumValue = 100f;
        rwfc.asymptoteSlip = 20f;
        rwfc.asymptoteValue = 50f;
        rwfc.stiffness = scale;
    }

    public void UpdateFriction(Vector3 relativeVelocity)
    {
        // Steering wheels get the front curve and all other wheels the rear curve, each used for
        // both forward and sideways grip. This runs every physics step, so a curve rebuilt by
        // setupFriction takes hold on the next step.
        foreach (Wheel wheel in wheels)
        {
            if (wheel.steerWheel)
            {
                wheel.collider.sidewaysFriction = fwfc;
                wheel.collider.forwardFriction = fwfc;
            }
            else
            {
                wheel.collider.sidewaysFriction = rwfc;
                wheel.collider.forwardFriction = rwfc;
            }
        }
    }

    public void rememberWherePartsSpawn()
    {
        // Records the local poses of flamesParent and of each wheel collider's transform, for
        // resetPartsToWhereTheySpawned to restore.
        body_spawn_pos = flamesParent.localPosition;
        body_spawn_rot = flamesParent.localRotation;
        body_spawn_scale = flamesParent.localScale;

        foreach (Wheel wheel in wheels)
        {
            wheel.spawn_pos = wheel.collider.transform.localPosition;
            wheel.spawn_rot = wheel.collider.transform.localRotation;
            wheel.spawn_scale = wheel.collider.transform.localScale;
        }
    }

    public void resetPartsToWhereTheySpawned()
    {
        flamesParent.localPosition = body_spawn_pos;
        flamesParent.localRotation = body_spawn_rot;
        flamesParent.localScale = body_spawn_scale;

        foreach (Wheel wheel in wheels)
        {
            wheel.collider.transform.localPosition = wheel.spawn_pos;
            wheel.collider.transform.localRotation = wheel.spawn_rot;
            wheel.collider.transform.localScale = wheel.spawn_scale;
        }
    }

    void Awake()
    {
        // Caches the transform, the rigidbody and the Manager, which every physics method uses. It
        // needs a scene object named "_manager" that has a Manager component.
        // The spawn poses are recorded once, so each Init's resetPartsToWhereTheySpawned call
        // returns the body and wheels to them.
        rememberWherePartsSpawn();
        animT = anim.transform;
        shadowInitPos = groundShadow.transform.localPosition;
        shadowInitRot = groundShadow.transform.localRotation;
        m = GameObject.Find("_manager").GetComponent<Manager>();
        t = transform;
        r = rigidbody;
    }

    public void Init()
    {
        sound = transform.gameObject.GetComponent<SoundController>();

        loggedStaged = false;
        IsDoingBurnout = false;
        resetParachute();
        originPos = t.position;
        originRot = t.rotation;
        resetRandomSeed();
        accelerationTimer = Time.time;
        SetupCenterOfMass();
        topSpeed = Convert_Miles_Per_Hour_To_Meters_Per_Second(topSpeedMilesPerHour);
        SetUpSkidmarks();
        skidmarkAlpha = 1f;
        setupFlames();
        input = false;
        clutch = false;
        // Clears the finish-line braking, so drag returns to dragMultiplier alone.
        brakingDrag = Vector3.zero;
        transform.rotation = Quaternion.identity;
        // Skid marks are laid only while distanceTraveled is below this value; integer
        // Random.Range excludes its upper bound, giving 180 to 319.
        maxDistSkids = 180 + Random.Range(0, 140);
        foreach (Transform frontWheel in frontWheels)
        {
            frontWheel.localRotation = Quaternion.identity;
        }
        lineCrossed = false;
        rigidbody.velocity = Vector3.zero;
        maxSpeed = 0f;
        skidmarkAlpha = 1f;
        burnoutSound = false;
        burnoutForce = 0f;
        anim.Rewind();
        resetPartsToWhereTheySpawned();
        resetGroundShadow();
        anim.Play("idle", PlayMode.StopAll);
        if (skidmarks)
            skidSmokeRenderer.material = skidSmokeMaterials[0];
        sound.stopTakeOffSound();
    }

    public void resetShadow()
    {
        groundShadow.renderer.material = groundShadowMaterial;
    }

    public IEnumerator fadeSkidmarks()
    {
        // Coroutine that lowers skidmarkAlpha linearly from 1 to 0 over about one second of frame
        // time and ends at exactly 0.
        skidmarkAlpha = 1f;

        float alpha = 1f;

        while (alpha > 0f)
        {
            alpha -= Time.deltaTime;
            skidmarkAlpha = alpha;
            yield return null;
        }

        skidmarkAlpha = 0f;
    }


    public IEnumerator deployParachute()
    {
        // Without a parachute the coroutine ends at once and parachuteDeployed stays false.
        if (!hasParachute) yield break;

        parachuteDeployed = true;
        parachute["deploy"].speed = 1f;
        parachute["deployed"].speed = 1f;
        parachute.Play("deploy");
        parachute.PlayQueued("deployed", QueueMode.CompleteOthers);
        yield return new WaitForSeconds(4.5f);

        // resetParachute clears parachuteDeployed, so a reset during the wait keeps the parachute
        // visible instead of zeroing its alpha.
        if (!parachuteDeployed)
        {
            yield break;
        }

        parachuteMaterial.color = UIController.SetAlpha(parachuteMaterial.color, 0f);
    }

    public void resetParachute()
    {
        // Setting both clips to time 0 and speed 0, then playing deploy, holds the parachute on
        // its first deploy frame until deployParachute restores speed 1.
        parachuteDeployed = false;
        parachuteMaterial.color = UIController.SetAlpha(parachuteMaterial.color, 1f);
        parachute["deploy"].time = 0f;
        parachute["deploy"].speed = 0f;
        parachute["deployed"].time = 0f;
        parachute["deployed"].speed = 0f;
        parachute.Play("deploy");
    }


    public void initPaintwork(Material shader, Texture livery, Material glassShader, Texture glass_livery)
    {
        // Each body and glass part gets the given material, then the livery texture goes on its
        // first material slot.
        for (int i = 0; i < liveryParts.Length; i++)
        {
            liveryParts[i].renderer.material = shader;
            liveryParts[i].renderer.materials[0].mainTexture = livery;
        }

        for (int i = 0; i < glassParts.Length; i++)
        {
            glassParts[i].renderer.material = glassShader;
            glassParts[i].renderer.materials[0].mainTexture = glass_livery;
        }
    }

    public void showGlass()
    {
        for (int i = 0; i < glassParts.Length; i++)
        {
            glassParts[i].SetActive(true);
        }
    }

    public void hideGlass()
    {
        for (int i = 0; i < glassParts.Length; i++)
        {
            glassParts[i].SetActive(false);
        }
    }

    public bool IsDoingBurnout { get; private set; }

    /// <summary>
    /// input, set true here, is one of the conditions ApplyThrottle needs before it applies any
    /// engine force. animID 1 picks launch01; any other value picks launch02.
    /// </summary>
    public void launch(int animID)
    {
        anim["launch01"].speed = 1f;
        anim["launch02"].speed = 1f;

        if (animID == 1)
        {
            anim.Play("launch01");
        }
        else
        {
            anim.Play("launch02");
        }

        anim.CrossFadeQueued("idle", 0.3f, QueueMode.CompleteOthers);
        input = true;
        sound.takeOff();

    }

    public void PlayBurnoutAnim(float forcePlayer)
    {
        // Reuses launch01 at a random speed of 1.15 to 1.55. IsDoingBurnout makes FixedUpdate call
        // UpdateBurnout, starting from forcePlayer, until StopBurnout runs.
        anim["launch01"].speed = Random.Range(1.15f, 1.55f);
        anim.Play("launch01");
        anim.CrossFadeQueued("idle", 0.3f, QueueMode.CompleteOthers);
        IsDoingBurnout = true;
        burnoutForce = forcePlayer;
        sound.burnout();
    }

    public void PlayRedlightAnim()
    {
        // Plays launch01 slowed to 0.7 speed, with no change to input or force.
        anim["launch01"].speed = 0.7f;
        anim.Play("launch01");
        anim.CrossFadeQueued("idle", 0.3f, QueueMode.CompleteOthers);
    }

    public void resetRandomSeed()
    {
        // Integer Random.Range excludes the top value, so each launch kick component lies in -100
        // to 99; Update then decays it toward zero.
        int seedRange = 100;
        randomSeed.x = Random.Range(-seedRange, seedRange) ;
        randomSeed.y = Random.Range(-seedRange, seedRange) ;
        randomSeed.z = Random.Range(-seedRange, seedRange) ;
    }

    public void resetRandomSeedMidRace()
    {
        // The mid-race range is ±(_midRaceKickStrength * deviceSpecificKickOffset): 37.5 with an
        // offset of 1 gives ±37.5 on each axis. If x lands inside ±1, Update clears the whole seed
        // on the next racing frame.
        float seedRange = _midRaceKickStrength * deviceSpecificKickOffset;
        randomSeed.x = Random.Range(-seedRange, seedRange);
        randomSeed.y = Random.Range(-seedRange, seedRange);
        randomSeed.z = Random.Range(-seedRange, seedRange);
    }

    public void resetGroundShadow()
    {
        groundShadow.transform.localPosition = shadowInitPos;
        groundShadow.transform.localRotation = shadowInitRot;
    }

    public void LateUpdate()
    {
        if (shadowHeightIndicator == null)
        {
            return;
        }

        // The height follows shadowHeightIndicator, raised by 0.025 so the shadow sits just above
        // it; x and z keep their current values. The shadow tilts with the indicator's x and z
        // angles and keeps its own heading.
        groundShadow.transform.position = new Vector3(groundShadow.transform.position.x, shadowHeightIndicator.position.y + 0.25f * 0.1f, groundShadow.transform.position.z);
        Quaternion decalRot = Quaternion.Euler(shadowHeightIndicator.eulerAngles.x, groundShadow.transform.eulerAngles.y, shadowHeightIndicator.eulerAngles.z);
        groundShadow.transform.rotation = decalRot;
    }

    public void Update()
    {
        // Velocity in the car's own axes, so z is forward speed and x is sideways slip.
        Vector3 relativeVelocity = t.InverseTransformDirection(r.velocity);
        UpdateWheelGraphics(relativeVelocity);

        if (throttle > 0)
        {
            // revSound makes the rev start fire once when throttle rises above zero. Class 7
            // starts a jet rev that is stopped when throttle drops; other classes get no stop
            // call.
            if (!revSound)
            {
                if (m.currentClass == 7)
                {
                    sound.jetRevPlay();
                }
                else
                {
                    sound.rev();
                }
            }

            revSound = true;
        }
        else
        {
            if (revSound && m.currentClass == 7)
            {
                sound.jetRevStop();
            }

            revSound = false;
        }

        if (throttle > 0 && hasFlames)
        {
            flameLight.light.intensity = 5f;

            flamesGroup.transform.localScale = FlamesScale;
            // Integer Random.Range(0, 14) picks frames 0 to 13, so flameFrames needs at least 14
            // entries; every flame sprite shows the same frame.
            int frame = Random.Range(0, 14);

            foreach (Renderer flame in flameSprites)
            {
                flame.material.mainTextureOffset = flameFrames[frame];
            }
        }
        else
        {
            flameLight.light.intensity = 0f;
            flamesGroup.transform.localScale = Vector3.zero;
        }

        if (m.legacyMode.racing)
        {
            distanceTraveled = t.position.z - startDistance;

            // Kicks decay geometrically. Each racing frame the seed moves 2% (allKicksFalloff)
            // toward zero, so x = 50 becomes 49 and then 48.02; once x is inside ±1 the whole seed
            // snaps to zero. While a kick is active, smokeCount is Lerp(2, 200, 0.2) = 41.6,
            // rounded to 42.
            if (randomSeed.x < 1f && randomSeed.x > -1f)
            {
                randomSeed = Vector3.zero;
                smokeCount = 0;
            }
            else
            {
                randomSeed = Vector3.Lerp(randomSeed, Vector3.zero, allKicksFalloff);
                smokeCount = Mathf.RoundToInt(Mathf.Lerp(2, 200, 0.2f));
            }

            // Frame-rate-scaled chance of a new mid-race kick. With midRaceKickChance 500 and a
            // 0.033 s frame, the float roll spans 0 to 500 and truncates to 0 only below 1, about
            // once in 500 frames. A 0.066 s frame doubles the span, which keeps the chance per
            // second roughly steady.
            int kickRoll = (int)Random.Range(0, midRaceKickChance * Time.deltaTime / 0.033f);
            if (kickRoll == 0) resetRandomSeedMidRace();

            // currentSpeed is twice the local forward speed, and the stuck and finish checks use
            // this doubled value.
            currentSpeed = relativeVelocity.z * 2;

            if (currentSpeed > maxSpeed)
            {
                maxSpeed = currentSpeed;
            }

            // Rolling backwards without the clutch gets a forward push proportional to the reverse
            // speed: currentSpeed -2 with a 0.02 s step adds 4000 along local forward. Below -100
            // no push is applied.
            if (currentSpeed < 0f && currentSpeed > -100f && !clutch)
            {
                r.AddRelativeForce(Vector3.forward * Time.deltaTime * currentSpeed * -100000f);
            }
        }
    }

    public void CheckForFinishLine()
    {
        // lineCrossed makes the crossing report fire once per run, and Init clears it. Setting
        // brakingDrag.z adds 1 to the forward drag factor used in UpdateDrag.
        if (t.position.z > finishLine && !lineCrossed)
        {
            brakingDrag.z = 1f;
            lineCrossed = true;
            m.OnPlayerCrossedFinishLine();
           
        }
    }

    void FixedUpdate()
    {
        // After the finish, a speed between 0 and 1 gets a rearward force proportional to it,
        // which brings the car to rest: 0.5 with a 0.02 s step gives -1000 along local forward.
        if (lineCrossed && currentSpeed < 1f && currentSpeed > 0f)
        {
            r.AddRelativeForce(Vector3.forward * Time.deltaTime * currentSpeed * -100000f);
        }

        Vector3 relativeVelocity = t.InverseTransformDirection(r.velocity);

        // CalculateState must run first, because ApplyThrottle and ApplySteering use the canDrive
        // and canSteer values it sets this step. Friction and drag are applied before engine
        // force.
        CalculateState();
        UpdateFriction(relativeVelocity);
        UpdateDrag(relativeVelocity);
        ApplyThrottle(canDrive, relativeVelocity);
        ApplySteering(canSteer, relativeVelocity);

        if (IsDoingBurnout)
        {
            UpdateBurnout();
        }

        // Once the car is past z -10, an unchanged z between two physics steps sets loggedStaged,
        // which Init clears.
        float zTravel = transform.position.z;

        if (zTravel > -10f)
        {
            if (zTravel == lastZ && !loggedStaged)
            {
                loggedStaged = true;
            }

            lastZ = zTravel;
        }
    }

    public void ApplyThrottle(bool canDrive, Vector3 relativeVelocity)
    {
        // Engine force needs grounded drive wheels, positive throttle, input set by launch, and a
        // Manager that has not flagged a crash.
        if (canDrive && throttle > 0 && input && !m.crashed)
        {
            float appliedForce = 0f;
            float steeringReducer = 0;

            // Steering bleeds engine force: |steer| * SteeringSpeedDecay, so steer 0.1 removes 100
            // from appliedForce, but only when the car moves at 50 or more.
            steeringReducer = steer;
            steeringReducer *= -SteeringSpeedDecay;
            steeringReducer = Mathf.Abs(steeringReducer);

            if (relativeVelocity.magnitude < 50f)
            {
                steeringReducer = 0f;
            }

            if (throttle == 0f)
            {
                steeringReducer = 0f;
            }

            // The force is |enginePower * mass|, the same for any positive throttle.
            appliedForce = Mathf.Sign(throttle) * enginePower * r.mass;
            appliedForce = Mathf.Abs(appliedForce);

            // Sideways kick seed: the vertical part is removed and the forward part made
            // non-negative, so the kick never pushes the car backwards.
            Vector3 kickSeed = randomSeed;
            kickSeed.y = 0;
            kickSeed.z = Mathf.Abs(kickSeed.z);

            // Kicks grow with extra engine power: (enginePower - baseEnginePower), floored at 1,
            // times 0.2. At power 8.3 that is 0.6, so seed x 80 becomes 48. At 20.3 it is 3, so
            // seed x 50 gives 150; that is over 70, so the factor drops to 2.4, x becomes 120, and
            // the clamp cuts it to launchKickMax 50.
            float kickAdjustment = enginePower - baseEnginePower;
            if(kickAdjustment < 1){
				kickAdjustment = 1;
            }
			kickAdjustment *= 0.2f;

			float xSeed = kickSeed.x * kickAdjustment;

            if (xSeed > 70f || xSeed < -70f) {
                kickAdjustment *= 0.8f;
            }

            kickSeed.x *= kickAdjustment;

            kickSeed.x = Mathf.Clamp (kickSeed.x, (launchKickMax * -1f), launchKickMax);

			if (!clutch) 
			{
				// Sideways kick and forward drive are applied together as an acceleration; only
				// the forward part is scaled by the step time.
				Vector3 kickAndDriveForce = kickSeed * _launchKickSideways * deviceSpecificKickOffset + t.forward * Time.deltaTime * (appliedForce - steeringReducer);
				r.AddForce (kickAndDriveForce, ForceMode.Acceleration);
			}

			int pitchTorque = 0;
            // The yaw kick uses the raw seed x, not the clamped kickSeed: _launchKickSteering 300
            // with seed x 20 and an offset of 1 gives 6000, rounded to an int. The x torque
            // component is 0.
            int yawTorque = Mathf.RoundToInt(_launchKickSteering * randomSeed.x * deviceSpecificKickOffset);
            
            if (m.crashed)
            {
                return;
            }

            Vector3 angV = t.InverseTransformDirection(r.angularVelocity);
            // Roll damping opposes the local roll rate: 0.1 rad/s with rollDampening 10 gives
            // -1000.
            float rollTorque = angV.z * -1000f * rollDampening;

			if (!clutch) 
			{
				r.AddRelativeTorque (pitchTorque,yawTorque, rollTorque);
			}

        }
    }

    public void ApplySteering(bool canSteer, Vector3 relativeVelocity)
    {
        if (canSteer && !clutch)
        {
            float steering = steer;
            // Turning term 3 / sin(90° - steer*30°), which equals 3 / cos(steer*30°): steer 0
            // gives 3, and full steer 1 gives about 3.46.
            float steeringRadius = 3.0f / Mathf.Sin((90.0f - steering * 30.0f) * Mathf.Deg2Rad);
            float turnAngle = EvaluateSpeedToTurn(r.velocity.magnitude);
            // The yaw rate is forward speed divided by that term, capped at ±turnAngle/10. Steer 1
            // at forward speed 20 gives 5.77, capped to 0.5 when turnAngle is 5, which is about
            // 28.6 degrees per second. The transform is rotated directly rather than by torque.
            float angleSpeed = Mathf.Clamp(relativeVelocity.z / steeringRadius, -turnAngle / 10, turnAngle / 10);
            t.Rotate(Vector3.up * steering * Time.deltaTime * angleSpeed * Mathf.Rad2Deg);
        }
    }

    public void UpdateBurnout()
    {
        // Each step, burnoutForce moves 15% toward -1700 times the world z velocity, so any
        // forward creep is pushed back: from 1000 at z velocity 1, the target is -1700 and the
        // next force is 595.
        burnoutForce = Mathf.Lerp(burnoutForce, -rigidbody.velocity.z * 1700, 0.15f);
        rigidbody.AddForce(0f, 0f, burnoutForce);
    }

    public void StopBurnout(float finalEnginePower, float frictionMultiplier, float kickStrengthPercentReduction)
    {
        IsDoingBurnout = false;
        // Velocity is zeroed before the race values are set, so the car leaves the burnout at rest
        // with its final engine power, grip and kick strength.
        rigidbody.velocity = Vector3.zero;
        enginePower = finalEnginePower;
        setupFriction(frictionMultiplier);
        setKickStrengthMultiplier(kickStrengthPercentReduction);
    }

    public float EvaluateSpeedToTurn(float speed)
    {
        // The turn limit falls linearly from maximumTurn at rest to minimumTurn at three quarters
        // of topSpeed, then stays there. With topSpeed 5 mph, converted to 2.2352 m/s, the cutoff
        // is 1.6764, and half that speed gives 10 with the defaults 15 and 5.
        if (speed > topSpeed * 0.75f)
        {
            return minimumTurn;
        }

        float speedFraction = 1 - speed / (topSpeed * 0.75f);

        return minimumTurn + speedFraction * (maximumTurn - minimumTurn);
    }

    public void UpdateDrag(Vector3 relativeVelocity)
    {
        // Each axis gets a signed square that opposes its motion: local z 40 gives -1600, times
        // 0.001 is -1.6, or -1601.6 once brakingDrag.z is 1 after the finish.
        Vector3 speedSq = new Vector3(-relativeVelocity.x * Mathf.Abs(relativeVelocity.x), -relativeVelocity.y * Mathf.Abs(relativeVelocity.y), -relativeVelocity.z * Mathf.Abs(relativeVelocity.z));
        Vector3 finalDrag = Vector3.Scale((dragMultiplier + brakingDrag), speedSq);
        // Sideways drag is rescaled by topSpeed over total speed and dropped entirely below 5
        // units sideways, so a zero total speed never reaches the force.
        finalDrag.x *= topSpeed / relativeVelocity.magnitude;

        if (Mathf.Abs(relativeVelocity.x) < 5)
        {
            finalDrag.x = 0;
        }

        if (!clutch)
        {
            // Converted to world space and scaled by mass and step time before it is applied.
            r.AddForce(t.TransformDirection(finalDrag) * r.mass * Time.deltaTime);
        }
    }

    public void SetupCenterOfMass()
    {
        // Without a centerOfMass transform, the rigidbody keeps its own computed centre.
        if (centerOfMass != null)
        {
            r.centerOfMass = centerOfMass.localPosition;
        }
    }

    public void SetUpSkidmarks()
    {
        // The smoke emitter and its renderer come from the same Skidmarks object as the marks.
        if (FindObjectOfType(typeof(Skidmarks)))
        {
            skidmarks = FindObjectOfType<Skidmarks>();
            skidSmoke = skidmarks.GetComponentInChildren<ParticleEmitter>();
            skidSmokeRenderer = skidmarks.GetComponentInChildren<ParticleRenderer>();
        }
        else
        {
            Debug.Log("No skidmarks object found. Skidmarks will not be drawn");
        }

        // One timer per wheel, indexed by the wheel's position in wheels, so UpdateWheelGraphics
        // handles at most four wheels.
        skidmarkTime = new float[4];
    }

    public void Check_If_Car_Is_Flipped()
    {
        // A roll between 80 and 280 degrees counts as flipped. The timer adds frame time while the
        // car is flipped and restarts at zero otherwise, so the car must stay over for more than
        // resetTime (5 seconds) before the Manager is told.
        bool flipped = t.localEulerAngles.z > 80f && t.localEulerAngles.z < 280f;

        if (flipped)
        {
            resetGroundShadow();
            resetTimer += Time.deltaTime;
        }
        else
        {
            resetTimer = 0f;
        }

        if (resetTimer > resetTime && !m.crashed)
        {
            Debug.Log("rollover decteted, resetting....");
            m.OnPlayerUnableToFinish();
        }
    }

    float stuckTimer;
    bool car_is_stuck;

    public void Check_If_Car_Is_Stuck()
    {
        // Stuck means throttle exactly 1 with currentSpeed under 1, during racing and before the
        // finish; any other frame restarts the timer.
        if (currentSpeed < 1f && throttle == 1f && m.legacyMode.racing && !lineCrossed)
        {
            stuckTimer += Time.deltaTime;
        }
        else
        {
            stuckTimer = 0f;
        }

        // After half a second stuck, the smoke switches to the second material; after 4 seconds
        // the Manager is told the player cannot finish.
        if (stuckTimer > 0.5f && !car_is_stuck)
        {
            car_is_stuck = true;
            if (skidmarks)
                skidSmokeRenderer.material = skidSmokeMaterials[1];
            Debug.Log("Stuck car detected");
        }
        else if (stuckTimer <= 0.5f)
        {
            car_is_stuck = false;
        }

        if (stuckTimer > 4f && !m.crashed)
        {
            Debug.Log("Stuck car detected, resetting....");
            m.OnPlayerUnableToFinish();
        }
    }


    public void FlipCar()
    {
        // LookRotation with only a forward vector uses world up, so the car keeps its heading and
        // loses its roll.
        t.rotation = Quaternion.LookRotation(t.forward);
        t.position += Vector3.up * 0.5f;
        r.velocity = Vector3.zero;
        r.angularVelocity = Vector3.zero;
        // Clearing resetTimer stops Check_If_Car_Is_Flipped from counting the time spent upside
        // down.
        resetTimer = 0f;
    }

    int wheelIndex;
    float[] skidmarkTime;
    /// <summary>
    /// The current kick vector: set by resetRandomSeed in Init and by mid-race re-rolls, decayed in
    /// Update and read by ApplyThrottle.
    /// </summary>
    Vector3 randomSeed;
    int smokeCount;
    float handbrakeTime;
    Skidmarks skidmarks;
    ParticleEmitter skidSmoke;
    ParticleRenderer skidSmokeRenderer;
    public Material[] skidSmokeMaterials;
    SoundController sound;

    public void UpdateWheelGraphics(Vector3 relativeVelocity)
    {
        // Starting at -1 gives the first wheel index 0 in skidmarkTime.
        wheelIndex = -1;

        foreach (Wheel wheel in wheels)
        {
            wheelIndex++;
            WheelCollider wheelCollider = wheel.collider;

            WheelHit hit;
            hit = new WheelHit();
            bool grounded = wheelCollider.GetGroundHit(out hit);

            if (grounded)
            {
                wheel.wheelVelo = r.GetPointVelocity(hit.point);
                wheel.groundSpeed = wheel.wheelGraphic.InverseTransformDirection(wheel.wheelVelo);
                // The collider follows the wheel graphic sideways while keeping its own height and
                // forward position.
                wheelCollider.transform.position = new Vector3(wheel.wheelGraphic.position.x, wheelCollider.transform.position.y, wheelCollider.transform.position.z);

                if (skidmarks)
                {
                    // Marks are spaced at least 0.02 s apart per wheel; a wheel whose mark chain
                    // broke when it left the ground (lastSkidmark -1) lays one at once.
                    if (skidmarkTime[wheelIndex] < 0.02f && wheel.lastSkidmark != -1)
                    {
                        skidmarkTime[wheelIndex] += Time.deltaTime;
                    }
                    else
                    {
                        // The gap since the last mark sets how far ahead the mark is placed; a
                        // zero gap falls back to this frame's time.
                        float markGap = (skidmarkTime[wheelIndex] == 0) ? Time.deltaTime : skidmarkTime[wheelIndex];

                        skidmarkTime[wheelIndex] = 0;

                        // Handbrake on a drive wheel adds slip of 0.3 times the contact speed.
                        // scraping is lateral ground speed beyond 15, and any throttle sets it to
                        // 10.
                        float slip = (handbrake && wheel.driveWheel) ? wheel.wheelVelo.magnitude * 0.3f : 0;
                        float scraping = Mathf.Abs(wheel.groundSpeed.x) - 15f;

                        if (throttle > 0)
                        {
                            scraping = 10f;
                        }

                        Vector3 smokeVelocity = t.TransformDirection(skidSmoke.localVelocity) + skidSmoke.worldVelocity;

                        int smokeZOffset = 0;
                        int emitRoll = 0;

                        // Random.Range(1, n) gives a 1 in n - 1 chance of 1, so burnout or stuck
                        // emits on 1 in 3 checks, speed over 10 on 1 in 29, and otherwise 1 in 7.
                        // smokeZOffset shifts the puff along world z by -1, 10 or 1.
                        if (IsDoingBurnout || car_is_stuck)
                        {
                            smokeZOffset = -1;
                            emitRoll = Random.Range(1, 4);
                        }
                        else if (relativeVelocity.magnitude > 10)
                        {
                            smokeZOffset = 10;
                            emitRoll = Random.Range(1, 30);
                        }
                        else
                        {
                            smokeZOffset = 1;
                            emitRoll = Random.Range(1, 8);
                        }

                        // Only drive wheels under throttle make smoke. Puff size is scaled by
                        // scraping*0.1 clamped to 0.5..1, so under throttle (scraping 10) puffs
                        // are full size.
                        if (emitRoll == 1 && wheel.driveWheel && throttle > 0)
                        {
							skidSmoke.Emit(hit.point + new Vector3(Random.Range(0,0), Random.Range(0,0), smokeZOffset),
									smokeVelocity + wheel.wheelVelo * 0.05f,
									Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(scraping * 0.1f, 0.5f, 1),
									Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy),
									Color.white);
                        }

                        wheel.lastEmitPosition = hit.point;
                        wheel.lastEmitTime = Time.time;

                        // Marks stop once distanceTraveled passes maxDistSkids. Strength is
                        // (scraping*0.1 + slip) times the contact force as a fraction of the
                        // spring, clamped to 0..1. The mark is placed ahead of the contact by
                        // velocity times twice the gap, and the returned index links the next mark
                        // to it.
                        if (wheel.driveWheel && distanceTraveled < maxDistSkids)
                        {
                            wheel.lastSkidmark = skidmarks.AddSkidMark(hit.point + r.velocity * markGap * 2f, hit.normal, (scraping * 0.1f + slip) * Mathf.Clamp01(hit.force / wheelCollider.suspensionSpring.spring), 0.6f, wheel.lastSkidmark);
                        }
                    }
                }
            }
            else
            {
                // Airborne wheels lose 10% of their stored velocity each frame. Non-steering
                // wheels are also scaled by 1 - throttle, so at full throttle their velocity drops
                // to zero; clearing lastSkidmark breaks the mark chain.
                if (wheel.steerWheel)
                {
                    wheel.wheelVelo *= 0.9f;
                }
                else
                {
                    wheel.wheelVelo *= 0.9f * (1f - throttle);
                }

                if (skidmarks)
                {
                    wheel.lastSkidmark = -1;
                }
            }

            if (wheel.steerWheel)
            {
                Vector3 wheelEuler = wheel.wheelGraphic.parent.localEulerAngles;
                // The front wheel graphic turns half the maximum turn per unit of steer: steer 1
                // with maximumTurn 15 shows 7.5 degrees.
                wheelEuler.z = steer * maximumTurn * 0.5f;
                wheel.wheelGraphic.parent.localEulerAngles = wheelEuler;
                // Tyres roll by ground speed over radius in radians, converted to degrees; the
                // front tyres use 0.77 of the radius.
                wheel.tireGraphic.Rotate(Vector3.left * (wheel.groundSpeed.y / (wheelRadius * 0.77f)) * Time.deltaTime * Mathf.Rad2Deg);
            }
            else
            {
                if (!handbrake && wheel.driveWheel)
                {
                    wheel.tireGraphic.Rotate(Vector3.left * (wheel.groundSpeed.y / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg);

                    // During prestage, throttle adds a fixed 80/radius rad/s (about 89 at radius
                    // 0.9), which spins the non-steering drive tyres while the car stands still.
                    if(throttle > 0 && m.prestage){
                        wheel.tireGraphic.Rotate(Vector3.left * (80f / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg);
                    }
                }
            }
        }
    }

    public void CalculateState()
    {
        // Both flags start false each step and are set by any grounded steering or driving wheel,
        // so one grounded wheel of each kind is enough.
        canDrive = false;
        canSteer = false;

        foreach (Wheel wheel in wheels)
        {

            if (wheel.collider.isGrounded)
            {
                if (wheel.steerWheel)
                {
                    canSteer = true;
                }

                if (wheel.driveWheel)
                {
                    canDrive = true;
                }
            }
        }
    }


    public float Convert_Miles_Per_Hour_To_Meters_Per_Second(float value) // miles per hour to m/s
    {
        // 0.44704 is the exact number of metres in a mile divided by 3600.
        return value * 0.44704f;
    }

    public float Convert_Meters_Per_Second_To_Miles_Per_Hour(float value) // m/s to miles per hour
    {
        // The reciprocal of 0.44704.
        return value * 2.2369363f;
    }

    public bool HaveTheSameSign(float first, float second)
    {
        // Mathf.Sign returns 1 for zero, so zero pairs with positive values but not with negative
        // ones.
        if (Mathf.Sign(first) == Mathf.Sign(second))
        {
            return true;
        }

        return false;
    }

    public float EvaluateNormPower(float normPower)
    {
        // Piecewise linear map: 0 gives 10, 0.5 gives 5.5, 1 gives 1 from both branches, and 2
        // gives 0.1.
        if (normPower < 1f)
        {
            return 10f - normPower * 9f;
        }

        return 1.9f - normPower * 0.9f;
    }

    private bool parachuteDeployed;
    public bool hasParachute;
    public bool hasFlames;
    public bool clutch;
    public GameObject[] liveryParts;
    public GameObject[] glassParts;

    public Animation anim;
    private Transform animT;
    public GameObject groundShadow;
    public Material groundShadowMaterial;

    public GameObject flameLight;
    public Color flameLightRed;
    public Color flameLightBlue;

    public Material flameMaterial;
    public Texture flamesRed;
    public Texture flamesBlue;
    public Vector2[] flameFrames;
    public float flameTimeout;
    public GameObject flamesGroup;
    /// <summary>
    /// The authored flame scale saved by setupFlames and restored by Update while throttle is held.
    /// </summary>
    [HideInInspector]public Vector3 FlamesScale;
    public Transform flamesParent;

    bool revSound;

    public Transform centerOfMass;
    public Transform[] frontWheels;
    public Transform[] rearWheels;
    public Wheel[] wheels;

    public Animation parachute;
    public Material parachuteMaterial;

    public Detonator sparksEmitter;
    public float sparksTheshold;
    public float sparksDelay;

    /// <summary>
    /// Added to dragMultiplier in UpdateDrag; zero after Init, with z set to 1 at the finish.
    /// </summary>
    Vector3 brakingDrag;
    /// <summary>
    /// Compared above zero to drive, rev and show flames, and against exactly 1 for stuck
    /// detection.
    /// </summary>
    [HideInInspector]public float throttle;
    [HideInInspector]public bool input;
    [HideInInspector]public float steer;
    [HideInInspector]public float enginePower;
    [HideInInspector]public float maxSpeed;
    [HideInInspector]public float currentSpeed;
    [HideInInspector]public GameObject finishLine_marker;
    [HideInInspector]public float finishLine;
    [HideInInspector]public bool canDrive;
    [HideInInspector]public bool GUI_throttle;
    [HideInInspector]public bool GUI_reverse;
    [HideInInspector]public bool GUI_brake;

    bool canSteer;
    Vector3 originPos;
    Quaternion originRot;
    Manager m;

    bool handbrake;
    [HideInInspector]public WheelFrictionCurve fwfc;

    [HideInInspector]public WheelFrictionCurve rwfc;
    
    float resetTimer;
    float[] engineForceValues;
    float[] gearSpeeds;

    public bool lineCrossed;
    int resMod;
    float accelerationTimer;


    bool burnoutSound;
    float skidmarkAlpha;
    float startDistance;
    float distanceTraveled;
    float maxDistSkids;
    Transform t;
    Rigidbody r;

    /// <summary>
    /// Multiplies the sideways kick, the yaw kick and the mid-race seed range.
    /// </summary>
    public float deviceSpecificKickOffset;
    public float deviceSpecificSteeringOffset;

    public GameObject originalMesh;
    public MeshRenderer originalBody;
    public GameObject altMesh;

    /// <summary>
    /// The current z force during a burnout: seeded by PlayBurnoutAnim, updated by UpdateBurnout
    /// and zeroed by Init.
    /// </summary>
    float burnoutForce;

    /// <summary>
    /// The local pose of flamesParent saved by rememberWherePartsSpawn.
    /// </summary>
    Vector3 body_spawn_pos;
    Quaternion body_spawn_rot;
    Vector3 body_spawn_scale;

	public Transform shadowHeightIndicator;
	private Vector3 shadowInitPos;
	private Quaternion shadowInitRot;

	private bool loggedStaged;
}
