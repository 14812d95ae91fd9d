/*
 * Drives a sliding hint panel and the in-level hint line. DOTween moves the panel between its
 * starting Y and Ypos, showing either a help section or a flavor section with retry text.
 * ActivateHint first shows the help section once; Say saves the answer through SaveManager and
 * ObscuredPrefs and, if it is yes, activates the first object tagged "Hint" in the level.
 * GameManager.Retry reads panelActive and flavor to decide whether to hide the panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HintManager : Singleton<HintManager> {

    [SerializeField]
    private Canvas  hintCanvas;
    [SerializeField]
    private RectTransform panel;
    [SerializeField]
    internal GameObject help;
    [SerializeField]
    internal GameObject flavor;
    [SerializeField]
    private Text flavorText;
    [SerializeField]
    private float Ypos;
    
    /// <summary>
    /// The panel's resting Y, read in Start before any tween moves it.
    /// </summary>
    private float initYpos;
    internal bool active;
    private bool showHintsPanel;
    internal bool alreadyAsked;
    internal bool panelActive;

    /// <summary>
    /// initYpos must be recorded here, before DisplayPanel first moves the panel.
    /// </summary>
    void Start () {
        initYpos = panel.GetComponent<RectTransform>().anchoredPosition.y;
        hintCanvas.gameObject.SetActive(true);
        hintCanvas.GetComponent<CanvasScaler>().InitCanvas();
	}

    /// <summary>
    /// Setting alreadyAsked before ActivateHint lets that call go past the first check and activate
    /// the hint when the answer is yes.
    /// </summary>
    public void Say(bool b)
    {
        Singleton<SaveManager>.Instance.useHints = b;
        alreadyAsked = true;
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool(Singleton<SaveManager>.Instance.hintKey, Singleton<SaveManager>.Instance.useHints);
       
        if (Singleton<SaveManager>.Instance.useHints)
        {
            ActivateHint();
        }

        DisplayPanel(false);
    }

    /// <summary>
    /// Until the question has been answered, this only shows the help section and returns.
    /// Afterwards it does nothing if hints are off or already active. Only the first object tagged
    /// "Hint" gets ActivateLine; StopHint clears active so the next level can activate again.
    /// </summary>
    public void ActivateHint()
    {
        if (!alreadyAsked)
        {
            DisplayHelpOrFlavor(true);
            DisplayPanel(true);
            return;
        }

        if (!Singleton<SaveManager>.Instance.useHints)
            return;
        if (active)
            return;
        
        
        active = true;

        for (int i = 0; i < Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel.Length; i++)
        {
            if (Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel[i] != null &&
                Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel[i].tag == "Hint")
            {
                Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel[i].GetComponent<Hint>().ActivateLine();
                break;
            }
        }
    }

    /// <summary>
    /// Each call starts a new 0.5 s OutQuart tween. panelActive changes at once, not when the tween
    /// ends.
    /// </summary>
    public void DisplayPanel(bool way)
    {
        if (way)
        {
            panel.GetComponent<RectTransform>()
                .DOAnchorPosY(Ypos, .5f)
                .SetEase(Ease.OutQuart);
            panelActive = true;
        }
        else
        {
            panel.GetComponent<RectTransform>().DOAnchorPosY(initYpos, .5f)
                .SetEase(Ease.OutQuart);
            panelActive = false;
        }
    }

    public void DisplayHelpOrFlavor(bool theFirstOne)
    {
        if (theFirstOne)
        {
            help.SetActive(true);
            flavor.SetActive(false);
        }
        else
        {
            help.SetActive(false);
            flavor.SetActive(true);
        }
    }

    /// <summary>
    /// Changes the text only; it does not switch to the flavor section. The panel opens only if it
    /// is not already shown.
    /// </summary>
    public void DisplayFlavor(bool DT)
    {
        if (DT)
        {
            flavorText.text = "TAP TWICE TO RETRY";
        }
        else
        {
            flavorText.text = "LAUNCH AGAIN";
        }
        if (!panelActive)
            DisplayPanel(true);
    }

    /// <summary>
    /// Clears active so ActivateHint can run again, and slides the panel away only if it is
    /// showing.
    /// </summary>
    public void StopHint()
    {
        active = false;
        if(panelActive)
            DisplayPanel(false);
    }
}
