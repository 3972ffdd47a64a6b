/*
 * Shows and hides the race tutorial panel: Playground2Controller calls ShowTutorial in Init and
 * Release on teardown. The panel layout follows the race mode, the listed colliders stay off while
 * it shows, and the don't-show choice is kept in PlayerPrefs under "DontShow".
 */
using UnityEngine;
using DG.Tweening;

public partial class TutorialController : MonoBehaviour {
	public static TutorialController Instance;
	public Collider2D[] ObjToDisable;
	public bool isShown = false;
	public SpriteRenderer ExitBack;
	public Transform Toggle;
	public Transform Pannel;
	public Transform Holder;
	public GameObject mode1;
	public GameObject mode2;

	public bool dontShow = false;
	public UnityEngine.UI.Toggle toggle_btn;
	private Tween delayedShow;

	public void DontShow()
    {
		// Saves at once, so the choice lasts across sessions.
		dontShow = toggle_btn.isOn;
		PlayerPrefs.SetInt("DontShow", dontShow ? 1 : 0);
		PlayerPrefs.Save();
	}
	private void EnableObjects(bool param) {
		foreach (var tmp in ObjToDisable) {
			tmp.enabled = param;
		}
	}

	private void Awake() {
		isShown = false;
		Instance = this;
		dontShow = PlayerPrefs.GetInt("DontShow", 0) != 0;
		toggle_btn.isOn = dontShow;
	}

	private void SwitchToSecondMode() {
		mode2.SetActive(true);
		mode1.SetActive(false);
		Pannel.localScale = new Vector3(1, 1.18f, 1);
		Toggle.localPosition = new Vector3(0, -1.75f, 0);
	}
	private void SwitchToFirstMode() {
		mode2.SetActive(false);
		mode1.SetActive(true);
		Pannel.localScale = new Vector3(1, 0.7f, 1);
		Toggle.localPosition = new Vector3(0, -1f, 0);
	}
	public void Release() {
		HideTutorial(0f);
	}
	/// <summary>
	/// Shows the panel for the current race mode after delay seconds; a delayed show is skipped
	/// while dontShow is set.
	/// </summary>
	public void ShowTutorial(float delay) {
		DropDelayedShow();
		if (delay > 0) {
			// The delay runs on scaled time, and the callback clears delayedShow first so
			// DropDelayedShow does not kill a finished tween.
			delayedShow = DOVirtual.DelayedCall(delay, () => {
				delayedShow = null;
				if (!dontShow) {
					Show();
				}
			}, false);
		}
		else {
			// A show with no delay ignores dontShow.
			Show();
		}
	}
	private void Show() {
		// Tap mode gets the second layout, with a taller panel and the toggle placed lower.
		if (Playground2Controller.Instance.GetMode()) {
			SwitchToSecondMode();
		}
		else {
			SwitchToFirstMode();
		}
		isShown = true;
		EnableObjects(false);
		ExitBack.DOKill();
		ExitBack.DOFade(1f, 0.5f);
		Holder.DOKill();
		Holder.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
	}
	/// <summary>
	/// Drops a pending delayed show, gives the input back at once and takes the panel away over
	/// time seconds.
	/// </summary>
	public void HideTutorial(float time) {
		DropDelayedShow();
		isShown = false;
		EnableObjects(true);
		ExitBack.DOKill();
		ExitBack.DOFade(0f, time);
		Holder.DOKill();
		Holder.DOScale(Vector3.zero, time);
	}
	private void DropDelayedShow() {
		if (delayedShow != null) {
			delayedShow.Kill();
			delayedShow = null;
		}
	}
	private void Hide() {
		HideTutorial(0.5f);
	}
}
