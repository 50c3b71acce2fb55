/*
 * Holds match settings that must survive scene loads, reached through a lazily created singleton
 * that prefers an object already in the scene.
 */
using UnityEngine;
using System.Collections;

public class Data : MonoBehaviour {

	private static Data instance;
	public static Data Instance {
		get {
			if (instance == null)
			{
				instance = GameObject.FindObjectOfType<Data>();
				if (instance == null)
				{
					GameObject singleton = new GameObject("Data");
					singleton.AddComponent<Data>();
					// Only an object created here is kept across loads; one found in the scene is
					// not marked.
					DontDestroyOnLoad(singleton);
					instance = singleton.GetComponent<Data>();
				}
			}
			return instance;
		}
	}
	
	public bool online;
	public string matchId;
	public Hashtable game;
	public bool rejoining;
	public bool cpu;
}
