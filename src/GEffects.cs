/*
 * Builds tween requests for a sprite's colour, position, rotation or scale and passes each to
 * GTransitions.To, which stores the target and animates it later from GTransitions.Update. Fade
 * targets keep the renderer's current RGB and change only alpha. Fade and ColorFade first write
 * their start value to the renderer, so the animation begins from that value. ShowItem and
 * HideItem set alpha at once when time is zero, and otherwise fade one renderer or every renderer
 * under the object. The three Transition wrappers act on every running tween of the object.
 */
using UnityEngine;

public static class GEffects {
	// Global
	public static bool CancelTransition(GameObject obj) { return GTransitions.CancelThread(obj); }
	/// <summary>
	/// Moves each tween's clock to its end without touching the object, so a later Update applies
	/// the target and queues onEnd.
	/// </summary>
	public static bool CompleteTransition(GameObject obj) { return GTransitions.CompleteThread(obj); }
	public static void PauseTransition(GameObject obj, bool pause) { GTransitions.PauseThread(obj, pause); }

	// Sprite Renderer
	public static void FadeIn(GameObject obj, float time, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
		param.color = renderer.color;
		// The fade starts from the alpha the sprite has when this call is made, not from its alpha
		// when the delay runs out.
		param.color.a = 1;
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.COLOR, onStart, onEnd);
	}

	public static void FadeOut(GameObject obj, float time, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
		param.color = renderer.color;
		param.color.a = 0;
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.COLOR, onStart, onEnd);
	}

	/// <summary>
	/// The start alpha is written immediately, even before the delay. For example, Fade(obj, 1, 0,
	/// 1, 2) hides the sprite now and shows it over the second after a two-second wait.
	/// </summary>
	public static void Fade(GameObject obj, float time, float from, float to, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
		Color color = renderer.color;
		color.a = from;
		renderer.color = color;
		param.color = color;
		param.color.a = to;
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.COLOR, onStart, onEnd);
	}

	public static void ColorFade(GameObject obj, float time, Color from, Color to, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
		renderer.color = from;
		param.color = to;
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.COLOR, onStart, onEnd);
	}

	// Transform
	public static void Move(GameObject obj, float time, float dx, float dy, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		// The target is the current position plus the offset, and the updater keeps z. For
		// example, from (1,2) with dx=3 and dy=-1 the target is (4,1).
		Vector2 from = obj.transform.position;
		GThreadParams param = new GThreadParams();
		param.position = new Vector2(from.x + dx, from.y + dy);
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.POSITION, onStart, onEnd);
	}

	public static void MoveTo(GameObject obj, float time, float x, float y, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		param.position = new Vector2(x, y);
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.POSITION, onStart, onEnd);
	}

	/// <summary>
	/// Adds to the z angle as Unity reports it, from 0 to 360. For example, 30 from 350 aims at 380
	/// and turns forward by 30.
	/// </summary>
	public static void Rotate(GameObject obj, float time, float angle, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		Vector3 from = obj.transform.rotation.eulerAngles;
		GThreadParams param = new GThreadParams();
		param.rotation = from.z + angle;
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.ROTATION, onStart, onEnd);
	}

	/// <summary>
	/// The updater interpolates the raw numbers, so going from 350 to 10 turns back through 340
	/// degrees rather than forward by 20.
	/// </summary>
	public static void RotateTo(GameObject obj, float time, float angle, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		param.rotation = angle;
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.ROTATION, onStart, onEnd);
	}

	public static void Scale(GameObject obj, float time, float sx, float sy, float delay = 0, Callback onStart = null, Callback onEnd = null) {
		GThreadParams param = new GThreadParams();
		param.scale = new Vector2(sx, sy);
		GTransitions.To(obj, time, delay, param, TRANSITION_TYPE.SCALE, onStart, onEnd);
	}

	// General
	public static void ShowItem(GameObject obj, float time = 0f, Callback callback = null, bool hierarchy = false) {
		// With hierarchy, every SpriteRenderer on the object and its children fades, the object's
		// own included, each starting from alpha 0.
		if (hierarchy) {
			SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();
			// Exactly zero means instant: alpha is set and the callback runs inside this call.
			if (time == 0) {
				foreach (SpriteRenderer renderer in renderers) {
					Color color = renderer.color;
					color.a = 1;
					renderer.color = color;
				}
				if (callback != null)
					callback();
			} else {
				// All the closures share this flag, so the callback runs once, when the first fade
				// ends. If there are no renderers and time is not zero, it never runs.
				bool called = false;
				foreach (SpriteRenderer renderer in renderers) {
					Callback call = delegate() {
						if (!called) {
							if (callback != null)
								callback();
							called = true;
						}
					};
					GEffects.Fade(renderer.gameObject, time, 0, 1, 0, null, call);
				}
			}
		} else {
			SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
			if (time == 0) {
				Color color = renderer.color;
				color.a = 1;
				renderer.color = color;
				if (callback != null)
					callback();
			} else {
				// The callback becomes the single fade's onEnd, so it runs once when that fade
				// ends.
				GEffects.Fade(renderer.gameObject, time, 0, 1, 0, null, callback);
			}
		}
	}

	/// <summary>
	/// Mirrors ShowItem, with alpha going to 0 and timed fades starting from alpha 1.
	/// </summary>
	public static void HideItem(GameObject obj, float time = 0f, Callback callback = null, bool hierarchy = false) {
		if (hierarchy) {
			SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();
			if (time == 0) {
				foreach (SpriteRenderer renderer in renderers) {
					Color color = renderer.color;
					color.a = 0;
					renderer.color = color;
				}
				if (callback != null)
					callback();
			} else {
				bool called = false;
				foreach (SpriteRenderer renderer in renderers) {
					Callback call = delegate() {
						if (!called) {
							if (callback != null)
								callback();
							called = true;
						}
					};
					GEffects.Fade(renderer.gameObject, time, 1, 0, 0, null, call);
				}
			}
		} else {
			SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
			if (time == 0) {
				Color color = renderer.color;
				color.a = 0;
				renderer.color = color;
				if (callback != null)
					callback();
			} else {
				GEffects.Fade(renderer.gameObject, time, 1, 0, 0, null, callback);
			}
		}
	}
}
