using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Newtonsoft.Json;

// The level-selection screen: one page per world, chapters of 12 level buttons on each page,
// chapter gates from premium and watched ads, skips, and the loading of a level from its file.
public class LevelSelectionManager : Singleton<LevelSelectionManager>
{
    // Filled by the scene.
    [SerializeField]
    private LevelBtn levelBtnPrefab;
    [SerializeField]
    private Transform worldsContainer;
    [SerializeField]
    private Transform[] worldPages;
    [SerializeField]
    private Text adsLeftText;
    [SerializeField]
    private float btnSpacing = 1.5f;
    [SerializeField]
    private float chapterSpacing = 10f;
    [SerializeField]
    private float worldSpacing = 10f;
    [SerializeField]
    private float scrollTime = 0.5f;

    public enum Worlds
    {
        _Geometric,
        _Newtonian,
        _Cosmic
    }

    public bool hardMode = false;
    private int worldIndex;
    // Level count per mode (0 normal, 1 hard) and world, -1 until the files are counted.
    private int[,] lengths;
    private List<LevelBtn>[] buttons;

    void Start()
    {
        RegenerateUI();
    }

    #region Worlds

    public int GetNumberOfWorlds()
    {
        return System.Enum.GetValues(typeof(Worlds)).Length;
    }

    public int GetWorldIndex()
    {
        return worldIndex;
    }

    public void SetWorldIndex(int _world)
    {
        worldIndex = Mathf.Clamp(_world, 0, GetNumberOfWorlds() - 1);
        PlaceWorlds(false);
    }

    // Level count of a world (the current one unless _otherWorld) in the current mode: the level
    // files present, counted once.
    public int GetLentghOfCurrentWorld(bool _otherWorld = false, int _world = 0)
    {
        return CountLevels(_otherWorld ? _world : worldIndex, hardMode);
    }

    int CountLevels(int _world, bool _hard)
    {
        if (lengths == null)
        {
            lengths = new int[2, GetNumberOfWorlds()];
            for (int i = 0; i < lengths.Length; i++)
            {
                lengths[i / GetNumberOfWorlds(), i % GetNumberOfWorlds()] = -1;
            }
        }
        int m = _hard ? 1 : 0;
        if (lengths[m, _world] < 0)
        {
            int n = 0;
            while (Resources.Load<TextAsset>(LevelFileName(_world, n, _hard)) != null)
            {
                n++;
            }
            lengths[m, _world] = n;
        }
        return lengths[m, _world];
    }

    // World 1, level index 13 gives "M1C2L02"; hard mode adds an H in front: "HM1C2L02".
    string LevelFileName(int _world, int _level, bool _hard)
    {
        return (_hard ? "H" : string.Empty) + "M" + (_world + 1) + "C" + (_level / 12 + 1) + "L" + (_level % 12 + 1).ToString("00");
    }

    int Progress(int _world)
    {
        return hardMode ? Singleton<SaveManager>.Instance.hardProgress[_world] : Singleton<SaveManager>.Instance.normalProgress[_world];
    }

    List<ObscuredInt> Skipped(int _world)
    {
        return hardMode ? Singleton<SaveManager>.Instance.hardSkipped[_world] : Singleton<SaveManager>.Instance.normalSkipped[_world];
    }

    bool IsSkipped(List<ObscuredInt> _skipped, int _level)
    {
        for (int i = 0; i < _skipped.Count; i++)
        {
            if (_skipped[i] == _level)
            {
                return true;
            }
        }
        return false;
    }

    bool IsChapterOpen(int _world, int _chapter)
    {
        return Singleton<SaveManager>.Instance.isPremium || Singleton<SaveManager>.Instance.IsAdUnlocked(_world, _chapter);
    }

    // Chapter of a level, the level held inside the world: a finished world (level = length)
    // shows its last chapter.
    int ChapterOf(int _world, int _level)
    {
        return Mathf.Clamp(_level, 0, Mathf.Max(CountLevels(_world, hardMode) - 1, 0)) / 12;
    }

    // With _onlyCheck, only says whether the world _dir away exists; otherwise scrolls to it (and
    // consumes the swipe that asked for it).
    public bool ScrollWorld(int _dir, bool _onlyCheck = false)
    {
        int w = worldIndex + _dir;
        if (w < 0 || w >= GetNumberOfWorlds())
        {
            return false;
        }
        if (_onlyCheck)
        {
            return true;
        }
        Singleton<TouchManager>.Instance.HandleGesture();
        worldIndex = w;
        PlaceWorlds(true);
        Singleton<AudioManager>.Instance.LoadMusic(true, worldIndex);
        Singleton<ColorManager>.Instance.SetColorIndex(ChapterOf(worldIndex, Progress(worldIndex)) + 5 * worldIndex);
        Singleton<ColorManager>.Instance.ChangeColors();
        return true;
    }

    public void ScrollWorldLoading(int _world)
    {
        SetWorldIndex(_world);
    }

    // Every world's page at the chapter of its progress.
    public void SetAllWorldAndChapterAtPos()
    {
        for (int i = 0; i < GetNumberOfWorlds(); i++)
        {
            PlaceChapter(i, ChapterOf(i, Progress(i)), false);
        }
        PlaceWorlds(false);
    }

    // The current world's page at the chapter of the current level.
    public void SetWorldAndChapterAtPos(bool _tween)
    {
        PlaceWorlds(_tween);
        PlaceChapter(worldIndex, ChapterOf(worldIndex, Singleton<LevelObjectsManager>.Instance.GetLevelIndex()), _tween);
    }

    public void ForceSetChapCinematic(int _chapter)
    {
        PlaceChapter(worldIndex, _chapter, true);
    }

    // The container puts the current world's page in front of the level-selection camera.
    void PlaceWorlds(bool _tween)
    {
        Vector3 to = new Vector3(-worldIndex * worldSpacing, 0, 0);
        worldsContainer.DOKill();
        if (_tween)
        {
            worldsContainer.DOLocalMove(to, scrollTime).SetEase(Ease.OutQuart);
        }
        else
        {
            worldsContainer.localPosition = to;
        }
    }

    // Chapter c's buttons sit c chapters below the page origin; the page rises to show it.
    void PlaceChapter(int _world, int _chapter, bool _tween)
    {
        Vector3 to = new Vector3(_world * worldSpacing, _chapter * chapterSpacing, 0);
        worldPages[_world].DOKill();
        if (_tween)
        {
            worldPages[_world].DOLocalMove(to, scrollTime).SetEase(Ease.OutQuart);
        }
        else
        {
            worldPages[_world].localPosition = to;
        }
    }

    #endregion

    #region Buttons

    public void RegenerateUI()
    {
        for (int i = 0; i < GetNumberOfWorlds(); i++)
        {
            RegenerateWorld(i);
        }
    }

    // Sets the current world's buttons from the save; _burst bursts the menu particles over the
    // given chapter, as after an ad.
    public void RegenerateOnlyAtWorld(bool _onlyChapter, int _chapter, bool _burst)
    {
        RegenerateWorld(worldIndex);
        if (_burst)
        {
            Singleton<MenuParts>.Instance.OnSetPos(worldPages[worldIndex].TransformPoint(new Vector3(0, -_chapter * chapterSpacing, 0)), true);
        }
    }

    void RegenerateWorld(int _world)
    {
        if (buttons == null)
        {
            buttons = new List<LevelBtn>[GetNumberOfWorlds()];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = new List<LevelBtn>();
            }
        }
        List<LevelBtn> list = buttons[_world];
        int length = CountLevels(_world, hardMode);
        while (list.Count > length)
        {
            Destroy(list[list.Count - 1].gameObject);
            list.RemoveAt(list.Count - 1);
        }
        while (list.Count < length)
        {
            list.Add(CreateButton(_world, list.Count));
        }

        int progress = Progress(_world);
        List<ObscuredInt> skipped = Skipped(_world);
        for (int i = 0; i < length; i++)
        {
            list[i].name = LevelFileName(_world, i, hardMode);
            if (!IsChapterOpen(_world, i / 12))
            {
                list[i].OnIsLocked();
            }
            else if (IsSkipped(skipped, i))
            {
                list[i].OnIsSkipped();
            }
            else if (i == progress)
            {
                list[i].OnIsLastLevelUnlocked();
            }
            else
            {
                // Below progress it was played; above it, pressing it skips ahead.
                list[i].OnIsUnlocked();
            }
        }
    }

    // 3 columns by 4 rows per chapter, chapters one below the other on the world's page.
    LevelBtn CreateButton(int _world, int _level)
    {
        GameObject go = Instantiate(levelBtnPrefab.gameObject);
        go.transform.SetParent(worldPages[_world], false);
        int j = _level % 12;
        go.transform.localPosition = new Vector3((j % 3 - 1) * btnSpacing, (1.5f - j / 3) * btnSpacing - (_level / 12) * chapterSpacing, 0);
        LevelBtn btn = go.GetComponent<LevelBtn>();
        btn.SetLevelPos(_level);
        Text label = go.GetComponentInChildren<Text>();
        if (label != null)
        {
            label.text = (_level + 1).ToString();
        }
        UnityEngine.UI.Button uiButton = go.GetComponent<UnityEngine.UI.Button>();
        if (uiButton != null)
        {
            uiButton.onClick.AddListener(btn.OnClick);
        }
        return btn;
    }

    public void CheckAdsLeftText(bool _isPremium)
    {
        adsLeftText.gameObject.SetActive(!_isPremium);
        int n = Singleton<SaveManager>.Instance.GetNumberOfAdsWatched();
        adsLeftText.text = n + (n == 1 ? " AD LEFT" : " ADS LEFT");
    }

    // Premium players switch between normal and hard mode; anyone else is put back in normal.
    public void SwitchHC()
    {
        hardMode = !hardMode && Singleton<SaveManager>.Instance.isPremium;
        RegenerateUI();
        SetAllWorldAndChapterAtPos();
        CheckAdsLeftText(Singleton<SaveManager>.Instance.isPremium);
        Singleton<ColorManager>.Instance.SetColorIndex(ChapterOf(worldIndex, Progress(worldIndex)) + 5 * worldIndex);
        Singleton<ColorManager>.Instance.ChangeColors();
    }

    #endregion

    #region Play

    public void PressLevel(int _level)
    {
        // A second press while the first one loads is ignored.
        if (Singleton<GameManager>.Instance.GameMode != GameManager.GameModes.LevelSelection)
        {
            return;
        }
        Play(_level);
    }

    // Plays the world's progress level, held inside the world.
    public void Continue(int _world)
    {
        SetWorldIndex(_world);
        Singleton<AudioManager>.Instance.LoadMusic(true, worldIndex);
        Play(Mathf.Min(Progress(worldIndex), GetLentghOfCurrentWorld() - 1));
    }

    // A level in a chapter that is not open plays the chapter's ad instead. A level above
    // progress first records every level from progress up to it as skipped.
    void Play(int _level)
    {
        int chapter = _level / 12;
        if (!IsChapterOpen(worldIndex, chapter))
        {
            Singleton<SaveManager>.Instance.ShowAd(chapter);
            return;
        }
        int progress = Progress(worldIndex);
        if (_level > progress)
        {
            List<ObscuredInt> skipped = Skipped(worldIndex);
            for (int i = progress; i < _level; i++)
            {
                if (!IsSkipped(skipped, i))
                {
                    Singleton<SaveManager>.Instance.UpdateSkippedLevel(true, worldIndex, i, hardMode);
                    Singleton<EventManager>.Instance.OnSkip(LevelFileName(worldIndex, i, hardMode));
                }
            }
            Singleton<SaveManager>.Instance.SetWorldProgress(worldIndex, _level, hardMode);
            RegenerateOnlyAtWorld(false, chapter, false);
        }
        Singleton<LevelObjectsManager>.Instance.SetLevelIndex(_level);
        Singleton<ColorManager>.Instance.SetColorIndex(chapter + 5 * worldIndex);
        Singleton<ColorManager>.Instance.ChangeColors();
        LoadLevel();
    }

    // Reads the level of (world, level index, mode) from its file, then moves the camera to the
    // transition screen, which builds and starts it. A missing file leaves LevelData null.
    public void LoadLevel()
    {
        string levelName = LevelFileName(worldIndex, Singleton<LevelObjectsManager>.Instance.GetLevelIndex(), hardMode);
        TextAsset file = Resources.Load<TextAsset>(levelName);
        Singleton<LevelObjectsManager>.Instance.LevelData = file != null ? JsonConvert.DeserializeObject<LevelDatas>(file.text) : null;
        Singleton<LevelObjectsManager>.Instance.LevelName = levelName;
        Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.Transition.position);
        Singleton<TransitionManager>.Instance.StarLoading();
    }

    #endregion
}
