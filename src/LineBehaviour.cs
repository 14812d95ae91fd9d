/*
 * Lays out a two-point line along an edge of the parent and can scroll its material. CheckLine
 * runs at Start; it places the points with an offset corrected for the parent's scale and stores a
 * _U value in a MaterialPropertyBlock. After SetMovement(true), Update keeps advancing
 * _ManualXOffset in that same block.
 */
using UnityEngine;


[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class LineBehaviour : MonoBehaviour 
{

	public bool 		top = true;
	public bool 		horizontal = true;
	public Transform 	Target;
	public Vector3 		pos;
	public bool 		n;
	public float 		magicNumber = 0.075f;

	private LineRenderer line;
	private MaterialPropertyBlock Block;
	private float _time;
	private bool timeUpdating;

	void Update()
	{	
		// Block is created in CheckLine, so this path relies on Start having run. With TZMatSpeed
		// 1, SlowMoSpeedReduction 8 and a 0.01 s frame, the offset grows by 0.01 at normal speed
		// and by 0.09 when timeScale is not 1.
		if(timeUpdating)
		{
			_time += (Time.deltaTime * Singleton<GameParameters>.Instance.TZMatSpeed);
			if(Time.timeScale != 1)
			{
				_time += (Time.deltaTime * Singleton<GameParameters>.Instance.SlowMoSpeedReduction);
			}
			Block.SetFloat("_ManualXOffset", _time);
			GetComponent<Renderer>().SetPropertyBlock(Block);
		}
	}

	public void SetMovement(bool moving)
	{
		timeUpdating = moving;
	}

	void Start () 
	{
		CheckLine();	
	}

	void CheckLine()
	{
		if(line == null)
		{
			line = GetComponent<LineRenderer>();
		}

		if(line == null)
		{
			return;
		}

		if(Target == null)
		{
			Target = transform.parent;
		}

		Block = new MaterialPropertyBlock();
		GetComponent<Renderer>().GetPropertyBlock(Block);
		// Clearing the fetched block drops any values set elsewhere, leaving only _U and, later,
		// _ManualXOffset.
		Block.Clear();
		
		// These locals shadow the fields and turn them into ±1 signs.
		int top = (this.top) ? 1 : -1;
		int n = (this.n) ? 1 : -1;
		
		// The returns below divide by the parent's scale, so a zero scale leaves the points
		// untouched.
		if(transform.parent.localScale.x == 0 || transform.parent.localScale.y == 0)
		{
			return;
		}

		if(horizontal)
		{
			// Dividing magicNumber by the parent's scale keeps the offset the same size in world
			// units. With pos.x = -0.5, top set and scale 3, the point sits at -0.5 + 0.025 =
			// -0.475. _U truncates 2 × scale, so scale 2.7 gives 5.
			line.SetPosition(0, new Vector3(pos.x + top * magicNumber * 1/transform.parent.localScale.x, pos.z, 2) );
			line.SetPosition(1, new Vector3(pos.y + top * magicNumber * 1/transform.parent.localScale.x, pos.z, 2) );
			Block.SetFloat("_U", (int) (2 * transform.parent.localScale.x));
		}
		else 
		{
			transform.localEulerAngles = new Vector3(0,0, n * 90);
			line.SetPosition(0, new Vector3(pos.x + top * magicNumber * 1/transform.parent.localScale.y, pos.z, 2) );
			line.SetPosition(1, new Vector3(pos.y + top * magicNumber * 1/transform.parent.localScale.y, pos.z, 2) );
			Block.SetFloat("_U", (int) (2 * transform.parent.localScale.y));
		}

		GetComponent<Renderer>().SetPropertyBlock(Block);
	}

}
