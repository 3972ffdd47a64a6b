/*
 * Gives the visible screen edges and size in world units, converting through the camera named "GUI
 * Camera" if one exists and through the main camera otherwise.
 */
using UnityEngine;

public static class GetScreen {

	private static string cameraName = "GUI Camera"; // Camera

	public static float left {
		get {
			// Screen point (0,0) is the bottom-left corner, giving left and bottom; (width,
			// height) gives right and top.
			return ScreenToWorldPoint(new Vector3(0,0,0)).x;
		}
	}

	public static float right {
		get {
			return ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)).x;
		}
	}

	public static float bottom {
		get {
			return ScreenToWorldPoint(new Vector3(0, 0, 0)).y;
		}
	}

	public static float top {
		get {
			return ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)).y;
		}
	}

	public static float width {
		get {
			return right-left;
		}
	}

	public static float height {
		get {
			return top-bottom;
		}
	}

	public static Vector3 ScreenToWorldPoint(Vector3 point) {
		Camera c = Camera.main;
		// If several cameras share the name, the last one in allCameras is used.
		for (int i = 0; i < Camera.allCamerasCount; i++) {
			if (Camera.allCameras[i].name == cameraName)
				c = Camera.allCameras[i];
		}
		return c.ScreenToWorldPoint(point);
	}

	public static Vector2 WorldToScreenPoint(Vector3 point) {
		Camera c = Camera.main;
		for (int i = 0; i < Camera.allCamerasCount; i++) {
			if (Camera.allCameras[i].name == cameraName)
				c = Camera.allCameras[i];
		}
		return c.WorldToScreenPoint(point);
	}
}
