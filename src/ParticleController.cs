/*
 * Each frame, emission runs only while GameManager's mode equals Mode, stopping otherwise.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour 
{
	public GameManager.GameModes Mode;



	void Update () 
	{
		if(Singleton<GameManager>.Instance.GameMode != Mode)
			GetComponent<ParticleSystem>().enableEmission = false;
		else
			GetComponent<ParticleSystem>().enableEmission = true;
	}
}
