using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Awake set Instance in the editor too. If several exist, the last Awake
/// wins.
/// </summary>
[ExecuteInEditMode]
public class PrefabsCollection : MonoBehaviour
{
	public static PrefabsCollection Instance{ get; private set; }  // the static property provides easy global access to an object
	public Object[] listOfPrefabs = null;
	public GameObject Bound;
	public GameObject BallGraph;
	public string Path = "Prefabs";
	
	void Awake () 
	{
		Instance = this;
	}
}
