/*
 * Turns the first touch of each frame into calls on InputBase components. Process first sends the
 * phase to objects registered with SetFocus. It then raycasts at the touch point and sends the
 * touch to an unfocused InputBase under it, or to TapController if nothing is hit. It also tracks
 * the touch's world position and its change per frame, for dragging.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every handler returns false unless overridden. Subclasses set focus to get events through the
/// focus list instead of the raycast.
/// </summary>
public class InputBase : MonoBehaviour {
	protected bool focus;
	public bool IsFocused() { return focus; }
	public virtual bool OnTouchDown(Vector2 point) { return false; }
	public virtual bool OnTouchUp(Vector2 point) { return false; }
	public virtual bool OnTouchMove(Vector2 point) { return false; }
	public virtual bool OnTouchExit(Vector2 point) { return false; }
	public virtual bool OnTap(Vector2 position) { return false; }
	public virtual bool OnEsc() { return false; }
}

public class InputManager : MonoBehaviour {

	public static InputManager Instance;
	public LayerMask touchInputMask;

	private List<InputBase> focused;

	private Vector2 touchPosition;
	private Vector2 prevTouchPosition;
	private Vector2 deltaPosition;

	private bool lockTouchListener;

	void Awake() {
		Instance = this;
	}

	public void Init() {
		focused = new List<InputBase>();
		lockTouchListener = false;

		touchPosition = new Vector2(); prevTouchPosition = new Vector2(); deltaPosition = new Vector2();
	}

	public void Release() {
		focused.Clear();
		lockTouchListener = false;
	}

	public void LockListener(bool _lock) {
		lockTouchListener = _lock;
	}

	public bool IsListenerLocked() { return lockTouchListener; }

	public Vector2 GetTouchPosition() { return touchPosition; }
	public Vector2 GetDeltaPosition() { return deltaPosition; }

	public bool HasFocusedObjects() { return focused.Count > 0; }

	// Для объектов, которые хотят перетаскивать мышью
	public void SetFocus(InputBase _focus) { focused.Add(_focus); }
	/// <summary>
	/// Removes one occurrence only. SetFocus uses List.Add, so an object focused twice gets each
	/// event twice.
	/// </summary>
	public void RemoveFocus(InputBase _focus) { focused.Remove(_focus); }
	public void ClearFocus() { focused.Clear(); }

	// Нажатие мыши/тача
	void CheckTouch(TouchPhase phase, Vector3 position) {
		Vector3 touch = Camera.main.ScreenToWorldPoint(position);
		// The zero direction makes the cast test only the point itself, against colliders in
		// touchInputMask.
		RaycastHit2D raycast = Physics2D.Raycast(touch, Vector2.zero, 20, touchInputMask);
		if (raycast.collider != null) {
			GameObject target = raycast.transform.gameObject;
			InputBase button = target.GetComponent<InputBase>();
			if (button) {
				Touch(button, phase, raycast.point);
			}
		// Жмакнул в никуда
		} else {
			if (phase == TouchPhase.Began)
				TapController.Instance.OnTap(touch);
			
			if (phase == TouchPhase.Moved)
				TapController.Instance.OnTouchMove(touch);
		}
	}
	
	bool Touch(InputBase input, TouchPhase phase, Vector2 point, bool focus = false) {
		bool ret = false;
		// Events go only where the focus flag matches: raycast hits reach unfocused objects and
		// FocusedItems reaches focused ones. A focused object under the finger is therefore not
		// called twice.
		if (input != null && input.IsFocused() == focus) {
			switch (phase) {
				case TouchPhase.Began: ret = input.OnTouchDown(point); break;
				case TouchPhase.Ended: ret = input.OnTouchUp(point); break;
				case TouchPhase.Moved: case TouchPhase.Stationary: ret = input.OnTouchMove(point); break;
				case TouchPhase.Canceled: ret = input.OnTouchExit(point); break;
			}
		}
		return ret;
	}
	
	// Для объектов, которые хотят перетаскивать мышью
	private void FocusedItems() {
		// With no touch the phase stays Began, so focused objects get no call.
		TouchPhase phase = TouchPhase.Began;
		Vector3 position = new Vector3();
		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			phase = touch.phase;
			position = touch.position;
		}
		position = Camera.main.ScreenToWorldPoint(position);
		if (phase != TouchPhase.Began) {
			for (int i = focused.Count-1; i >= 0; i--) {
				InputBase input = focused[i];
				Touch(input, phase, position, true);
			}
		}
	}

	public void Process() {
		prevTouchPosition = touchPosition;

		// While locked, no input is read and deltaPosition keeps its last value.
		if (lockTouchListener)
			return;

		FocusedItems();
		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			CheckTouch(touch.phase, touch.position);

			touchPosition = Camera.main.ScreenToWorldPoint(touch.position);
			// A new touch starts with zero delta instead of jumping from where the last touch
			// ended.
			if (touch.phase == TouchPhase.Began) prevTouchPosition = touchPosition;
		}

		if (Input.GetKeyDown(KeyCode.Escape)) {
			TapController.Instance.OnEsc();
		}

		// With no touch both positions are equal, so the delta is zero.
		deltaPosition = touchPosition - prevTouchPosition;
	}
}
