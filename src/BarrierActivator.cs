/*
 * Trigger zone for a barrier: a player entering plays its idle sound; any exit arms BarrierCheck
 * and reactivates the barrier.
 */
using UnityEngine;

public class BarrierActivator : MonoBehaviour
{
    public BarrierController Controller;
    public BarrierCheck Check;

    public void OnTriggerEnter2D(Collider2D Hit) // Call Sounds
    {
        if (Hit.tag == "Player")
        {
            Controller.PlayIdleSound();
        }
    }

    public void OnTriggerExit2D()
    {
        Check.Enable();
        Controller.Deactivate(false); 
    }
}
