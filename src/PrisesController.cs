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
		Firework.renderer.sortingLayerName = "Interface";
		this.Firework.renderer.sortingOrder = 24;
		this.Bubbles.renderer.sortingLayerName = "Interface";
		this.Bubbles.renderer.sortingOrder = 24;
	}

    public bool CongratulationsFinished()
    {
        return congratulated;
    }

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
