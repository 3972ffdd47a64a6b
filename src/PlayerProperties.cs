/*
 * Holds references to a player's mouth script, its wheel and pedal animators, and its wheel
 * transforms.
 */
using UnityEngine;

public class PlayerProperties : MonoBehaviour {


	public MouthAnimationScript MouthProperties;
	public Animator WheelsAnim;
	public Animator PedalsAnim;
	public Transform[] Wheels;
}
