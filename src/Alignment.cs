/*
 * Puts its object at the right edge of the screen, less a margin.
 */
using UnityEngine;

public class Alignment : MonoBehaviour {

	public float margin = 0.5f;

	public void SetAlignment() {
		Vector3 pos = transform.position;
		pos.x = GetScreen.right - margin;
		transform.position = pos;
	}
}
