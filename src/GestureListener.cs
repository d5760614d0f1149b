/*
 * Listens to the finger, two-finger and whole-gesture events of the FingerGestures input library
 * through static events, which it joins when the component is enabled and leaves when it is
 * disabled. Each handler has the parameter list of its event's delegate; only the gesture-level
 * swipe handler acts, by writing the swipe's velocity to the log, and the rest return at once. In
 * the host's Main scene the listener sits on the "gestures" object.
 */
using UnityEngine;


public class GestureListener : MonoBehaviour {
	
	/// <summary>
	/// In the host scene Scenes.FillScene runs after every object is made, so m gets the _manager
	/// object's Manager and ui the _interface object's UIController rather than new placeholders.
	/// </summary>
	public Manager m;
	public UIController ui;

	/// <summary>
	/// Every event joined here is left in OnDisable with the same handler; because the events are
	/// static, a subscription left behind would keep this component reachable and still called
	/// after it is disabled or destroyed.
	/// </summary>
	public void OnEnable()
	{
		
		// Custom Delegates
		FingerGestures.OnFingerDown += FingerGestures_OnFingerDown;
		FingerGestures.OnFingerStationaryBegin += FingerGestures_OnFingerStationaryBegin;
		FingerGestures.OnFingerStationary += FingerGestures_OnFingerStationary;
		FingerGestures.OnFingerStationaryEnd += FingerGestures_OnFingerStationaryEnd;
		FingerGestures.OnFingerMoveBegin += FingerGestures_OnFingerMoveBegin;
		FingerGestures.OnFingerMove += FingerGestures_OnFingerMove;
		FingerGestures.OnFingerMoveEnd += FingerGestures_OnFingerMoveEnd;
		FingerGestures.OnFingerUp += FingerGestures_OnFingerUp;
		FingerGestures.OnFingerLongPress += FingerGestures_OnFingerLongPress;
		FingerGestures.OnFingerTap += FingerGestures_OnFingerTap;
		FingerGestures.OnFingerDoubleTap += FingerGestures_OnFingerDoubleTap;
		FingerGestures.OnFingerSwipe += FingerGestures_OnFingerSwipe;
		FingerGestures.OnFingerDragBegin += FingerGestures_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove += FingerGestures_OnFingerDragMove;
		FingerGestures.OnFingerDragEnd += FingerGestures_OnFingerDragEnd;
		FingerGestures.OnLongPress += FingerGestures_OnLongPress;
		FingerGestures.OnTap += FingerGestures_OnTap;
		FingerGestures.OnDoubleTap += FingerGestures_OnDoubleTap;
		FingerGestures.OnSwipe += FingerGestures_OnSwipe;
		FingerGestures.OnDragBegin += FingerGestures_OnDragBegin;
		FingerGestures.OnDragMove += FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd += FingerGestures_OnDragEnd;
		FingerGestures.OnPinchBegin += FingerGestures_OnPinchBegin;
		FingerGestures.OnPinchMove += FingerGestures_OnPinchMove;
		FingerGestures.OnPinchEnd += FingerGestures_OnPinchEnd;
		FingerGestures.OnRotationBegin += FingerGestures_OnRotationBegin;
		FingerGestures.OnRotationMove += FingerGestures_OnRotationMove;
		FingerGestures.OnRotationEnd += FingerGestures_OnRotationEnd;
		FingerGestures.OnTwoFingerLongPress += FingerGestures_OnTwoFingerLongPress;
		FingerGestures.OnTwoFingerTap += FingerGestures_OnTwoFingerTap;
		FingerGestures.OnTwoFingerSwipe += FingerGestures_OnTwoFingerSwipe;
		FingerGestures.OnTwoFingerDragBegin += FingerGestures_OnTwoFingerDragBegin;
		FingerGestures.OnTwoFingerDragMove += FingerGestures_OnTwoFingerDragMove;
		FingerGestures.OnTwoFingerDragEnd += FingerGestures_OnTwoFingerDragEnd;
		
	}
	
	/// <summary>
	/// Removing a handler that was never added leaves a C# event unchanged, so this list may be
	/// longer than what is subscribed, but each name added in OnEnable must also appear here.
	/// </summary>
	public void OnDisable()
	{
		
		// Custom Delegates
		FingerGestures.OnFingerDown -= FingerGestures_OnFingerDown;
		FingerGestures.OnFingerStationaryBegin -= FingerGestures_OnFingerStationaryBegin;
		FingerGestures.OnFingerStationary -= FingerGestures_OnFingerStationary;
		FingerGestures.OnFingerStationaryEnd -= FingerGestures_OnFingerStationaryEnd;
		FingerGestures.OnFingerMoveBegin -= FingerGestures_OnFingerMoveBegin;
		FingerGestures.OnFingerMove -= FingerGestures_OnFingerMove;
		FingerGestures.OnFingerMoveEnd -= FingerGestures_OnFingerMoveEnd;
		FingerGestures.OnFingerUp -= FingerGestures_OnFingerUp;
		FingerGestures.OnFingerLongPress -= FingerGestures_OnFingerLongPress;
		FingerGestures.OnFingerTap -= FingerGestures_OnFingerTap;
		FingerGestures.OnFingerDoubleTap -= FingerGestures_OnFingerDoubleTap;
		FingerGestures.OnFingerSwipe -= FingerGestures_OnFingerSwipe;
		FingerGestures.OnFingerDragBegin -= FingerGestures_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove -= FingerGestures_OnFingerDragMove;
		FingerGestures.OnFingerDragEnd -= FingerGestures_OnFingerDragEnd;
		FingerGestures.OnLongPress -= FingerGestures_OnLongPress;
		FingerGestures.OnTap -= FingerGestures_OnTap;
		FingerGestures.OnDoubleTap -= FingerGestures_OnDoubleTap;
		FingerGestures.OnSwipe -= FingerGestures_OnSwipe;
		FingerGestures.OnDragBegin -= FingerGestures_OnDragBegin;
		FingerGestures.OnDragMove -= FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd -= FingerGestures_OnDragEnd;
		FingerGestures.OnPinchBegin -= FingerGestures_OnPinchBegin;
		FingerGestures.OnPinchMove -= FingerGestures_OnPinchMove;
		FingerGestures.OnPinchEnd -= FingerGestures_OnPinchEnd;
		FingerGestures.OnRotationBegin -= FingerGestures_OnRotationBegin;
		FingerGestures.OnRotationMove -= FingerGestures_OnRotationMove;
		FingerGestures.OnRotationEnd -= FingerGestures_OnRotationEnd;
		FingerGestures.OnTwoFingerLongPress -= FingerGestures_OnTwoFingerLongPress;
		FingerGestures.OnTwoFingerTap -= FingerGestures_OnTwoFingerTap;
		FingerGestures.OnTwoFingerSwipe -= FingerGestures_OnTwoFingerSwipe;
		FingerGestures.OnTwoFingerDragBegin -= FingerGestures_OnTwoFingerDragBegin;
		FingerGestures.OnTwoFingerDragMove -= FingerGestures_OnTwoFingerDragMove;
		FingerGestures.OnTwoFingerDragEnd -= FingerGestures_OnTwoFingerDragEnd;
		
		
	}
	
	/// <summary>
	/// From here the handlers are empty; adding behaviour to one needs no change to OnEnable or
	/// OnDisable, but its parameter list must keep matching its event's delegate type, or the +=
	/// and -= lines for it stop compiling.
	/// </summary>
	public void FingerGestures_OnFingerDown( int fingerIndex, Vector2 fingerPos )
	{
		
	}
 
	public void FingerGestures_OnFingerUp( int fingerIndex, Vector2 fingerPos, float timeHeldDown )
	{
		
	}
	
	public void FingerGestures_OnFingerMoveBegin( int fingerIndex, Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnFingerMove( int fingerIndex, Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnFingerMoveEnd( int fingerIndex, Vector2 fingerPos )
	{
		
	}
	
	public void FingerGestures_OnFingerStationaryBegin( int fingerIndex, Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnFingerStationary( int fingerIndex, Vector2 fingerPos, float elapsedTime )
	{
		
	}

	public void FingerGestures_OnFingerStationaryEnd( int fingerIndex, Vector2 fingerPos, float elapsedTime )
	{
		
	}

	public void FingerGestures_OnFingerLongPress( int fingerIndex, Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnFingerTap( int fingerIndex, Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnFingerDoubleTap( int fingerIndex, Vector2 fingerPos )
	{
		
	}
	
	/// <summary>
	/// The per-finger swipe does nothing, so of the two swipe events only FingerGestures_OnSwipe
	/// below leaves a trace in the log.
	/// </summary>
	public void FingerGestures_OnFingerSwipe( int fingerIndex, Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity )
	{
		
	}

	public void FingerGestures_OnFingerDragBegin( int fingerIndex, Vector2 fingerPos, Vector2 startPos )
	{
		
	}

	public void FingerGestures_OnFingerDragMove( int fingerIndex, Vector2 fingerPos, Vector2 delta )
	{
		
	}

	public void FingerGestures_OnFingerDragEnd( int fingerIndex, Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnLongPress( Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnTap( Vector2 fingerPos )
	{
		
	}

	public void FingerGestures_OnDoubleTap( Vector2 fingerPos )
	{
		
	}
	
	
	/// <summary>
	/// Program.Command turns a typed "swipe &lt;direction&gt; &lt;velocity&gt;" line into
	/// FingerGestures.ReportSwipe with a zero start position; the direction name is matched to
	/// SwipeDirection ignoring case, and a missing velocity is reported as 0.
	/// </summary>
	public void FingerGestures_OnSwipe( Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity )
	{ 
		// Only the velocity is written, not the direction or start position; the float is
		// formatted with the current culture, which Main sets to invariant, so a velocity of 1.5
		// logs as "swipe detected 1.5" with a dot.
		Debug.Log("swipe detected " + velocity);
	  	
            
	}

	public void FingerGestures_OnDragBegin( Vector2 fingerPos, Vector2 startPos )
	{
		
	}

	/// <summary>
	/// A typed "drag &lt;dx&gt; &lt;dy&gt;" with no object name reaches FingerGestures.ReportDrag
	/// with a zero first vector and the two numbers as the second; "drag &lt;object&gt; &lt;dx&gt;
	/// &lt;dy&gt;" goes to UICamera.Drag instead and does not pass through FingerGestures.
	/// </summary>
	public void FingerGestures_OnDragMove( Vector2 fingerPos, Vector2 delta )
	{
		
	}

	public void FingerGestures_OnDragEnd( Vector2 fingerPos )
	{
		
	}

	/// <summary>
	/// Pinch and rotation handlers receive both fingers' positions; the two-finger tap, press,
	/// swipe and drag handlers further down receive a single position.
	/// </summary>
	public void FingerGestures_OnPinchBegin( Vector2 fingerPos1, Vector2 fingerPos2 )
	{
		
	}

	public void FingerGestures_OnPinchMove( Vector2 fingerPos1, Vector2 fingerPos2, float delta )
	{
		
	}

	public void FingerGestures_OnPinchEnd( Vector2 fingerPos1, Vector2 fingerPos2 )
	{
		
	}
	
	public void FingerGestures_OnRotationBegin( Vector2 fingerPos1, Vector2 fingerPos2 )
	{
		
	}

	public void FingerGestures_OnRotationMove( Vector2 fingerPos1, Vector2 fingerPos2, float rotationAngleDelta )
	{
		
	}

	/// <summary>
	/// Rotation moves carry the change since the last move, while the end event carries the total
	/// angle over the whole gesture.
	/// </summary>
	public void FingerGestures_OnRotationEnd( Vector2 fingerPos1, Vector2 fingerPos2, float totalRotationAngle )
	{
		
	}
	
	public void FingerGestures_OnTwoFingerLongPress( Vector2 fingerPos )
	{
		
	}
	
	public void FingerGestures_OnTwoFingerTap( Vector2 fingerPos )
	{
		
	}
	
	public void FingerGestures_OnTwoFingerSwipe( Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity )
	{
		
	}

	public void FingerGestures_OnTwoFingerDragBegin( Vector2 fingerPos, Vector2 startPos )
	{
		
	}

	public void FingerGestures_OnTwoFingerDragMove( Vector2 fingerPos, Vector2 delta )
	{
		
	}

	public void FingerGestures_OnTwoFingerDragEnd( Vector2 fingerPos )
	{
		
	}
}
