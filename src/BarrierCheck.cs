/*
 * When the player enters while armed by BarrierActivator and the barrier is still active, it cuts
 * the barrier stream and plays the no-hit sound; that entry or any exit disarms it.
 */
using UnityEngine;

public class BarrierCheck : MonoBehaviour
{
    public BarrierController Controller;
    public AudioClip NoHitSound;
    
    private bool activated;
    
    public void OnTriggerEnter2D(Collider2D Hit)
    {
        if (Hit.tag == "Player" && !Controller.deactivated && activated)
        {
            AudioController.StopStream(PlaygroundController.Instance.BarrierSounds);
            AudioController.PlaySound(NoHitSound);
            activated = false;
        }
    }

    public void OnTriggerExit2D()
    {
        activated = false;
    }

    public void Enable()
    {
        activated = true;
    }
}
