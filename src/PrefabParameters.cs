/*
 * Holds a level object's loaded settings and drives its look and physics. SetParameters copies the
 * object's ParameterShell and passes each enabled move, rotate or scale path to
 * Sequencer.DataToSequencer. It then records the start transform and, for Solid objects, applies
 * the collision type through SetCollisionType. Moving or rotating objects that lack a Rigidbody2D
 * get one via AddRBAndSet and RBAdd, one physics step later, and SetRigidBody then configures it.
 * FadeIn and FadeOut tween the "_Opacity" shader value over 0.25 s, on renderers picked by object
 * name or tag.
 */
using UnityEngine;
using DG.Tweening;

[ExecuteInEditMode]
public class PrefabParameters : MonoBehaviour {

	public ParameterShell Parameters;
	public ObjectTypes ObjectType;
	/// <summary>
	/// IniPos, IniScale and IniRot are captured at the end of SetParameters. When this object
	/// follows another, Sequencer subtracts IniPos from tweened positions to get an offset.
	/// </summary>
	internal Vector2 IniPos;
	internal Vector2 IniScale;
	internal float IniRot;
	/// <summary>
	/// When set, Sequencer places this object at the followed transform plus its own tween offset.
	/// </summary>
	internal Transform ToFollow;//What BG object this one should follow
	/// <summary>
	/// Copied from Parameters only for objects named "T_Exit".
	/// </summary>
	internal int GenericValue;

	public void FadeIn(){
		// Touch-zone circles draw with a LineRenderer on their first child. DOKill stops any
		// running fade so a new one does not fight it.
		if (name == "T_TouchZoneCirc" || name == "T_SlowMoTouchZoneCirc") {
			transform.GetChild(0).GetComponent<LineRenderer>().material.DOKill();
			transform.GetChild(0).GetComponent<LineRenderer>().material.DOFloat(1, "_Opacity", 0.25f);
		}
		if (name == "T_TouchZone") {
			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).GetComponent<LineRenderer>().material.DOKill();
				transform.GetChild(i).GetComponent<LineRenderer>().material.DOFloat(1, "_Opacity", 0.25f);
			}
		}
		// Destructible objects and the exit restart from fully transparent before tweening to 1.
		// This applies to their own renderer and to every child that has one. Reading .material
		// gives each renderer its own material instance, so the fade leaves other objects sharing
		// the material untouched.
		if (tag == "Destructible" || name == "T_Exit") {
			if(GetComponent<Renderer> () != null){
				GetComponent<Renderer> ().material.SetFloat("_Opacity",0);
				GetComponent<Renderer> ().material.DOKill ();
				GetComponent<Renderer> ().material.DOFloat (1, "_Opacity", 0.25f);
			}

			if (transform.childCount > 0) {
				for (int i = 0; i < transform.childCount; i++) {
					if (transform.GetChild (i).GetComponent<Renderer> () != null) {					
						transform.GetChild (i).GetComponent<Renderer> ().material.SetFloat ("_Opacity", 0);
						transform.GetChild (i).GetComponent<Renderer> ().material.DOKill ();
						transform.GetChild (i).GetComponent<Renderer> ().material.DOFloat (1, "_Opacity", 0.25f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the touch zones fade out; other objects keep their opacity.
	/// </summary>
	public void FadeOut(){
		if (name == "T_TouchZoneCirc" || name == "T_SlowMoTouchZoneCirc") {
			transform.GetChild(0).GetComponent<LineRenderer>().material.DOKill();
			transform.GetChild(0).GetComponent<LineRenderer>().material.DOFloat(0, "_Opacity", 0.25f);
		}
		if (name == "T_TouchZone") {
			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).GetComponent<LineRenderer>().material.DOKill();
				transform.GetChild(i).GetComponent<LineRenderer>().material.DOFloat(0, "_Opacity", 0.25f);
			}
		}
	}

	public void SetParameters (LevelDatas.LevelObject _obj)
	{
		Parameters = _obj.parameters;
		if (_obj.parameters.IsMoving) {
			Parameters.IsMoving = true;
			Sequencer.DataToSequencer (_obj._posPath, gameObject);
			// The null check plus the restart inside AddRBAndSet keep a moving and rotating object
			// to one Rigidbody2D. The second call still finds no body, because RBAdd waits a
			// physics step, and it cancels the first pending coroutine.
			if (GetComponent<Rigidbody2D> () == null) {
				AddRBAndSet ();
			}
		}
		if (_obj.parameters.IsRotating) {
			Parameters.IsRotating = true;
			Sequencer.DataToSequencer (_obj._rotPath, gameObject);
			if (GetComponent<Rigidbody2D> () == null) {
				AddRBAndSet ();
			}
		}
		// In this overload scaling adds no Rigidbody2D; Sequencer applies scale through the
		// transform.
		if (_obj.parameters.IsScaling) {
			Parameters.IsScaling = true;
			Sequencer.DataToSequencer (_obj._scalePath, gameObject);
		}

		// Read after the sequencers are added, from the current transform.
		IniPos = transform.position;
		IniRot = transform.eulerAngles.z;
		IniScale = transform.localScale;
		if (ObjectType == ObjectTypes.Solid) {
			SetCollisionType (_obj.parameters.CollisionType);
		}
		if (_obj.name == "T_Exit") {
			GenericValue = Parameters.GenericValue;
		}
		// Objects with a TextMeshUpdater display GenericValue as text.
		if (GetComponent<TextMeshUpdater> ()) {
			GetComponent<TextMeshUpdater> ().UpdateText (Parameters.GenericValue.ToString ());
		}
	}

	/// <summary>
	/// Same steps as the LevelObject overload, except that scaling also adds a Rigidbody2D.
	/// </summary>
	public void SetParameters (LevelDatas.LevelChildren _obj)
	{
		Parameters = _obj.parameters;
		if (_obj.parameters.IsMoving) {
			Parameters.IsMoving = true;
			Sequencer.DataToSequencer (_obj._posPath, gameObject);
			if (GetComponent<Rigidbody2D> () == null) {
				AddRBAndSet ();
			}
		}
		if (_obj.parameters.IsRotating) {
			Parameters.IsRotating = true;
			Sequencer.DataToSequencer (_obj._rotPath, gameObject);
			if (GetComponent<Rigidbody2D> () == null) {
				AddRBAndSet ();
			}
		}
		if (_obj.parameters.IsScaling) {
			Parameters.IsScaling = true;
			Sequencer.DataToSequencer (_obj._scalePath, gameObject);
			if (GetComponent<Rigidbody2D> () == null) {
				AddRBAndSet ();
			}
		}

		IniPos = transform.position;
		IniRot = transform.eulerAngles.z;
		IniScale = transform.localScale;
		if (ObjectType == ObjectTypes.Solid) {
			SetCollisionType (_obj.parameters.CollisionType);
		}
		if (_obj.name == "T_Exit") {
			GenericValue = Parameters.GenericValue;
		}
		if (GetComponent<TextMeshUpdater> ()) {
			GetComponent<TextMeshUpdater> ().UpdateText (Parameters.GenericValue.ToString ());
		}
	}

	public enum ObjectTypes{
		Solid,
		Trigger,
		PhysicalTrigger,
		Container,
		Special,

	}

	/// <summary>
	/// Only Switchable objects react. Unswitched, they use the solid material and a blocking
	/// collider; switched, they use the semi-transparent material and a trigger collider that lets
	/// things pass.
	/// </summary>
	public void SwitchCollisions ()
	{
		if (Parameters.CollisionType == ParameterShell.TriggerTypes.Switchable) {
			if (!Parameters.IsSwitched) {
				GetComponent<MeshRenderer> ().sharedMaterial = Singleton<GameParameters>.Instance.Solid;
				GetComponent<Collider2D> ().isTrigger = false;
			} else {
				GetComponent<MeshRenderer> ().sharedMaterial = Singleton<GameParameters>.Instance.SemiAlpha;
				GetComponent<Collider2D> ().isTrigger = true;
			}
		}
	}

	/// <summary>
	/// Reapplies the stored collision type and logs it.
	/// </summary>
	public void SetCollisionType ()
	{
		SetCollisionType (Parameters.CollisionType);
		print (Parameters.CollisionType);
	}

	public void SetCollisionType (ParameterShell.TriggerTypes _type)
	{
		// Each case writes the tag, shared material and trigger flag only when they differ. Solid
		// and Destructible block contact, while DeathZone and Slower become triggers. Switchable
		// keeps the "Solid" tag and leaves material and collider to SwitchCollisions; other types
		// change nothing.
		switch (_type) {
		case ParameterShell.TriggerTypes.Solid:
			if (gameObject.tag != "Solid")
				gameObject.tag = "Solid";
			if (GetComponent<MeshRenderer> ().sharedMaterial != Singleton<GameParameters>.Instance.Solid)
				GetComponent<MeshRenderer> ().sharedMaterial = Singleton<GameParameters>.Instance.Solid;
			if (GetComponent<Collider2D> ().isTrigger)
				GetComponent<Collider2D> ().isTrigger = false;
			break;
		case ParameterShell.TriggerTypes.Switchable:
			if (gameObject.tag != "Solid")
				gameObject.tag = "Solid";
			SwitchCollisions ();
			break;
		case ParameterShell.TriggerTypes.DeathZone:
			if (gameObject.tag != "DeathZone")
				gameObject.tag = "DeathZone";
			if (GetComponent<MeshRenderer> ().sharedMaterial != Singleton<GameParameters>.Instance.DeathZone)
				GetComponent<MeshRenderer> ().sharedMaterial = Singleton<GameParameters>.Instance.DeathZone;
			if (!GetComponent<Collider2D> ().isTrigger)
				GetComponent<Collider2D> ().isTrigger = true;
			break;
		case ParameterShell.TriggerTypes.Slower:
			if (gameObject.tag != "Slower")
				gameObject.tag = "Slower";
			if (GetComponent<MeshRenderer> ().sharedMaterial != Singleton<GameParameters>.Instance.Slower)
				GetComponent<MeshRenderer> ().sharedMaterial = Singleton<GameParameters>.Instance.Slower;
			if (!GetComponent<Collider2D> ().isTrigger)
				GetComponent<Collider2D> ().isTrigger = true;
			break;
		case ParameterShell.TriggerTypes.Destructible:
			if (gameObject.tag != "Destructible") 
				gameObject.tag = "Destructible";
			if (GetComponent<MeshRenderer> ().sharedMaterial != Singleton<GameParameters>.Instance.Destructible)
				GetComponent<MeshRenderer> ().sharedMaterial = Singleton<GameParameters>.Instance.Destructible;
			if (GetComponent<Collider2D> ().isTrigger)
				GetComponent<Collider2D> ().isTrigger = false;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// StopAllCoroutines drops an RBAdd still waiting, so repeated calls before the next physics
	/// step add one body.
	/// </summary>
	public void AddRBAndSet ()
	{
		StopAllCoroutines();
		StartCoroutine (RBAdd ());
	}

	public void SetRigidBody ()
	{
		// The ball is dynamic, with no gravity, light drag, continuous collision detection and
		// locked rotation. Every other object is kinematic, so only the Sequencer's MovePosition
		// and MoveRotation move it.
		if (tag == "Ball") {
			GetComponent<Rigidbody2D>().gravityScale = 0;
			GetComponent<Rigidbody2D>().drag = 0.25f;
			GetComponent<Rigidbody2D>().angularDrag = 0f;
			GetComponent<Rigidbody2D>().mass = 1;
			GetComponent<Rigidbody2D>().collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
		} else {
			GetComponent<Rigidbody2D>().gravityScale = 0;
			GetComponent<Rigidbody2D>().drag = 1;
			GetComponent<Rigidbody2D>().angularDrag = 0f;
			GetComponent<Rigidbody2D>().isKinematic = true;
			GetComponent<Rigidbody2D>().mass = 1;
		}
	}

	System.Collections.IEnumerator RBAdd ()
	{
		// Adding the body is deferred until after the next physics step.
		yield return new WaitForFixedUpdate();
		gameObject.AddComponent<Rigidbody2D> ();
		SetRigidBody ();
	}

	/// <summary>
	/// Removes the body if present; Destroy takes effect at the end of the frame.
	/// </summary>
	public void DestroyRB()
	{
		if (GetComponent<Rigidbody2D> () != null)
			Destroy (GetComponent<Rigidbody2D> ());
	}
}
