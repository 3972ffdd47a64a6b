/*
 * Drives the rider's wheels through hinge-joint motors and keeps the pedal animation in step with
 * them. Init must run first: it caches the rigidbody, moves its centre of mass, and copies the
 * first motor's settings with the torque raised to 30. Move then writes the requested speed into
 * every motor.
 */
using UnityEngine;

public class GeorgeController : MonoBehaviour
{
    public Transform CenterOfMass;
    public Transform playerTransform;
    public Rigidbody2D rigidbody_component;

    private JointMotor2D motortmp,motor_zero;
    public HingeJoint2D[] Motors;
    public Animator PedalsA;
    
    
    public MouthAnimationScript Mouth;

    public void Init()
    {
        playerTransform = transform;

        rigidbody_component = rigidbody2D;

        rigidbody_component.centerOfMass = CenterOfMass.localPosition;
        motortmp = Motors[0].motor;
        motor_zero = motortmp;
        motor_zero.motorSpeed = 0;
        motortmp.maxMotorTorque = 30;                            
    }
    
    public void Move(float velocity)
    {
            motortmp.motorSpeed = velocity;
        foreach (var x in Motors)
        {
            if (!x.useMotor) x.useMotor = true;
            x.motor = motortmp;
        }


        // Pedal speed follows the first wheel's measured joint speed. For example, a joint speed
        // of 80 gives an animator speed of 2.
        PedalsA.speed = Motors[0].jointSpeed / 40.0f;

    }
}
