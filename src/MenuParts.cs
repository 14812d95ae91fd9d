/*
 * Moves this particle system to a point and bursts particles: 4×3 scale and 60 particles for ads,
 * else unit scale and 15.
 */
using UnityEngine;

public class MenuParts : Singleton<MenuParts> {

	public void OnSetPos (Vector3 _pos, bool adsPart) {
		this.transform.position = _pos;

		if (adsPart) {
			this.transform.localScale = new Vector3 (4, 3, 1);
		}
		else {
			this.transform.localScale = Vector3.one;
		}


		GetComponent<ParticleSystem>().Emit(adsPart ? 60 : 15);
	}
}
