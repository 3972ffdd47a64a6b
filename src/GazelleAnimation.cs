/*
 * Positions the countdown gazelle 3 units inside the right screen edge and starts its countdown
 * animation. PlaySound plays the chosen clip, and index 2 also starts the race.
 */
using UnityEngine;

public class GazelleAnimation : MonoBehaviour {

	public static GazelleAnimation Instance;
	public Animator Anim;
	public AudioClip[] Sounds = new AudioClip[3];
	void Awake(){
		Instance = this;
	}
	public void Init()
	{
		transform.position = new Vector3(GetScreen.right - 3.0f,transform.position.y,0);
	}
	public void PlaySound(int index)
	{
		AudioController.PlaySound(Sounds[index], Vector3.zero);
		if(index == 2)
		{
			Playground2Controller.Instance.StartTheRace();
		}
	}
	public void StartCountdown()
	{
		Anim.SetTrigger("Countdown");
	}

}
