// Stand-in for the game's own code that a_jqft.dp carries: it logs that it started.
using UnityEngine;

public class Main : MonoBehaviour {
	void Start()
	{
		Debug.Log("Main started");
	}
}
