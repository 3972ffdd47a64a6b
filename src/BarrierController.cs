/*
 * Drives one obstacle's animation speed, sounds and hit reaction, with the behaviour picked by the
 * GameObject's tag. Start caches the Animator (skipped for Star), its base speed and a horizontal
 * window around the screen; PauseAnimation and UpdateSpeed set the animator speed relative to that
 * base. When the player enters while the barrier is not deactivated, it plays the hit sound,
 * deactivates itself and reports its tag to PlaygroundController. It then either sets the
 * animator's HitDetected flag or plays a one-off tween, and BarrierActivator later clears
 * deactivated.
 */
using UnityEngine;
using DG.Tweening;

public class BarrierController : MonoBehaviour
{
    public int frequency;
    public bool tree_hole;
    public bool deactivated;
    private bool isTweened;
    private float animSpeed;
    private Vector2 screenBounds;
    public Sprite[] sprites;
    private SpriteRenderer rend;
    public Animator anim;
    public AudioClip IdleSound;
    public AudioClip OnHitSound;
    
    public void PauseAnimation(bool pause)
    {
        if (anim != null)
        {
            if (pause)
            {
                anim.speed = 0;
            }

            else
            {
                anim.speed = animSpeed;
            }
        }
    }

    /// <summary>
    /// Adds speed as a fraction of the base speed, so a base of 1 with speed 0.5 gives 1.5; Fire
    /// stays at its base speed.
    /// </summary>
    public void UpdateSpeed(float speed)
    {
        if (anim != null)
        {
            if (!tag.Equals("Fire"))
            {
                anim.speed = animSpeed + animSpeed * speed;
            } 

            else
            {
                anim.speed = animSpeed;
            }
        }
    }

    public void PlayIdleSound()
    {
        if (IdleSound != null)
        {
            // The window runs from 0.5 left of the screen to 10 right of it; outside it, this
            // barrier's idle clip is stopped if it is still playing.
            if (transform.position.x < screenBounds.y && transform.position.x > screenBounds.x) // Check out screen
            {
                // Ordinary barriers restart the clip through the two-argument call on every entry.
                // Fire and TreeHole loop it, and restart only when another clip holds the stream
                // or it has stopped.
                if (!tag.Equals("Fire") && !tag.Equals("TreeHole")) // Play sound only one before triggert
                {
                    AudioController.PlayStream(PlaygroundController.Instance.BarrierSounds, IdleSound);
                }

                else if (PlaygroundController.Instance.BarrierSounds.clip != IdleSound || !PlaygroundController.Instance.BarrierSounds.isPlaying) // loop sound until object activated
                {   //  if sound already playing
                    AudioController.PlayStream(PlaygroundController.Instance.BarrierSounds, IdleSound, true);
                }
            }

            else if (PlaygroundController.Instance.BarrierSounds.clip == IdleSound && PlaygroundController.Instance.BarrierSounds.isPlaying)
            {
                AudioController.StopStream(PlaygroundController.Instance.BarrierSounds);
            }
        }
    }

    public void Start() // Unity System
    {
        if (!tag.Equals("Star"))
        {
            anim = gameObject.GetComponent<Animator>();
        }

        if (tag.Equals("TreeHole"))
        {
            tree_hole = true;
        }

        if (anim != null)
        {
            animSpeed = anim.speed;
            anim.enabled = true;
        }

        rend = GetComponent<SpriteRenderer>();
        screenBounds.x = GetScreen.left - 0.5f;
        screenBounds.y = GetScreen.right + 10;
    }

    public void SwitchToIdle()
    {
        if (tag.Equals("Parrot"))
        {
            // A Parrot is moved away to x = -20 before its flag is cleared.
            Vector3 pos = transform.position;
            pos.x = -20;
            transform.position = pos;
        }

        anim.SetBool("HitDetected", false);
    }

    public void HitDetected(bool param)
    {
        if (anim != null)
        {
            anim.SetBool("HitDetected", param);
        }
    }

    public void UpdateSprite()
    {
        if (sprites.Length > 0)
        {
            rend.sprite = sprites[Random.Range(0, sprites.Length)];
        }
    }

    public void Deactivate(bool param)
    {
        deactivated = param;
    }

    public void OnTriggerEnter2D(Collider2D Hit) // Collaider
    {
        if (Hit.tag.Equals("Player") && !deactivated)
        {
            if (OnHitSound != null)
            {
                AudioController.PlaySound(OnHitSound);
            }

            // Deactivating first stops further contacts from counting until BarrierActivator
            // reactivates the barrier.
            Deactivate(true);
            PlaygroundController.Instance.BarrierDetected(transform.tag);
            
            if (tag == "TreeHole")
            {
                AudioController.StopStream(PlaygroundController.Instance.BarrierSounds);
            }

            // Water, Pumpkin and Parrot react through the animator. Other barriers get a rotation
            // punch of 3.5 degrees, or 1 for TreeHole, while Star stops animating and shrinks to
            // zero.
            if (tag.Equals("Water") || tag.Equals("Pumpkin") || tag.Equals("Parrot"))
            {
                HitDetected(true);
            }

            else
            {
                // isTweened blocks overlapping punches and is reset when the punch completes.
                if (!isTweened)
                {
                    if (!tag.Equals("Star"))
                    {
                        isTweened = true;
                        float direction = 3.5f;
                        
                        if (tag.Equals("TreeHole"))
                        {
                            direction = 1f;
                        }

                        transform.DOPunchRotation(new Vector3(0, 0, direction), 0.4f, 10, 1).OnComplete(() =>
                        {
                            isTweened = false;
                        });
                    }

                    else
                    {
                        anim.enabled = false;
                        transform.DOScale(Vector3.zero, 0.5f);
                    }
                }
            }
        }
    }
}
