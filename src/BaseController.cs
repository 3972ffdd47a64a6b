/*
 * Empty Init, Process and Release hooks for controllers to override, plus a self object.
 */
using UnityEngine;

public class BaseController : MonoBehaviour
{
    public GameObject self;

    public virtual void Init()
    {
	}
	
	public virtual void Process()
    {
	}

    public virtual void Release()
    {
	}  
}
