/*
 * Drives an intro ball. Launch pushes it with a force, and each collision shakes the camera,
 * spawns particles scaled by speed and plays a bounce sound. Entering a trigger captures it: the
 * ball stops moving, becomes a child of the trigger and fades the trigger's text.
 * GotToCenterOfExit then draws the ball to the trigger's center and spins its text. Finally it
 * destroys the trigger along with the ball, spawns end particles and calls MainMenu's AppearTitle.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NoLinq;
using UnityEngine;

public class IntroBall : MonoBehaviour
{
	[SerializeField]private Vector2 dir;
	[SerializeField]private float force;

	public void Launch() 
	{
		GetComponent<Rigidbody2D>().AddForce(dir.normalized * force);
	}

	private void OnTriggerEnter2D(Collider2D _trig)
	{
		// With the collider disabled and the body kinematic, the ball raises no further triggers
		// or collisions while it is pulled in.
		GetComponent<Collider2D>().enabled = false;
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		GetComponent<Rigidbody2D>().Sleep();
		GetComponent<Rigidbody2D>().isKinematic = true;
		transform.SetParent(_trig.gameObject.transform);
		StartCoroutine(FadeText(_trig.gameObject.GetComponent<TextMeshUpdater>().TextMesh, 1.0f));

		Singleton<AudioManager>.Instance.AddSFX(Singleton<AudioManager>.Instance.ExitCompleteEnter, false);

		StartCoroutine(GotToCenterOfExit(Vector3.zero));
	}

	IEnumerator FadeText(TextMesh _text, float _duration)
	{
		float _elapsed = 0;

		while(_elapsed < _duration)
		{
			// Each frame lerps from the current color rather than the start color, so the fade
			// speeds up as it goes.
			_text.color = Color.Lerp(_text.color, UltraUtils.TrueClear, _elapsed / _duration);
			_elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
	}

	void OnCollisionEnter2D(Collision2D _col)
	{
		// Speed is capped at 120 and divided by 500, so the coefficient runs from 0 to 0.24. At
		// speed 60 it is 0.12, giving a rumble of 0.22 for 0.42 seconds and round(0.12*50+2) = 8
		// particles.
		float normVelocityCoef = (GetComponent<Rigidbody2D>().velocity.magnitude > 120 ? 120 : GetComponent<Rigidbody2D>().velocity.magnitude) / 500;
		Singleton<CameraManager>.Instance.RumbleInstant(new Vector2(0.1f + normVelocityCoef, 0.1f + normVelocityCoef), 0.3f + normVelocityCoef);

		int particleRate = Mathf.RoundToInt(normVelocityCoef * 50f + 2);
		Singleton<GraphicsManager>.Instance.CheckName(true, _col.contacts[0].point, Quaternion.identity, _col.collider.gameObject.name, particleRate, Vector3.zero, _col.contacts[0].normal);
		Singleton<AudioManager>.Instance.AddSFX(Singleton<AudioManager>.Instance.RebondNormal, false);
		GetComponent<TextMeshUpdater>().UpdateText(1.ToString());
	}

	IEnumerator GotToCenterOfExit(Vector3 _to, bool end = true)
	{
		GetComponent<Animator>().CrossFade("Ball@Nothing", 0.5f);
		GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
		// Removing the rigidbody lets the tweens below move the ball freely, and the fixed update
		// wait gives the removal time to take effect.
		Destroy(GetComponent<Rigidbody2D>());
		yield return new WaitForFixedUpdate();
		float timerToLerp = 1.2f;
		transform.DOScale(Vector3.one * 0.96f, 0.5f);
		transform.DOLocalMove(Vector3.zero, 1.1f, false);
		if(GetComponent<TextMeshUpdater>() != null)
			GetComponent<TextMeshUpdater>().TextMesh.transform.DORotate(new Vector3(0,0,6000), 2, RotateMode.FastBeyond360).SetEase(Ease.InQuart);
		transform.Rotate(0,0,50,Space.Self);
		yield return null;

		// Waits until 1.2 drains at 0.9 per second, about 1.33 seconds, while the tweens play.
		while(timerToLerp >= 0.001f)
		{
			timerToLerp -= Time.deltaTime * 0.9f;
			yield return new WaitForEndOfFrame();
		}

		// Destroying the parent also takes this ball with it. Unity removes objects at the end of
		// the frame, so the next line can still read the parent's position and rotation.
		Destroy(transform.parent.gameObject);

		Singleton<GraphicsManager>.Instance.InstanciateParticle(transform.parent.position, transform.parent.rotation, Singleton<GraphicsManager>.Instance.EndParticles,30,Vector3.zero, Vector3.zero );

		Singleton<AudioManager>.Instance.AddSFX(Singleton<AudioManager>.Instance.ExitCompleteExplode, true);
		Singleton<MainMenu>.Instance.AppearTitle();
	}
}
