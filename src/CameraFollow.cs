/*
 * Each physics step drives the bike's back-wheel motor from speed and maxMotorF, eases the
 * camera's x toward the bike, and moves background pieces b1 and b2 forward once they fall 19
 * units behind.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {
    
    public Transform Bike;
    public Transform b1, b2;
    public WheelJoint2D BackWheel;
    private JointMotor2D motor;
    public float speed, maxMotorF;
    Vector3 pos;
    float AccDTime;


    void Start()
    {
        BackWheel.motor = motor;
    }

    void MoveCamera()
    {
        pos = transform.position;

        pos.x = Bike.position.x;

        // AccDTime is zeroed after every move, so it holds one fixed step; at 0.02 s the camera
        // covers 6% of the gap per step.
        transform.position = Vector3.Lerp(transform.position, pos, AccDTime * 3);


        
        AccDTime = 0;

        if (b1.position.x < transform.position.x - 19)
        {
            b1.position += Vector3.right * 19.2f * 2;
        }

        if (b2.position.x < transform.position.x - 19)
        {
            b2.position += Vector3.right * 19.2f * 2;
        }
    }


    void FixedUpdate()
    {
        motor.motorSpeed = speed;
        motor.maxMotorTorque = maxMotorF;
        BackWheel.motor = motor;
        AccDTime += Time.fixedDeltaTime;
        MoveCamera();
    }
}
