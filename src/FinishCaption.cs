/*
 * Acts as a finish-line trigger that reports each player to Playground2Controller only once. Init
 * copies the friend prefab tags into Players and clears every flag. Init must run before any
 * trigger, because OnTriggerEnter2D reads Players. The first contact from a collider with a
 * matching tag calls PlayerAtFinish with that index and marks it finished.
 */
using UnityEngine;

public class FinishCaption : MonoBehaviour {

	public static FinishCaption Instance;
	private string[] Players;
	/// <summary>
	/// This is a fixed set of five flags that is indexed by player position.
	/// </summary>
	private bool[] Finished = new bool[5];
	
	public void OnTriggerEnter2D(Collider2D Hit) {
		for(int i = 0;i<Players.Length;i++)
		{
			if(Hit.tag.Equals(Players[i]) && !Finished[i])
			{
				Playground2Controller.Instance.PlayerAtFinish(i);
				Finished[i] = true;
				break;
			}
		}
	}
	public void Init()
	{
		Players = new string[Playground2Controller.Instance.FriendsPrefabs.Length];
		for(int i = 0;i<Players.Length;i++)
		{
			Players[i] = Playground2Controller.Instance.FriendsPrefabs[i].tag;
		}
		for(int i = 0;i<Finished.Length;i++)
		{
			Finished[i] = false;
		}

	}
	void Awake(){
		Instance = this;
	}
}
