/*
 * Shows an on/off UI switch by fading its inner image, its own outline image and any linked texts
 * over 0.25 s. When on, all become fully opaque. When off, the inner image disappears, and the
 * outline and texts take the alpha of the _Color of the SemiAlpha material. DOKill stops earlier
 * fades first, so rapid toggles do not overlap.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Switch : MonoBehaviour {
	private Image img;
	private Image outline;
	[SerializeField] private Text associatedText;
	[SerializeField] private Text[] associatedTexts;

	void Awake(){
		img = transform.GetChild(0).GetComponent<Image>();
		outline = GetComponent<Image>();
	}

	public void SwitchIt (bool b)
	{
		if (b) {
			for (int i = 0; i < associatedTexts.Length; i++) {
				if (associatedTexts[i]!= null) {
					associatedTexts[i].DOKill ();
					associatedTexts[i].DOFade (1, 0.25f);
				}
			}
			if(associatedText != null) {
				associatedText.DOKill ();
				associatedText.DOFade (1, 0.25f);
			}
			img.DOKill ();
			img.DOFade (1, 0.25f);
			outline.DOKill ();
			outline.DOFade (1, 0.25f);
		} else {
			for (int i = 0; i < associatedTexts.Length; i++) {
				if (associatedTexts[i]!= null) {
					associatedTexts[i].DOKill ();
					associatedTexts[i].DOFade (Singleton<GameParameters>.Instance.SemiAlpha.GetColor("_Color").a, 0.25f);
				}
			}
			if(associatedText != null) {
				associatedText.DOKill ();
				associatedText.DOFade (Singleton<GameParameters>.Instance.SemiAlpha.GetColor("_Color").a, 0.25f);
			}
			img.DOKill ();
			img.DOFade (0, 0.25f);
			outline.DOKill ();
			outline.DOFade (Singleton<GameParameters>.Instance.SemiAlpha.GetColor("_Color").a, 0.25f);
		}
	}
}
