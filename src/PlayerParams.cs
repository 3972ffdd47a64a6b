/*
 * Drives one bike rider, either the player or an AI opponent, through a Rigidbody2D and
 * hinge-joint wheel motors. Init must run first: it caches the transform, rigidbody and motor
 * settings and shows or hides the object. Update raycasts from the wheels to refresh the grounded
 * state and clamps horizontal speed, while the public Move and Process apply drive force and run
 * per-step logic. Process holds the opponent AI, which schedules jumps and scales motor force by
 * its x gap to the player, and it also runs the barrier stun. Delayed calls go into a list so that
 * Release can kill them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PlayerParams : MonoBehaviour {

    public float jumpForce;
    public float doubleJumpForce;

    public float maxSpeed;

    /// <summary>
    /// Its sign is set in Process (negative when the opponent is ahead of the player, positive when
    /// behind), and Move turns it into motorForce = 1 + modifier * acceleration, e.g. 1 + 0.2 * 0.9
    /// = 1.18.
    /// </summary>
    public float velocityModifyer = 0.2f;
    /// <summary>
    /// Horizontal gap to the player beyond which the opponent starts a velocity change.
    /// </summary>
    public float allowedDistance = 9f;
    public bool inactive;
    /// <summary>
    /// canJump and doubleJump make Jump alternate between single and double jump; landing resets
    /// both.
    /// </summary>
    private bool canJump;
    private bool doubleJump;
    private bool isGrounded;

    /// <summary>
    /// Set by a Barrier trigger and cleared by Process once the stun count runs out.
    /// </summary>
    private bool hitBarrier;

    private bool opponent;

    private bool velocityChange;
    private float tmpf;
    private float acceleration;


    // HIT
    private int hitCount;
    private int hitID;
    private float distance;

    // ID
    public int ID;

    // Jump 
    private float minJumpDelay = 0.3f;
    private float maxJumpDelay = 1.0f;

    private float distToGround = 2.0f;

    // Private
    private bool tmpB;
    /// <summary>
    /// Speed multiplier: the player's value is kept in [0, 1.2] by ModifyMotorTorque, and
    /// LimitVelocity caps x speed at max_velocity * motorForce, e.g. 3.5 * 1.0 = 3.5.
    /// </summary>
    private float motorForce = 1.0f;

    /// <summary>
    /// Init replaces the x with the left screen edge minus 2, so the rider starts just off screen.
    /// </summary>
    private Vector3 DefaultPlayerOutScreenPos = new Vector3(-20.0f, -1.53f, 0.0f);
    private bool limitVel = true;
    /// <summary>
    /// Stun length in Process calls; the player uses half of it.
    /// </summary>
    private int hitDuration = 30;

    private float groundCheckLength = 0.5f;
    private float max_velocity = 3.5f;
    private Vector2 savedSpeed;

    /// <summary>
    /// Period of the opponent's random jump trigger in Process.
    /// </summary>
    private float randomJump;
    private Vector3 tmpv3;
    private bool slowDown;
    private RaycastHit2D hit_result;

    // Ground layer
    public LayerMask Ground;
    public LayerMask Barriers;

    // Positions
    public Transform CenterOfMass;
    public Transform DistanceChecker;

    // Transform
    public Transform playerTransform;

    // Rigidbody2D
    public Rigidbody2D rigidbody_component;


    // Setting Motors's params
    private JointMotor2D motortmp;
    private JointMotor2D motor_zero;

    // Arrays
    public Transform[] WheelsT;
    public HingeJoint2D[] Motors;

    // Components
    public Animator PedalsA;
    public Animator EyesA;
    public MouthAnimationScript MouthController;
    public SpriteOrdering SpriteOrderer;


    // Bike front lights
    public SpriteRenderer bike_lights;

    // Tweens cleanup
    private List<Tween> TweensToKill = new List<Tween>();

    // Sounds
    public AudioClip jumpSound;
    public AudioClip selfSound;
    public AudioClip playerJump;

    /// <summary>
    /// Only the last collider's instance ID is remembered, so re-entering the same object is
    /// ignored until a different collider has been entered.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D coll)
    {
        // If hit already - return
        if (hitID == coll.gameObject.GetInstanceID())
            return;

        hitID = coll.gameObject.GetInstanceID();

       

        if (coll.tag.Equals("Detector") && opponent && !inactive)
        {
            // An active opponent jumps after a random delay between minJumpDelay and maxJumpDelay.
            TweensToKill.Add(
                DOVirtual.DelayedCall(UnityEngine.Random.Range(minJumpDelay, maxJumpDelay), delegate()
                {
                    DelayedJump();
                }));               
        }

        if (coll.tag.Equals("Barrier"))
        {
            // Only the first barrier hit takes effect until Process clears the stun.
            if (!hitBarrier)
            {
                rigidbody_component.velocity = Vector2.zero;
                hitCount = 0;
                hitBarrier = true;
            }
        }
   }

    /// <summary>
    /// Ignored in the air; clamps to [0, 1], or to [0, 1.2] with boost, e.g. 1.19 + 0.02 with boost
    /// becomes 1.2.
    /// </summary>
    public void ModifyMotorTorque(float amount, bool boost)
    {
        if (!isGrounded)
            return;

        motorForce += amount;

        if (!boost)
        {
            if (motorForce > 1.0f)
                motorForce = 1.0f;

            if (motorForce < 0f)
                motorForce = 0f;
        }
        else
        {
            if (motorForce > 1.2f)
                motorForce = 1.2f;

            if (motorForce < 0f)
                motorForce = 0f;
        }
    }

    void Update()
    {
        tmpB = false;

        foreach (var wheel in WheelsT)
        {
            Debug.DrawRay(wheel.position, -Vector2.up * groundCheckLength, Color.red);
            // Grounded if any wheel's downward ray reports a positive hit distance.
            tmpB = tmpB || Physics2D.Raycast(wheel.position, -Vector2.up, groundCheckLength, Playground2Controller.Instance.GroundLayer).distance > 0f;
        }

        // Only the landing transition unlocks rotation and restores both jumps.
        if (!isGrounded && tmpB)
        {
            rigidbody_component.fixedAngle = false;

            canJump = true;
            doubleJump = false;
        }

        isGrounded = tmpB;
        LimitVelocity();
    }


    public void Process()
    {
        // For the player, maxSpeed tracks the highest x velocity reached.
        if (rigidbody_component.velocity.x > maxSpeed && !opponent)
            maxSpeed = rigidbody_component.velocity.x;


        // In this mode, the player's grounded motor force drains by 0.002 per call.
        if (!opponent && Playground2Controller.Instance.IsRaceStarted() && isGrounded && Playground2Controller.Instance.GetMode())
            ModifyMotorTorque(-0.002f, true);
        


        if(opponent && !inactive && Playground2Controller.Instance.RaceStarted())
        {
            if (velocityChange)
            {
                // acceleration decays by 0.001 per call until it goes negative; then it resets to
                // 1 and a new change may start, e.g. from 0.9 this takes about 900 calls.
                if (acceleration < 0.0f)
                {
                    acceleration = 1.0f;
                    velocityChange = false;
                }
                else
                    acceleration -= 0.001f;
            }

            // Fires when game time modulo randomJump falls in a 0.012 s window, with the rotation
            // quaternion's z above -0.19.
            if(playerTransform.rotation.z > -0.19f && Time.time % randomJump < 0.012f)
            {
                Jump(0);

                // A 0.5 in 20 (1 in 40) chance queues a follow-up random jump one second later.
                if (UnityEngine.Random.Range(0.0f, 20.0f) < 0.5f)
                {
                    TweensToKill.Add(
                   DOVirtual.DelayedCall(1.0f, delegate ()
                   {
                       DelayedJump(true);
                   }));
                   
                }
                // Later random jump periods lie between 2 and 5 seconds.
                randomJump = UnityEngine.Random.Range(2.0f, 5.0f);
            }

            // Distance steering only runs between 25 units past the start and 25 units before the
            // finish; elsewhere acceleration is 0, so Move yields motorForce 1.
            if (playerTransform.position.x < Playground2Controller.Instance.FinishF.position.x - 25.0f)
            {
                if (playerTransform.position.x > Playground2Controller.Instance.StartF.position.x + 25.0f)
                {
                    tmpf = playerTransform.position.x - Playground2Controller.Instance.GetPlayersPosX();

                    if (!velocityChange && Playground2Controller.Instance.GetMode())
                    {
                        if (Mathf.Abs(tmpf) > allowedDistance)
                        {

                            velocityChange = true;
                            // E.g. an opponent 10 units ahead gives tmpf = 10 > 9, so the modifier
                            // becomes -0.2 and the opponent slows.
                            velocityModifyer = (tmpf > 0) ? Mathf.Abs(velocityModifyer) * -1 : Mathf.Abs(velocityModifyer);
                            acceleration = 1.0f * UnityEngine.Random.Range(0.8f, 1.0f);
                        }
                    }
                    else
                    {
                        // When more than 5 units ahead, minJumpDelay is tweened down from
                        // maxJumpDelay over tmpf seconds; slowDown stops a second tween from
                        // stacking.
                        if (tmpf > 5.0f && !slowDown)
                        {
                            slowDown = true;

                            TweensToKill.Add(
                                DOVirtual.Float(maxJumpDelay, minJumpDelay, tmpf, (x) => minJumpDelay = x)
                                .OnComplete(delegate ()
                                {
                                    slowDown = false;
                                }));
                        }
                    }
                }
                else
                    acceleration = 0f;
            }
            else
                acceleration = 0f;
          
        }

        CheckIfGrounded();

        if (hitBarrier)
        {
            // The stun lasts 15 calls for the player and 30 for an opponent; x velocity is zeroed
            // each call and y is kept. E.g. for the player, hitCount 14 gives 15 == 15, which
            // clears the stun.
            if (hitCount < hitDuration * (!opponent ? 0.5f : 1f))
            {
                rigidbody_component.velocity = Vector2.up * rigidbody_component.velocity.y;
                if (hitCount + 1 == hitDuration * (!opponent ? 0.5f : 1f))
                {
                    hitBarrier = false;
                }
                else
                    hitCount++;
            }
        }

    }
    private void LimitVelocity()
    {

        if (limitVel)
        {
            tmpv3 = rigidbody_component.velocity;
            // The lower bound of 0 also stops backward motion.
            tmpv3.x = Mathf.Clamp(tmpv3.x, 0.0f, max_velocity * motorForce);

            rigidbody_component.velocity = tmpv3;
        }              
    }

    public void SetBikeLights(float value)
    {
        // value is on a 0–255 scale, converted to alpha and faded over one second.
        bike_lights.DOFade(value / 255, 1.0f);
    }

    public void Init(bool isOpponent, bool inactive)
    {
        slowDown = false;

        // Starts the lights fully transparent at once.
        bike_lights.DOFade(0f, 0f);
        hitID = 0;
       

        DefaultPlayerOutScreenPos.x = GetScreen.left - 2f;
        playerTransform = transform;
        rigidbody_component = GetComponent<Rigidbody2D>();

        this.inactive = inactive;
        if(!inactive)
        {
            gameObject.SetActive(true);

            // The first random jump period is 15–75 seconds, longer than later ones.
            randomJump = UnityEngine.Random.Range(1.0f, 5.0f) * 15f;            
            playerTransform.position = DefaultPlayerOutScreenPos;
            rigidbody_component.centerOfMass = CenterOfMass.localPosition;

            motortmp = Motors[0].motor;
            motor_zero = motortmp;
            // motor_zero is a copy of the motor with speed 0.
            motor_zero.motorSpeed = 0.0f;
            opponent = isOpponent;

            // With several motors the torque is 30; with one it is 12, except an opponent outside
            // the mode, which gets a random 11.5–12.5.
            if (Motors.Length > 1)
            {
                motortmp.maxMotorTorque = 30f;
            }
            else
                motortmp.maxMotorTorque = (Playground2Controller.Instance.GetMode()) ? 12f : (opponent ? UnityEngine.Random.Range(11.5f, 12.5f) : 12f);
            // JointMotor2D is a struct, so the edited copy must be assigned back to every joint.
            foreach (var item in Motors)
                item.motor = motortmp;


            if (SpriteOrderer != null)
            {
                SpriteOrderer.ChangeOrder(isOpponent);
            }

            FixAngle();
        }
        else
            gameObject.SetActive(false);
    }



    public void Move(float velocity)
    {
        if (inactive)
            return;

        if(opponent)
        {
            // The opponent's force comes from the AI state, not from the caller.
            motorForce = 1.0f + 1.0f * velocityModifyer * acceleration;
        }

        // The player's requested force is scaled by the torque multiplier.
        if (!opponent)
            velocity = velocity * motorForce;

        // Reapplies the center of mass whenever the rigidbody's value differs from the
        // CenterOfMass child.
        if (!rigidbody_component.centerOfMass.Equals(CenterOfMass.localPosition))
            rigidbody_component.centerOfMass = CenterOfMass.localPosition;

        if (isGrounded)
        {
            rigidbody_component.AddForce(playerTransform.TransformDirection(Vector3.right) * velocity);
            // A zero request stops the rider outright instead of letting it coast.
            if (velocity == 0f)
                rigidbody_component.velocity = Vector3.zero;
            // The pedal animation speed follows x velocity times 3; in the air the pedals stop.
            PedalsA.speed = rigidbody_component.velocity.x * 3.0f;
        }
        else
            PedalsA.speed = 0f;
    }

    private void FixAngle()
    {
        playerTransform.DORotate(Vector3.zero, 0.2f);
    }

    private void ResetYspeed()
    {
        tmpv3 = rigidbody_component.velocity;
        tmpv3.y = 0.0f;
        rigidbody_component.velocity = tmpv3;
    }



    /// <summary>
    /// Tilts to 10 degrees and then locks rotation; keeps 87.5% of x speed, zeroes y and pushes up
    /// by jumpForce.
    /// </summary>
    public void SingleJump()
    {
        // Animate
        tmpv3 = Vector3.zero;
        tmpv3.z = 10.0f;

        playerTransform.DORotate(tmpv3, 0.5f).SetDelay(0.1f).OnComplete(delegate()
        {
            rigidbody_component.fixedAngle = true;
        });

        // Jump 
        tmpv3 = rigidbody_component.velocity;
        tmpv3.y = 0;
        tmpv3.x = tmpv3.x * 0.875f;

        rigidbody_component.velocity = tmpv3;

        tmpv3 = Vector3.zero;
        tmpv3.y = jumpForce;

        this.gameObject.rigidbody2D.AddForce(tmpv3);

        // Audio
        if (playerJump != null)
        {
            if (opponent)
            {
                // Audible window: the camera x plus or minus half the screen width plus 2; an
                // opponent's jump sound plays only inside it.
                tmpv3.x = Playground2Controller.Instance.ActionCam.position.x + GetScreen.width / 2.0f + 2.0f;
                tmpv3.y = tmpv3.x - GetScreen.width - 2.0f;
                                

                if (playerTransform.position.x > tmpv3.y &&
                    playerTransform.position.x < tmpv3.x)
                {
                    AudioController.PlaySound(jumpSound);
                }
                   
            }
            else
                AudioController.PlaySound(playerJump);
        }
    }

    /// <summary>
    /// Flips around the world axis, -340 degrees for positive xPos and +370 otherwise, over 0.8 s
    /// after a 0.2 s delay, then locks rotation.
    /// </summary>
    public void DoubleJump(float xPos)
    {
        float degrees = 0.0f;

        tmpv3 = rigidbody_component.velocity;
        tmpv3.y = 0;
        rigidbody_component.velocity = tmpv3;

        if (xPos > 0.0f)
            degrees = -340.0f;
        else
            degrees = 370f;

        playerTransform.DORotate(new Vector3(0f, 0f, degrees), 0.8f, RotateMode.WorldAxisAdd).SetDelay(0.2f).OnComplete(delegate()
        {
            rigidbody_component.fixedAngle = true;
        });

        // Jump
        tmpv3 = Vector3.zero;
        tmpv3.y = doubleJumpForce;

        rigidbody_component.AddForce(tmpv3);

        // Audio
        tmpv3.x = Playground2Controller.Instance.ActionCam.position.x + GetScreen.width / 2.0f + 2.0f;
        tmpv3.y = tmpv3.x - GetScreen.width - 2.0f;

        if (selfSound != null)
        {
            if ((playerTransform.position.x > tmpv3.y && playerTransform.position.x < tmpv3.x) || !opponent)
            {
                AudioController.PlaySound(selfSound);
            }
        }
    }

    public void CheckIfGrounded()
    {
        // Get distance to the ground
        RaycastHit2D hit = Physics2D.Raycast(playerTransform.position, -Vector2.up, distToGround, Ground);
        // Negative when the ground is below; above -2 means the ground is within 2 units, which
        // unlocks rotation.
        distance = hit.point.y - playerTransform.position.y;

        if (distance > -2.0f)
            rigidbody_component.fixedAngle = false;

        // An opponent falling after its first jump, with a barrier within 1 unit below, spends its
        // second jump, using xPos in -0.5 to 0.5.
        if (opponent && doubleJump)
        {
            // If we falling ...
            if (rigidbody_component.velocity.y < 0f)
            {
                Debug.DrawRay(playerTransform.position, -Vector2.up * 1.0f, Color.cyan);
                hit_result = Physics2D.Raycast(playerTransform.position, -Vector2.up, 1.0f, Barriers);
                if (hit_result.collider && hit_result.collider.tag.Equals("Barrier"))
                {
                    Jump(UnityEngine.Random.value - 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// The first call disables the motors and single-jumps; the second double-jumps and clears
    /// canJump until Update or Grounded sees a landing.
    /// </summary>
    public void Jump(float xPos)
    {
        if (!canJump || GameManager.Instance.gPaused)
            return;

        ResetYspeed();

        if (!doubleJump)
        {
            doubleJump = true;
            foreach (var item in Motors)
            {
                item.useMotor = false;
            }
            SingleJump();
        }
        else
        {
            canJump = false;
            doubleJump = false;
            DoubleJump(xPos);
            MouthController.PlayJumpAnimation();
        }
    }

    private void DelayedJump(bool random = false)
    {
        // Random delayed jumps need the rotation quaternion's z above -0.2; no delayed jump
        // happens within 15 units of the finish.
        if ((random && playerTransform.rotation.z > -0.2f) || !random)
        {
            if (playerTransform.position.x < Playground2Controller.Instance.FinishF.position.x - 15.0f)
            {
                Jump(UnityEngine.Random.Range(-1f, 1f));

                // The integer Range(0, 10) gives 0–9, so only 9 passes: a 1 in 10 chance of
                // another jump 0.2 s later.
                if (random && UnityEngine.Random.Range(0, 10) > 8)
                {
                    TweensToKill.Add(DOVirtual.DelayedCall(0.2f, delegate
                    {
                        DelayedJump();
                    }));                    
                }
            }
        }
    }

    public void Grounded()
    {       
        isGrounded = true;
        canJump = true;
        doubleJump = false;
        rigidbody_component.fixedAngle = false;
    }

    /// <summary>
    /// Restores the sprite order and kills every pending scheduled call, so none can fire after
    /// release.
    /// </summary>
    public void Release()
    {
        if (!inactive && SpriteOrderer != null)
            SpriteOrderer.ChangeOrder(opponent, true);

        foreach(Tween t in TweensToKill)
        {
            t.Kill();
        }

        TweensToKill.Clear();
    }
}
