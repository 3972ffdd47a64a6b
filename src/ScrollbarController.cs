/*
 * Keeps rider markers on a progress bar: Init maps track distance to bar length, and
 * UpdatePositions moves each marker using the distances from the start flag passed in each racing
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarController : MonoBehaviour {
	public static ScrollbarController Instance;
	public Transform[] Players;
	public Transform BarStart;
	public Transform BarEnd;
	
	private int inactivePlayer;
	private SpriteRenderer[] playersSR;
	private float TrackLength = 0;
	private float coefficient;
	
	Vector3 tmpv3 = Vector3.zero;
	
	private void Awake() {
		Instance = this;
	}

	
	public void Init(float startPos, float finishPos, int inactivePlayer) { 
		BarEnd.GetComponent<Alignment>().SetAlignment();
		
		playersSR = new SpriteRenderer[Players.Length];
		this.inactivePlayer = inactivePlayer;
		// Bar units per world unit: a bar end at 8 and a 400-unit track give 0.02, so a rider 200
		// units in sits at 4.
		coefficient = BarEnd.localPosition.x / (finishPos - startPos);
		for (var a = 0; a < Players.Length; a++) {
			Players[a].gameObject.SetActive((a != inactivePlayer));
			playersSR[a] = Players[a].GetComponentInChildren<SpriteRenderer>();
			Players[a].localPosition = Vector3.zero;
		}
		SpriteRenderer tmp = this.playersSR[Playground2Controller.Instance.playerID];
		// The player's marker is raised 6 in sort order and Release lowers it by 6, so each Init
		// needs exactly one Release.
		tmp.sortingOrder += 6;
	}
	public void UpdatePositions(ref float[] playersPositions) {
		tmpv3 = Vector3.zero;
		for (var a = 0; a < playersPositions.Length; a++) {
			// The sitting-out rider and riders still behind the start are skipped, and a marker
			// stops once it reaches the bar's end.
			if (inactivePlayer != a  && playersPositions[a] >= 0) {
				if (Players[a].localPosition.x < this.BarEnd.localPosition.x) {
					tmpv3.x = playersPositions[a]*coefficient;
					Players[a].localPosition = tmpv3;
				}
			}
		}
	}
	public void Release() {
		SpriteRenderer tmp = this.playersSR[Playground2Controller.Instance.playerID];
		tmp.sortingOrder -= 6;
	}
}
