using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the open panels of the scene in a stack; the Back key closes the one on top.
/// </summary>
public class FocusController : MonoBehaviour {

	private static FocusController instance;

	private List<IFocusable> stack = new List<IFocusable>();

	/// <summary>
	/// One per scene: a new one is made when the scene has none.
	/// </summary>
	public static FocusController Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<FocusController>();
				if (instance == null) {
					instance = new GameObject("FocusController").AddComponent<FocusController>();
				}
			}
			return instance;
		}
	}

	public void Push(IFocusable focusable) {
		stack.Remove(focusable);
		stack.Add(focusable);
	}

	public void Remove(IFocusable focusable) {
		stack.Remove(focusable);
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape) && stack.Count > 0) {
			stack[stack.Count - 1].Close();
		}
	}
}
