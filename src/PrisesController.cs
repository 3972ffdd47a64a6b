/*
 * Shows the end-of-race podium: TimeToGivePrises receives the finish order and builds a DOTween
 * sequence that reveals the pedestal and the finishers' faces and prizes, then ends in either
 * bubbles with a laugh or fireworks with a cheer. Both endings set congratulated, which the race
 * controller reads to send the next tap to the menu. Release hides everything and kills the
 * sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public partial class PrisesController : MonoBehaviour {
	public static PrisesController Instance;
	public ParticleSystem Firework;	
	public SpriteRenderer Background;
	public Transform pedestal;
	public Transform[] Faces;
	public Transform[] Prises;
	
	private SpriteRenderer[] FacesSR;
	private Text[] FacesLabel;
	private bool playerWon = false;
	private bool congratulated = false;
	private int playersPlace;
	private List<int> playersFinished;

	public GameObject Bubbles;
	public AudioClip Hurray;
	public AudioClip PeppaLough;

	private Sequence WinnersAnim;

	private void Awake() {
		Instance = this;
		Init();
		// Both particle objects sort on the Interface layer at order 24.
		Firework.renderer.sortingLayerName = "Interface";
		this.Firework.renderer.sortingOrder = 24;
		this.Bubbles.renderer.sortingLayerName = "Interface";
		this.Bubbles.renderer.sortingOrder = 24;
	}

    public bool CongratulationsFinished()
    {
        return congratulated;
    }

	/// <summary>
	/// Resets the podium, then caches each face's child sprite renderer and text label in arrays
	/// indexed like Faces.
	/// </summary>
	public void Init() {
		congratulated = false;
		Release();
		FacesSR = new SpriteRenderer[Faces.Length];	
		FacesLabel = new Text[Faces.Length];
		for (var i = 0; i < Faces.Length; i++) {
			FacesSR[i] = Faces[i].GetComponentInChildren<SpriteRenderer>();
			FacesLabel[i] = Faces[i].GetComponentInChildren<Text>();
		}
	}

	/// <summary>
	/// Shows the podium: the background fades in, the pedestal appears, and the first finishers
	/// (as many as Faces holds) take their rider's picture, name and prize in finish order. Once
	/// shown, the winner is congratulated.
	/// </summary>
	public void TimeToGivePrises(ref List<int> finish_order) {
		// The copy keeps the callback's data intact when the race controller later clears
		// finish_order; playersPlace counts from 1 and is 0 when the player is not listed.
		playersFinished = new List<int>(finish_order);
		playersPlace = playersFinished.IndexOf(Playground2Controller.Instance.playerID) + 1;
		playerWon = playersPlace == 1;
		WinnersAnim = DOTween.Sequence();
		WinnersAnim.Append(Background.DOFade(1f, 0.5f));
		WinnersAnim.Append(pedestal.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack));
		// Each face scales in after the previous one, and Join scales its prize in at the same
		// time.
		for (var i = 0; i < Faces.Length && i < playersFinished.Count; i++) {
			FacesSR[i].sprite = MenuController.Instance.Characters[playersFinished[i]];
			FacesLabel[i].text = MenuController.Instance.CharactersLtext[playersFinished[i]];
			WinnersAnim.Append(Faces[i].DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack));
			WinnersAnim.Join(Prises[i].DOScale(Vector3.one, 0.4f));
		}
		WinnersAnim.AppendCallback(() => {
			// When finisher id 0 comes first, bubbles and a laugh replace the fireworks.
			if (playersFinished[0] == 0) {
				WinnerIsPeppa();
			}
			else {
				Congratulate();
			}
		});
	}

	/// <summary>
	/// Takes the podium away; it reads no face renderer, so Init can call it before they exist.
	/// </summary>
	public void Release() {
		if (WinnersAnim != null) {
			WinnersAnim.Kill();
		}
		congratulated = false;
		Color col = Background.color;
		col.a = 0;
		Background.color = col;
		pedestal.localScale = Vector3.zero;
		foreach (var face in Faces) {
			face.localScale = Vector3.zero;
		}
		foreach (var prise in Prises) {
			prise.localScale = Vector3.zero;
		}
		Bubbles.SetActive(false);
		Firework.Stop();
	}

	private void Congratulate() {
		Firework.Play();
		congratulated = true;
		AudioController.PlaySound(Hurray);
	}

	private void WinnerIsPeppa() {
		Bubbles.SetActive(true);
		congratulated = true;
		AudioController.PlaySound(PeppaLough);
	}
}
