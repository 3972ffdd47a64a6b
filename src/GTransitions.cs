/*
 * Runs tweens as a list of GThread records, each tying one GameObject and one property kind to
 * start and target values, a delay and a duration. To reads the start value at creation. Update,
 * called once per frame, advances unpaused records by Time.deltaTime, writes the interpolated
 * value, then removes finished records and runs their onEnd callbacks last. Init must run before
 * To or Update, because the lists are created there. Release empties the lists without running
 * callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class GThreadParams {
	public Vector2 position;
	public Vector2 scale;
	public float rotation;
	public Color color;

	public GThreadParams() { }
}

/// <summary>
/// time counts from creation and includes the delay; the tween is done once time reaches delay +
/// duration.
/// </summary>
public class GThread {
	public GameObject obj;

	public Transform transform;
	public SpriteRenderer renderer;

	public GThreadParams from;
	public GThreadParams to;

	public int id;
	public float duration;
	public float delay;
	public float time;
	public bool pause;
	public TRANSITION_TYPE type;

	public Callback onStart;
	public Callback onEnd;
}

public static class GTransitions {

	private static List<GThread> threads;
	private static List<Callback> callbacks;
	/// <summary>
	/// To increments this before use, so ids start at 1 after Init or Release.
	/// </summary>
	private static int id;

	public static void Init() {
		threads = new List<GThread>();
		callbacks = new List<Callback>();
		id = 0;
	}

	public static void Release() {
		threads.Clear();
		callbacks.Clear();
		id = 0;
	}

	public static bool CancelThread(GameObject obj) {
		bool result = false;
		// The loop runs backwards so that RemoveAt does not skip the next record.
		for (int i = threads.Count-1; i >= 0; i--) {
			GThread thread = threads[i];
			if (thread.obj == obj) {
				threads.RemoveAt(i);
				result = true;
			}
		}
		return result;
	}

	public static bool CompleteThread(GameObject obj) {
		bool result = false;
		for (int i = threads.Count-1; i >= 0; i--) {
			GThread thread = threads[i];
			if (thread.obj == obj) {
				thread.time = thread.duration+thread.delay;
				thread.pause = false;
				result = true;
			}
		}
		return result;
	}

	public static void PauseThread(GameObject obj, bool pause) {
		for (int i = threads.Count-1; i >= 0; i--) {
			GThread thread = threads[i];
			if (thread.obj == obj) {
				thread.pause = pause;
			}
		}
	}

	public static bool Cancel(int id) {
		bool result = false;
		for (int i = threads.Count-1; i >= 0; i--) {
			GThread thread = threads[i];
			if (thread.id == id) {
				threads.RemoveAt(i);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// The params object is kept as the target itself. The start value read here overwrites any
	/// change made to the object during the delay on the first animated frame.
	/// </summary>
	public static void To(GameObject obj, float duration, float delay, GThreadParams transform, TRANSITION_TYPE type, Callback onStart, Callback onEnd) {
		id++;
		GThread thread = new GThread();
		thread.obj = obj;
		thread.transform = obj.transform;
		thread.renderer = obj.GetComponent<SpriteRenderer>();
		thread.id = id;
		thread.time = 0;
		thread.duration = duration;
		thread.delay = delay;
		thread.type = type;
		thread.onStart = onStart;
		thread.onEnd = onEnd;
		thread.to = transform;
		thread.pause = false;

		thread.from = new GThreadParams();
		if (type == TRANSITION_TYPE.POSITION)
			thread.from.position = thread.transform.position;
		else if (type == TRANSITION_TYPE.ROTATION)
			thread.from.rotation = thread.transform.rotation.eulerAngles.z;
		else if (type == TRANSITION_TYPE.SCALE)
			thread.from.scale = thread.transform.localScale;
		else if (type == TRANSITION_TYPE.COLOR)
			thread.from.color = thread.renderer.color;
		threads.Add(thread);
	}

	public static void Update() {
		for (int i = threads.Count-1; i >= 0; i--) {
			GThread thread = threads[i];
			if (thread.pause)
				continue;
			
			// Unity treats a destroyed object as null, so its record is dropped and onEnd is not
			// called.
			if (thread.obj == null) {
				Debug.Log("WARNING: Transition object with id '"+thread.id+"' doesn`t exist!");
				Cancel(thread.id);
			} else {
				thread.time += Time.deltaTime;
				if (thread.time > thread.delay) {
					if (thread.onStart != null) {
						thread.onStart();
						thread.onStart = null;
					}

					GThreadParams tr = new GThreadParams();
					// Once past the end the target is used directly, so a duration of 0 never
					// divides. Otherwise progress is (time - delay) / duration; for example, delay
					// 0.2, duration 0.5 and time 0.45 give 0.5.
					if (thread.time >= thread.duration+thread.delay) {
						tr = thread.to;
					} else {
						if (thread.type == TRANSITION_TYPE.POSITION)
							tr.position = Vector2.Lerp(thread.from.position, thread.to.position, (thread.time-thread.delay)/thread.duration);
						else if (thread.type == TRANSITION_TYPE.ROTATION)
							tr.rotation = Mathf.Lerp(thread.from.rotation, thread.to.rotation, (thread.time-thread.delay)/thread.duration);
						else if (thread.type == TRANSITION_TYPE.SCALE)
							tr.scale = Vector2.Lerp(thread.from.scale, thread.to.scale, (thread.time-thread.delay)/thread.duration);
						else if (thread.type == TRANSITION_TYPE.COLOR)
							tr.color = Color.Lerp(thread.from.color, thread.to.color, (thread.time-thread.delay)/thread.duration);
					}

					// Rotation rebuilds the quaternion around z only, which drops any x or y tilt.
					if (thread.type == TRANSITION_TYPE.POSITION)
						thread.transform.position = new Vector3(tr.position.x, tr.position.y, thread.transform.position.z);
					else if (thread.type == TRANSITION_TYPE.ROTATION)
						thread.transform.rotation = Quaternion.Euler(new Vector3(0, 0, tr.rotation));
					else if (thread.type == TRANSITION_TYPE.SCALE)
						thread.transform.localScale = new Vector3(tr.scale.x, tr.scale.y, thread.transform.localScale.z);
					else if (thread.type == TRANSITION_TYPE.COLOR)
						thread.renderer.color = tr.color;
				}
			}
		}
		// onEnd callbacks are gathered first so that a callback starting tweens leaves this walk
		// intact. Reading the backwards-built list in reverse then runs them in tween creation
		// order.
		for (int i = threads.Count-1; i >= 0; i--) {
			GThread thread = threads[i];
			if (thread.time >= thread.duration+thread.delay) {
				if (thread.onEnd != null) {
					callbacks.Add(thread.onEnd);
				}
				threads.RemoveAt(i);
			}
		}

		// Call callbacks before another runs
		for (int i = callbacks.Count-1; i >= 0; i--) {
			Callback callback = callbacks[i];
			if (callback != null)
				callback();
		}
		callbacks.Clear();
	}
}
