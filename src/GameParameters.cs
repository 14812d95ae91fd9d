/*
 * Holds shared tuning values and scene references in a singleton that other components read
 * through Singleton<GameParameters>.Instance. LineBehaviour reads the scroll speeds from here, and
 * LevelBtn takes its state materials from here.
 */
using UnityEngine;

public class GameParameters : Singleton<GameParameters>
{
	/// <summary>
	/// Offset units per second that LineBehaviour adds to its scroll while moving.
	/// </summary>
	public float TZMatSpeed;
	public PhysicsMaterial2D BouncyMaterial;

	public float MouseSensibilityRatio = 2.0f;
	public float TouchSensibilityRatio = 0.5f;
	public float DoubleClickWait = 0.2f;
	public float DoubleTapWait = 0.2f;
	public float TapWait = 0.1f;
	public float SwipeTolerance = 4.0f;
	/// <summary>
	/// LineBehaviour adds this on top of TZMatSpeed whenever Time.timeScale is not 1.
	/// </summary>
	public float SlowMoSpeedReduction = 8.0f;
	public float DeltaToKillDT = 0.2f;
	public float DeltaToKillDTTouch = 0.2f;
	public float DeltaToKillTap = 0.4f;

	public float StopHackingTheGame;
	private int IfYouSeeThis;
	private string YouAreADirtyHacker;

	/// <summary>
	/// LevelBtn uses Solid, SemiAlpha and BG on outlines and backgrounds, and RMed or RMedBG on its
	/// text.
	/// </summary>
	[Header("MaterialGame")]
	public Material Destructible;
	public Material Solid;
	public Material Slower;
	public Material DeathZone;
	public Material SemiAlpha;
	public Material Bound;
	public Material BG;
	public Material RLight;
	public Material RLightBG;
	public Material RMed;
	public Material RMedBG;
	

	[Header("Parents")]
	public Transform MainMenu;
	public Transform LevelSelection;
	public Transform Transition;

	[Header("Parents")]
	public Transform Level;
	public Transform EndLevel;

	[Header("Side Strands")]
	public Transform Options;
	public Transform Stats;
	public Transform Credits;
}
