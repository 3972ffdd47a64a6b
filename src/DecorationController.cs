/*
 * Sets up a decoration: each bone is moved to a random corner of a square at ±0.8, and when rotate
 * is set the object gets an instant random spin about Z. Reposition moves the object and then runs
 * that same setup again.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class DecorationController : MonoBehaviour {
	public bool rotate;
	public Transform SeflTransform;
	public Transform[] bones;
	float bound = 0.8f;
	private Vector3 tmpv3;
	public void Init () {
		foreach(Transform t in bones)
		{
			// Random.Range(0,6) gives 0 to 5, and 3 to 5 pick -bound, so each axis has an even
			// chance of either sign.
			tmpv3.x = Random.Range(0,6) > 2 ? -bound : bound;
			tmpv3.y = Random.Range(0,6) > 2 ? -bound : bound;
			tmpv3.z = 0;
			t.localPosition = tmpv3;
		}
		if(rotate)
		{
			transform.DORotate(Vector3.forward * Random.Range(-180.0f,180.0f),0,RotateMode.Fast);
		}
	}
	public void Reposition(Vector3 newPos)
	{
		transform.position = newPos;
		Init();
	}
}
