/*
 * Plays a character's laugh and jump clips through PlaygroundController's PlayerSounds when they
 * are assigned, and fires the matching animator triggers. The laugh trigger fires on about one
 * call in ten. The jump trigger fires only on the object named Mouth.
 */
using UnityEngine;

public class MouthAnimationScript : MonoBehaviour {
	
	private Animator anim;
	string stateName;
	public AudioClip Lough = null;
	public AudioClip Jump = null;
	// Use this for initialization
	void Start () {
		// The animation methods use anim, so they depend on Start having run first.
		anim = GetComponent<Animator>();
		if(anim == null)
		{

		}
	}
	public void PlayLoughSound()
	{
		if(Lough == null)
		{
	
		}
		else
		{
			AudioController.PlayStream(PlaygroundController.Instance.PlayerSounds, Lough, false);
		}
	}
	public void PlayJumpSound()
	{
		if(Jump == null)
		{
			
		}
		else
		{
			AudioController.PlayStream(PlaygroundController.Instance.PlayerSounds, Jump, false);
		}
	}
	
	public void PlayLoughAnimation()
	{
		if(Random.value <0.1f)
		{
			anim.SetTrigger ("lough");
		}
	}
	public void PlayJumpAnimation()
	{
		if(gameObject.name == "Mouth")
		{
		anim.SetTrigger("jump");
		}
	}
}
