// Stand-in for the FingerGestures input library: its static gesture events; the host reports drags and swipes.
using System;
using UnityEngine;

public static class FingerGestures {
	public enum SwipeDirection { Right, Left, Up, Down }

	/// <summary>
	/// In this stub only ReportDrag and ReportSwipe raise events, all within one call, and every
	/// other event here never fires. The library raises these events from live touch input over
	/// several frames.
	/// </summary>
	public static event Action<int, Vector2> OnFingerDown, OnFingerStationaryBegin, OnFingerMoveBegin, OnFingerMove, OnFingerMoveEnd;
	public static event Action<int, Vector2> OnFingerLongPress, OnFingerTap, OnFingerDoubleTap, OnFingerDragEnd;
	public static event Action<int, Vector2, float> OnFingerStationary, OnFingerStationaryEnd, OnFingerUp;
	public static event Action<int, Vector2, SwipeDirection, float> OnFingerSwipe;
	public static event Action<int, Vector2, Vector2> OnFingerDragBegin, OnFingerDragMove;
	public static event Action<Vector2> OnLongPress, OnTap, OnDoubleTap, OnDragEnd, OnTwoFingerLongPress, OnTwoFingerTap, OnTwoFingerDragEnd;
	public static event Action<Vector2, SwipeDirection, float> OnSwipe, OnTwoFingerSwipe;
	public static event Action<Vector2, Vector2> OnDragBegin, OnDragMove, OnTwoFingerDragBegin, OnTwoFingerDragMove;
	public static event Action<Vector2, Vector2> OnPinchBegin, OnPinchEnd, OnRotationBegin;
	public static event Action<Vector2, Vector2, float> OnPinchMove, OnRotationMove, OnRotationEnd;

	// Host: one finger dragged from pos by delta (drag begin, one move, end).
	public static void ReportDrag(Vector2 pos, Vector2 delta) {
		Vector2 end = pos + delta;
		if (OnFingerDragBegin != null) OnFingerDragBegin(0, pos, pos);
		if (OnDragBegin != null) OnDragBegin(pos, pos);
		if (OnFingerDragMove != null) OnFingerDragMove(0, end, delta);
		if (OnDragMove != null) OnDragMove(end, delta);
		if (OnFingerDragEnd != null) OnFingerDragEnd(0, end);
		if (OnDragEnd != null) OnDragEnd(end);
	}

	// Host: one finger swiped from startPos.
	public static void ReportSwipe(Vector2 startPos, SwipeDirection dir, float velocity) {
		if (OnFingerSwipe != null) OnFingerSwipe(0, startPos, dir, velocity);
		if (OnSwipe != null) OnSwipe(startPos, dir, velocity);
	}

	internal static void Reset() {
		OnFingerDown = OnFingerStationaryBegin = OnFingerMoveBegin = OnFingerMove = OnFingerMoveEnd = null;
		OnFingerLongPress = OnFingerTap = OnFingerDoubleTap = OnFingerDragEnd = null;
		OnFingerStationary = OnFingerStationaryEnd = OnFingerUp = null;
		OnFingerSwipe = null;
		OnFingerDragBegin = OnFingerDragMove = null;
		OnLongPress = OnTap = OnDoubleTap = OnDragEnd = OnTwoFingerLongPress = OnTwoFingerTap = OnTwoFingerDragEnd = null;
		OnSwipe = OnTwoFingerSwipe = null;
		OnDragBegin = OnDragMove = OnTwoFingerDragBegin = OnTwoFingerDragMove = OnPinchBegin = OnPinchEnd = OnRotationBegin = null;
		OnPinchMove = OnRotationMove = OnRotationEnd = null;
	}
}
