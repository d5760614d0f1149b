// Stand-in for NGUITools: SetActive as NGUI did it on Unity 4.
using UnityEngine;

public static class NGUITools
{
	// Deactivating sets only the object itself inactive. Activating sets it active and, when none of its
	// children is active (a tree hidden the old, recursive way), activates all of them the same way.
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		if (state) Activate(go.transform); else go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; i++) Activate(t.GetChild(i));
	}
}
