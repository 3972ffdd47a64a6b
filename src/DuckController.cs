/*
 * Plays Duck_Sound only when the object's x position lies between the screen's left and right
 * edges, each widened by 0.5 units in Start.
 */
using UnityEngine;

public class DuckController : MonoBehaviour
{
    Vector2 screenBounds;
    public AudioClip Duck_Sound;
    public void PlayIdleSound()
    {
        if (transform.position.x < screenBounds.y && transform.position.x > screenBounds.x)
        {
            AudioController.PlaySound(Duck_Sound, Vector3.zero);
        }
    }

    void Start()
    {
        screenBounds.x = GetScreen.left - 0.5f;
        screenBounds.y = GetScreen.right + 0.5f;
    }
}
