/*
 * Fires the head's lough and jump animation triggers and plays the matching clip once per trigger.
 * PlayLoughAnimation and PlayJumpAnimation set a flag along with the trigger. PlayLoughSound and
 * PlayJumpSound play through the playground's PlayerSounds source only while that flag is set,
 * then clear it.
 */
using UnityEngine;

public class HeadAnimationScript : MonoBehaviour {
	bool jump = false, lough = false;
	Animator anim;
	
	public AudioClip PeppaLough;
	public AudioClip PeppaJump;
	
	float min_time_lough = 5; //seconds
	float last_time_lough;
	int minLoughInterval = 0,maxLoughInterval = 8,chance;



	void Start () 
	{
		anim = this.GetComponent<Animator>();
		
		if (anim == null)
			print("No animator attached to "+gameObject.name);
	}
	
	public void PlayLoughSound()
	{
		if (lough)
		{
            if (PeppaLough == null)
            {
                print("No sound attached for  peppa lough");
            }
            else
            {
                AudioController.PlayStream(PlaygroundController.Instance.PlayerSounds, PeppaLough, false);
            }
			lough = false;
		}
	    
	}
	public void PlayJumpSound()
    {
        if (jump)
        {
            if (PeppaJump == null)
            {
                print("No sound attached for  peppa jump");
            }
            else
            {
                AudioController.PlayStream(PlaygroundController.Instance.PlayerSounds, PeppaJump, false);
            }
            jump = false;
        }

	}

	public void PlayLoughAnimation()
	{
		if (!PlaygroundController.Instance.IsPaused() && ((Time.time - last_time_lough) > min_time_lough))
		{
			// Integer Random.Range excludes 30, so chance is 0 to 29 and only 1 to 7 pass: a 7 in
			// 30 chance per call, at most once every 5 seconds. last_time_lough starts at 0, so
			// nothing fires in the first 5 seconds of play.
			chance = Random.Range(0, 30);
			if (minLoughInterval < chance && chance < maxLoughInterval)
            {
				anim.SetTrigger("lough");
				lough = true;
				last_time_lough = Time.time;
			}
		}
	}
	public void PlayJumpAnimation()
	{
		if (gameObject.name == "Mouth")
		{
			anim.SetTrigger("jump");
			jump = true;
		}		
	}
}
