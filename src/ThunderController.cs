/*
 * Turns a lightning animator on or off and stores a strike probability. On each SpawnThunder call,
 * it may flash the main light twice and play one or two thunderbolt particle systems at random
 * horizontal positions.
 */
using UnityEngine;
using DG.Tweening;

public class ThunderController : MonoBehaviour 
{
	public ParticleSystem[] Thunderbolts;
	float ThunderChance;

	void Awake()
	{
	}
	public void ActivateThunder(bool param, float chance = 0.2f)
	{
		GetComponent<Animator>().enabled = param;
		ThunderChance = chance;
	}
	public void SpawnThunder()
	{
		if(Random.value < ThunderChance)
		{
			int first_thunder = Random.Range(0,Thunderbolts.Length);
			Sequence SunSeq = DOTween.Sequence();
			SunSeq.Append(WeatherController.Instance.GeneralLight.DOIntensity(0.5f, 0.1f));
			// The return target is read when the sequence is built, so the light comes back to its
			// pre-strike intensity.
			SunSeq.Append(WeatherController.Instance.GeneralLight.DOIntensity(WeatherController.Instance.GeneralLight.intensity, 0.1f));
			SunSeq.SetLoops(2);
			InitThunder(first_thunder);
			if(Random.value < ThunderChance*0.5f)
			{
				// Switches between indices 0 and 1, so a second bolt plays on the other system.
				first_thunder = (first_thunder + 1)%2;
				InitThunder(first_thunder);
			}
		}
	}
	void InitThunder(int index)
	{
		Thunderbolts[index].transform.localPosition = Vector3.right * Random.Range(GetScreen.left+2, GetScreen.right-2);
		Thunderbolts[index].Play();
	}
}
