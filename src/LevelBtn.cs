/*
 * Drives one button on the level selection screen. Each of the four state methods sets the locked,
 * skipped and last-unlocked flags together and picks materials from GameParameters. A click on a
 * button that is not locked waits two fixed updates, then passes levelPos to
 * LevelSelectionManager.PressLevel. Update pulses the outline only on the last unlocked level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelBtn : MonoBehaviour {

	/// <summary>
	/// ObscuredInt and ObscuredBool convert implicitly to and from int and bool, as SetLevelPos and
	/// GetLevelPos rely on.
	/// </summary>
	[SerializeField] private ObscuredInt levelPos;
	[SerializeField] private Image bg;
	[SerializeField] private Image outline;
	[SerializeField] private Image skip;
	[SerializeField] private Text text;
	internal bool wasLocked;

	ObscuredBool locked;
	internal ObscuredBool skipped;
	bool isLastUnlocked;

	public void SetLevelPos(int i)
	{
		levelPos = i;
	}

	public int GetLevelPos()
	{
		return levelPos;
	}

	public void OnClick()
	{
		if(!locked)
		{
			StartCoroutine(IWaitAndPress());
		}
	}

	IEnumerator IWaitAndPress()
	{
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		Singleton<LevelSelectionManager>.Instance.PressLevel(levelPos);
	}

	void Update()
	{
		if(isLastUnlocked)
		{
			// Scale is 0.9 plus 0.2 times AudioManager's value, so a value of 0.5 gives 1.0.
			outline.transform.localScale = Vector3.one * (0.9f + Singleton<AudioManager>.Instance.value * 0.2f);
		}
		else 
		{
			// Every other button is put back to scale 1 each frame.
			outline.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Each state method writes all three flags, so calling one fully replaces the previous state.
	/// </summary>
	public void OnIsLocked()
	{
		isLastUnlocked = false;
		locked = true;
		skipped = false;
		skip.gameObject.SetActive(false);
		outline.material = Singleton<GameParameters>.Instance.Solid;
		bg.enabled = true;
		bg.material = Singleton<GameParameters>.Instance.BG;
		text.material = Singleton<GameParameters>.Instance.RMed;

	}

	/// <summary>
	/// Skipped levels stay clickable, show the skip icon and drop the background.
	/// </summary>
	public void OnIsSkipped()
	{
		isLastUnlocked = false;
		locked = false;
		skipped = true;
		skip.gameObject.SetActive(true);
		outline.material = Singleton<GameParameters>.Instance.SemiAlpha;
		bg.enabled = false;
		text.material = Singleton<GameParameters>.Instance.RMedBG;

	}

	public void OnIsUnlocked()
	{
		isLastUnlocked = false;
		locked = false;
		skipped = false;
		skip.gameObject.SetActive(false);
		outline.material = Singleton<GameParameters>.Instance.Solid;
		bg.enabled = true;
		bg.material = Singleton<GameParameters>.Instance.Solid;
		text.material = Singleton<GameParameters>.Instance.RMedBG;

	}

	public void OnIsLastLevelUnlocked()
	{
		isLastUnlocked = true;
		locked = false;
		skipped = false;
		skip.gameObject.SetActive(false);
		outline.material = Singleton<GameParameters>.Instance.Solid;
		bg.enabled = true;
		bg.material = Singleton<GameParameters>.Instance.Solid;
		text.material = Singleton<GameParameters>.Instance.RMedBG;

	}
}
