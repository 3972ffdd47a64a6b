/*
 * Reacts to 2D collisions with objects tagged Ground by checking whether the first or second
 * playground is active.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour {
	

	public void OnCollisionEnter2D(Collision2D coll) {
		if(coll.gameObject.tag == "Ground")
		{
			if(PlaygroundController.Instance.self.activeInHierarchy)
			{
			}
			if(Playground2Controller.Instance.self.activeInHierarchy)
			{
			}
		}
	}



}
