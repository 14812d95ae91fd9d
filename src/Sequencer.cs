/*
 * Describes one tween track (position, rotation or scale) of a level object and applies shared
 * tween values from TweenManager to it. Start makes a paused DOTween Sequence, which PlayTween
 * starts after delay seconds. Update copies the scale entry at index S. For on-screen Solid and
 * Trigger objects, it also disables the collider when either scale axis shrinks to 0.04.
 * FixedUpdate moves the Rigidbody2D to the position entry at P and rotation entry at R, offset
 * onto ToFollow when set. SequencerToData and DataToSequencer convert to and from the PathDatas
 * saved form.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class Sequencer : MonoBehaviour {
	internal Sequence _sequence;
	public SequenceTypes SequenceType;
	public float delay = 0;
	public Ease easeType = Ease.Linear;
	public int loops = 1;
	public LoopType loopType;
	public bool isClosedPath;
	public bool relative;
	public bool isLocal;
	public PathType pathType;
	public Vector2SequenceData[] PositionSequence;
	public Vector2SequenceData[] ScaleSequence;
	public FloatSequenceData[] RotationSequence;
	public Vector3[] vectors;
	public float ReturnTime;
	public float ReturnDelay;

	public Vector3 lastSrcPosition;

	/// <summary>
	/// Indexes into the Positions, Scales and Rotations lists of TweenManager.
	/// </summary>
	internal int P = 0;
	internal int S = 0;
	internal int R = 0;

	// Use this for initialization
	void Start () {
		_sequence = DOTween.Sequence();

		_sequence.Pause();
	}

	public void PlayTween ()
	{
		// Restarting cancels a pending delayed start, so only the latest call plays.
		StopAllCoroutines ();
		StartCoroutine (IPlayTween ());
	}

	System.Collections.IEnumerator IPlayTween ()
	{
		yield return new WaitForSeconds (delay);
		_sequence.Play ();
	}

	// Update is called once per frame
	void Update () {
		if (GetComponent<PrefabParameters> ().ToFollow != null) {
			if (SequenceType == SequenceTypes.Scale && Singleton<TweenManager>.Instance.Scales.Count > 0) {
				// A follower takes the tweened scale multiplied axis by axis by the followed
				// object's parent scale.
				transform.localScale = Vector3.Scale(Singleton<TweenManager>.Instance.Scales [S], GetComponent<PrefabParameters> ().ToFollow.parent.localScale);
			}
		} else {
			if (SequenceType == SequenceTypes.Scale && Singleton<TweenManager>.Instance.Scales.Count > 0) {
				transform.localScale = Singleton<TweenManager>.Instance.Scales [S];
			}


			if (GetComponent<Collider2D> () != null) {
				if (GetComponent<PrefabParameters> ().ObjectType == PrefabParameters.ObjectTypes.Solid || GetComponent<PrefabParameters> ().ObjectType == PrefabParameters.ObjectTypes.Trigger) {
					if (UltraUtils.IsVisible (gameObject)) {
						// Near-zero scale disables the collider and ends this frame's check; it is
						// enabled again once both axes reach 0.04. For example, scale (0.03, 1)
						// disables it and (0.05, 1) enables it.
						if (Mathf.Abs (transform.localScale.x) <= 0.04f || Mathf.Abs (transform.localScale.y) <= 0.04f) {
							if (GetComponent<Collider2D> ().enabled) {
								GetComponent<Collider2D> ().enabled = false;
								return;
							}
						}
						if (Mathf.Abs (transform.localScale.x) >= 0.04f && Mathf.Abs (transform.localScale.y) >= 0.04f) {
							if (!GetComponent<Collider2D> ().enabled) {
								GetComponent<Collider2D> ().enabled = true;
							}
						}
					}
				}
			}
		}
	}

	void FixedUpdate ()
	{
		// Objects without PrefabParameters are not driven.
		if ((GetComponent<PrefabParameters> () == null)) {
			return;
		}

		if (GetComponent<PrefabParameters> ().ToFollow != null) {
			Vector2 tempPos = GetComponent<PrefabParameters> ().ToFollow.position;
			Quaternion tempRot = GetComponent<PrefabParameters> ().ToFollow.rotation;

			if (SequenceType == SequenceTypes.Rotation && Singleton<TweenManager>.Instance.Rotations.Count > 0 && Singleton<TweenManager>.Instance.Rotations[R] != float.NaN) {
				// The rotation entry is applied as extra z rotation on top of the followed
				// rotation.
				tempRot = Quaternion.Euler(new Vector3(0, 0, Singleton<TweenManager>.Instance.Rotations[R]))*tempRot;
			}
			
			if (SequenceType == SequenceTypes.Position && Singleton<TweenManager>.Instance.Positions.Count > 0) {
				// The tween position minus the start position is an offset added to the followed
				// position. ToFollow at (5,0), Positions[P] at (2,1) and IniPos (1,1) give (6,0).
				tempPos += Singleton<TweenManager>.Instance.Positions [P] - GetComponent<PrefabParameters>().IniPos ;
			}

			GetComponent<Rigidbody2D> ().MovePosition (tempPos);
			GetComponent<Rigidbody2D> ().MoveRotation (tempRot.eulerAngles.z);

		} else {

			// Without a follower, the body goes straight to the tweened world position or angle;
			// without a Rigidbody2D nothing moves here.
			if (GetComponent<Rigidbody2D> () != null) {
				if (SequenceType == SequenceTypes.Position && Singleton<TweenManager>.Instance.Positions.Count > 0) {
					GetComponent<Rigidbody2D> ().MovePosition (Singleton<TweenManager>.Instance.Positions [P]);
				}
				if (SequenceType == SequenceTypes.Rotation && Singleton<TweenManager>.Instance.Rotations.Count > 0 && Singleton<TweenManager>.Instance.Rotations[R] != float.NaN) {
					GetComponent<Rigidbody2D> ().MoveRotation ((Singleton<TweenManager>.Instance.Rotations[R]));
				}
			}
		}

	}

	public enum SequenceTypes{
		Position,
		Rotation,
		Scale,
	}

	/// <summary>
	/// Copies each PositionSequence point's Vector into vectors, in the same order and length.
	/// </summary>
	public void GetVectorArray ()
	{
		List<Vector3> vList = new List<Vector3> ();
		for (int i = 0; i < PositionSequence.Length; i++) {
			vList.Add (PositionSequence [i].Vector);
		}
		vectors = vList.ToArray ();
	}

	/// <summary>
	/// Writes vectors back; vectors must hold at least as many entries as PositionSequence.
	/// </summary>
	public void SetVectorArray ()
	{
		for (int i = 0; i < PositionSequence.Length; i++) {
			PositionSequence[i].Vector = vectors [i];
		}
	}

	public void SetSequenceType (SequenceTypes _type)
	{
		SequenceType = _type;
	}

	/// <summary>
	/// Copies the settings plus only the array matching SequenceType; the array reference is
	/// shared, not copied.
	/// </summary>
	public static PathDatas SequencerToData (Sequencer _tempPath)
	{
		PathDatas _tempPathData;
		_tempPathData = new PathDatas ();
		_tempPathData.SequenceType = _tempPath.SequenceType;
		_tempPathData.delay = _tempPath.delay;
		_tempPathData.easeType = _tempPath.easeType;
		_tempPathData.loops = _tempPath.loops;
		_tempPathData.loopType = _tempPath.loopType;
		_tempPathData.pathType = _tempPath.pathType;
		_tempPathData.isClosedPath = _tempPath.isClosedPath;
		_tempPathData.relative = _tempPath.relative;
		_tempPathData.isLocal = _tempPath.isLocal;
		_tempPathData.ReturnTime = _tempPath.ReturnTime;
		_tempPathData.ReturnDelay = _tempPath.ReturnDelay;

		switch (_tempPath.SequenceType) {
		case SequenceTypes.Position:
			_tempPathData.PositionSequence = _tempPath.PositionSequence;
			break;
		case SequenceTypes.Scale:
			_tempPathData.ScaleSequence = _tempPath.ScaleSequence;
			break;
		case SequenceTypes.Rotation:
			_tempPathData.RotationSequence = _tempPath.RotationSequence;
			break;
		default:
			break;
		}
		return _tempPathData;
	}

	/// <summary>
	/// Mirrors SequencerToData. It fills a Sequencer with the saved settings and the one matching
	/// array, then passes it with the target object to UltraUtils.AddComponent.
	/// </summary>
	public static void DataToSequencer (PathDatas _tempPath, GameObject _obj)
	{
		Sequencer _tempSequencer = new Sequencer ();
		_tempSequencer.SequenceType = _tempPath.SequenceType;
		_tempSequencer.delay = _tempPath.delay;
		_tempSequencer.easeType = _tempPath.easeType;
		_tempSequencer.loops = _tempPath.loops;
		_tempSequencer.loopType = _tempPath.loopType;
		_tempSequencer.pathType = _tempPath.pathType;
		_tempSequencer.isClosedPath = _tempPath.isClosedPath;
		_tempSequencer.relative = _tempPath.relative;
		_tempSequencer.isLocal = _tempPath.isLocal;
		_tempSequencer.ReturnTime = _tempPath.ReturnTime;
		_tempSequencer.ReturnDelay = _tempPath.ReturnDelay;

		switch (_tempSequencer.SequenceType) {
		case SequenceTypes.Position:
			_tempSequencer.PositionSequence = _tempPath.PositionSequence;
			break;
		case SequenceTypes.Scale:
			_tempSequencer.ScaleSequence = _tempPath.ScaleSequence;
			break;
		case SequenceTypes.Rotation:
			_tempSequencer.RotationSequence = _tempPath.RotationSequence;
			break;
		default:
			break;
		}
		
		UltraUtils.AddComponent<Sequencer> (_obj, _tempSequencer);
	}
}
