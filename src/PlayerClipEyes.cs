/*
 * Fires the ClipEyes animator trigger on roughly one call in five.
 */
using UnityEngine;

public class PlayerClipEyes : MonoBehaviour {

	public Animator Anim;

	public void Clip()
	{
		if(Random.value<0.2f)
		{
			Anim.SetTrigger("ClipEyes");
		}
	}

}
