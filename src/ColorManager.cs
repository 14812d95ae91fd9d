/*
 * Holds the target background and foreground colours and animates the camera background, the Parts
 * material and two material lists toward them. ChangeColors picks the target pair from the normal
 * or hardcore palette by CurrentThemeIndex, unless a theme is locked. The lock is stored with
 * ObscuredPrefs and restored in Start. Update lerps the shown colours toward the targets each
 * frame, while ChangeColorsImmediatly jumps straight there.
 */
using UnityEngine;
using SymeNex;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ColorManager : Singleton<ColorManager>
{
    private int CurrentThemeIndex;
    public Color CurrentBG;
    public Color CurrentFG;
    private Color TempBG;
    private Color TempFG;
    [SerializeField]
    public Material[] Mats;
    [SerializeField]
    public Material[] BGMats;
    [SerializeField]
    public Material Parts;
    [SerializeField]
    public Camera Cam;
    [SerializeField]
    public Colors[] Colors;
    [SerializeField]
    public Colors[] HColors;

    private UnityEngine.UI.Button btn;
    /// <summary>
    /// When true, ChangeColors ignores CurrentThemeIndex and hard mode and uses lockedTheme from
    /// the palette chosen by lockedHardBool.
    /// </summary>
    private bool locked;
    private int lockedTheme;
    private bool lockedHardBool;

    // Use this for initialization
    public void Start()
    {
        // Needs a scene object named LockColorsBtn, otherwise GetComponent is called on null.
        btn = GameObject.Find("LockColorsBtn").GetComponent<UnityEngine.UI.Button>();
        locked = ObscuredPrefs.GetBool("lockedBool");
        if (locked)
        {
            lockedTheme = ObscuredPrefs.GetInt("lockedInt");
            lockedHardBool = ObscuredPrefs.GetBool("lockedHardcoreBool");
        }
        SetBtnMat();
    }

    public int GetColorIndex()
    {
        return CurrentThemeIndex;
    }
    public void SetColorIndex(int i)
    {
        CurrentThemeIndex = i;
    }

    /// <summary>
    /// No bounds check here. ChangeColors indexes the palettes with the result, so the index must
    /// stay below their lengths.
    /// </summary>
    public void IncrementColorIndex(int value)
    {
        CurrentThemeIndex += value;
    }

    public void ChangeColors()
    {
        if (locked)
        {
            if (!lockedHardBool)
            {
                CurrentBG = Colors[lockedTheme].BackGround;
                CurrentFG = Colors[lockedTheme].Foreground;
            }
            else
            {
                CurrentBG = HColors[lockedTheme].BackGround;
                CurrentFG = HColors[lockedTheme].Foreground;
            }
            return;
        }

        if (!Singleton<LevelSelectionManager>.Instance.hardMode)
        {
            CurrentBG = Colors[CurrentThemeIndex].BackGround;
            CurrentFG = Colors[CurrentThemeIndex].Foreground;
        }
        else
        {
            CurrentBG = HColors[CurrentThemeIndex].BackGround;
            CurrentFG = HColors[CurrentThemeIndex].Foreground;
        }
    }

    public void OnColorLock()
    {
        // Locking captures the current theme and mode. Unlocking also overwrites the saved theme,
        // which Start reads only when lockedBool is true.
        locked = !locked;
        lockedTheme = CurrentThemeIndex;
        lockedHardBool = Singleton<LevelSelectionManager>.Instance.hardMode;
        ObscuredPrefs.SetBool("lockedBool", locked);
        ObscuredPrefs.SetInt("lockedInt", lockedTheme);
        ObscuredPrefs.SetBool("lockedHardcoreBool", lockedHardBool);
        SetBtnMat();
    }

    private void SetBtnMat()
    {
        // Looks for the Switch among the children of the parent of the button's target graphic.
        btn.targetGraphic.transform.parent.GetComponentInChildren<Switch>().SwitchIt(locked);
    }

    public void ChangeColorsImmediatly(int _index)
    {
        if (!Singleton<LevelSelectionManager>.Instance.hardMode)
        {
            CurrentBG = Colors[_index].BackGround;
            CurrentFG = Colors[_index].Foreground;
        }
        else
        {
            CurrentBG = HColors[_index].BackGround;
            CurrentFG = HColors[_index].Foreground;
        }
        // Making the shown colours equal to the targets leaves Update's lerp nothing to do.
        TempBG = CurrentBG;
        TempFG = CurrentFG;
        ChangeBG(TempBG);
        ChangeFG(TempFG);
    }

    void Awake()
    {
        // Scene colours start black, and later targets fade in from black.
        CurrentBG = Color.black;
        CurrentFG = Color.black;
        TempBG= CurrentBG;
        TempFG = CurrentFG;
        ChangeBG(TempBG);
        ChangeFG(TempFG);
    }

    void Update()
    {
        if (TempBG != CurrentBG)
        {
            // Moves a fraction of 10 × deltaTime toward the target each frame until the two
            // compare equal.
            TempBG = Color.Lerp(TempBG, CurrentBG, Time.deltaTime * 10);
            ChangeBG(TempBG);
        }
        if (TempFG != CurrentFG)
        {
            TempFG = Color.Lerp(TempFG, CurrentFG, Time.deltaTime * 10);
            ChangeFG(TempFG);
        }
    }

    private void ChangeBG(Color _color)
    {
        Parts.SetColor("_Color2", _color);
        Cam.backgroundColor = _color;
        Color col = _color;
        foreach (var mat in BGMats)
        {
            if (mat == null)
            {
                continue;
            }
            // Each material keeps its own alpha and takes only RGB from the theme, so translucent
            // materials stay translucent. Null entries are skipped.
            col.a = mat.color.a;
            mat.color = col;
        }
    }
    private void ChangeFG(Color _color)
    {
        Color col = _color;
        foreach (var mat in Mats)
        {
            if (mat == null)
            {
                continue;
            }
            col.a = mat.color.a;
            mat.color = col;
        }
        Parts.SetColor("_Color1", _color);
    }
}
