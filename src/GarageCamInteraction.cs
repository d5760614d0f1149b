/*
 * Orbits the camera around a target using finger drags that keep gliding after release. Drag moves
 * store the latest delta, pushCam adds to it, and FixedUpdate clamps and decays that delta, turns
 * it into yaw and pitch, and places the camera distance units back from the target along that
 * rotation. Until a target exists it takes the Manager's garageVehicleSpawnpoint and skips
 * movement for that step.
 */
using UnityEngine;

public class GarageCamInteraction : MonoBehaviour {
	
	public float distance = 10f;
	public float xSpeed = 250f;
	public float ySpeed = 120f;
	public float maxSpeed = 15f;
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;
	public float glidePoint = 2;
	public float glideSpeed = 0.5f;
	public float deceleration = 1;
	
	public Transform target;
	private float x = 0;
	private float y = 0;
	
	private Vector2 delta;
	private Manager m;
	
	
	// Events
	
	public void OnEnable()
	{
		
		// Custom Delegates
		FingerGestures.OnSwipe += FingerGestures_OnSwipe;
		FingerGestures.OnDragBegin += FingerGestures_OnDragBegin;
		FingerGestures.OnDragMove += FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd += FingerGestures_OnDragEnd;

	}

	public void OnDisable()
	{

		// Custom Delegates
		FingerGestures.OnSwipe -= FingerGestures_OnSwipe;
		FingerGestures.OnDragBegin -= FingerGestures_OnDragBegin;
		FingerGestures.OnDragMove -= FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd -= FingerGestures_OnDragEnd;


	}

	void Start () 
	{
		// Needs an object named "_manager" carrying a Manager.
		m = GameObject.Find("_manager").GetComponent<Manager>();
		
    	Vector3 angles = transform.eulerAngles;
    	x = angles.y;
    	y = angles.x;

		if(rigidbody)
		    rigidbody.freezeRotation = true;
	}
 


	public void FingerGestures_OnSwipe( Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity )
	{ 
	
	}

	public void FingerGestures_OnDragBegin( Vector2 fingerPos, Vector2 startPos )
	{
		
	}


	public void FingerGestures_OnDragMove( Vector2 fingerPos, Vector2 newDelta )
	{
		// Each move replaces the delta rather than adding to it, so motion follows the latest
		// sample and decays after the finger lifts.
		delta = newDelta;
	}

	public void FingerGestures_OnDragEnd( Vector2 fingerPos )
	{
		
	}


	public void pushCam(float push)
	{
		delta.x+=push;
	}
	
	
	void FixedUpdate () 
	{
		
		if(!target) 
		{
			target = m.garageVehicleSpawnpoint; 
		}
		
		else
		{
			delta = Vector2.ClampMagnitude(delta, maxSpeed); 
			
			// set decerleration speed
			float decel = deceleration;
			
			// scale the deceleration by glideSpeed when under glidepoint
			if(delta.magnitude < glidePoint)
				decel*= glideSpeed;
			
			
			// Time.deltaTime here is the fixed step; at 0.02 s with deceleration 1 the delta
			// shrinks by 0.02% per step, halved below glidePoint when glideSpeed is 0.5.
			delta = Vector2.Lerp(delta,Vector2.zero,Time.deltaTime*decel*0.01f);
			
			// Yaw grows with distance: with defaults, a delta.x of 1 turns 1 × 250 × 10 × 0.001 =
			// 2.5 degrees per step.
			x += delta.x * xSpeed * distance * 0.001f;
			x = ClampAngle(x);
			
			// Pitch is inverted: positive delta.y lowers y, e.g. 1 × 120 × 0.01 = 1.2 degrees,
			// then it is held between yMinLimit and yMaxLimit.
			y -= delta.y * ySpeed * 0.01f;
			y = Mathf.Clamp(y, yMinLimit, yMaxLimit);
			
			Quaternion rotation = Quaternion.Euler(y, x, 0);
			Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
			
			transform.rotation = rotation;
			transform.position = position;
		}
	}
	
	
	
	/// <summary>
	/// Wraps by one turn per call, which keeps yaw near ±360 because it changes in small steps; 361
	/// becomes 1.
	/// </summary>
	static float ClampAngle (float angle)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;

		return angle;
	}
}
