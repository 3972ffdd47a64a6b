/*
 * Holds references to the front and back wheel check points.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour {

	public Transform frontWheelCheck;
	public Transform backWheelCheck;


}
