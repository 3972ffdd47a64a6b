/*
 * Reacts to touches on scene objects. Plain objects play a sound and wobble with a random punch of
 * 1 to 3 degrees, ducks play a sound and emit feathers, and objects flagged isGeorge do nothing.
 * isTweened blocks new touches until the wobble finishes.
 */
using UnityEngine;
using DG.Tweening;

public class TouchController : InputBase {

    private bool isTweened = false;

    public bool isDuck = false;
    public bool isGeorge = false;
    public ParticleSystem Feathers;
    public AudioClip TouchSound;

    void Awake()
    {
        if (isDuck)
        {
            // Puts the feather particles on the Default sorting layer at order 28, so they draw
            // over sprites there with lower order.
            Feathers.renderer.sortingLayerName = "Default";
            Feathers.renderer.sortingOrder = 28;
        }
    }

    public override bool OnTouchDown(Vector2 point)
    {
        if (!isTweened)
        {
            if (!isGeorge && !isDuck)
            {
                AudioController.PlaySound(TouchSound, Vector3.zero);
                isTweened = true;
                float PunchUpHeight = Random.Range(1.0f, 3.0f);
                gameObject.transform.DOPunchRotation(new Vector3(0, 0, PunchUpHeight), 0.4f, 10, 1)
                        .OnComplete(() => isTweened = false);
            }

            if (isDuck)
            {
                AudioController.PlaySound(TouchSound, Vector3.zero);
                Feathers.Play();
            }
        }
        return false;
    }
}
