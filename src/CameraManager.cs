/*
 * Drives the main camera. A startup coroutine moves the camera through loading positions while the
 * level-selection worlds are laid out. It then restores the saved world's colours and music and
 * allows movement. After that, Update eases the camera toward CurrentPos at depth zDepth and tilts
 * it with touch drag, always springing back to no rotation. Rumble shakes the camera around its
 * position, and RumbleInstant restarts that shake.
 */
using UnityEngine;
using SymeNex;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class CameraManager : Singleton<CameraManager>
{
    private Vector3 CurrentPos;
    [SerializeField]
    private float Speed = 10;
    [SerializeField]
    private Transform FirstPos;
    [SerializeField]
    private Transform BuffPos;
    [SerializeField]
    private Transform LoadingPos;
    [SerializeField]
    private GameManager.GameModes FirstGameMode;
    [SerializeField]
    private float zDepth = -4;

    [SerializeField]
    private AnimationCurve RumbleIntensityCurve;
    
    private float goalFPS = 60.0f;
    [SerializeField]
    private Transform fakeLoading;
    [SerializeField]
    private GameObject[] ToActivate;
    [SerializeField]
    private float gyroTation;
    /// <summary>
    /// Stays false until the startup coroutine ends, so Update does not fight the direct position
    /// changes made while loading.
    /// </summary>
    private bool canMove;
    private float millisecondsToWait;

    void Awake()
    {
        fakeLoading.gameObject.SetActive(true);
        Application.targetFrameRate = Mathf.FloorToInt(goalFPS);
    }

    void Start()
    {
        StartCoroutine(IWaintAndLoad());
        Input.simulateMouseWithTouches = false;
        LevelObjectsManager.Instance.AddBounds(Resources.Load("Bound") as GameObject);
        for (int i = 0; i < ToActivate.Length; i++)
        {
            ToActivate[i].SetActive(true);
        }
        GetComponent<FXAA>().enabled = Singleton<SaveManager>.Instance.useAA;
        // While vSync is on, Unity ignores the targetFrameRate set in Awake.
        QualitySettings.vSyncCount = Singleton<SaveManager>.Instance.useVSYNC ? 1 : 0;
    }

    /// <summary>
    /// Spreads setup across fixed steps, scrolling each world for loading and placing its chapters
    /// in a separate step before the camera moves on.
    /// </summary>
    IEnumerator IWaintAndLoad()
    {
        GameManager.Instance.GameMode = FirstGameMode;
        yield return new WaitForFixedUpdate();
        transform.position = ConvertVectorToCameraPos(LoadingPos.position);
        yield return new WaitForFixedUpdate();
        for (int i = 0; i < Singleton<LevelSelectionManager>.Instance.GetNumberOfWorlds(); i++)
        {
            Singleton<LevelSelectionManager>.Instance.ScrollWorldLoading(i);
            Singleton<LevelSelectionManager>.Instance.SetAllWorldAndChapterAtPos();
            yield return new WaitForFixedUpdate();
        }
        transform.position = Vector3.zero;
        // lastWorld is 1-based and 0 means none is saved, so world n maps to index n-1 and 0 falls
        // back to index 0.
        if (Singleton<SaveManager>.Instance.lastWorld != 0)
        {
            Singleton<LevelSelectionManager>.Instance.ScrollWorldLoading(Singleton<SaveManager>.Instance.lastWorld - 1);
        }
        else
        {
            Singleton<LevelSelectionManager>.Instance.ScrollWorldLoading(0);
        }
        yield return new WaitForFixedUpdate();
        transform.position = ConvertVectorToCameraPos(BuffPos.position);
        yield return new WaitForFixedUpdate();
        SetCameraPos(FirstPos.position);
        Singleton<LevelObjectsManager>.Instance.ClearObjectsInScene();
        yield return new WaitForSeconds(0.1f);
        Singleton<MainMenu>.Instance.AutoConnect();
        yield return new WaitForSeconds(0.25f);
        if (Singleton<SaveManager>.Instance.lastWorld != 0)
        {
            // Progress is capped at the world length minus 1, divided by 12, plus 5 per world,
            // then floored. With lastWorld 2 and progress 30 of 60: 30/12 + 5 = 7.5 gives 7. With
            // full progress of 60: 59/12 + 5 ≈ 9.9 gives 9.
            Singleton<ColorManager>.Instance.SetColorIndex(Mathf.FloorToInt((Singleton<SaveManager>.Instance.normalProgress[Singleton<SaveManager>.Instance.lastWorld - 1] == Singleton<LevelSelectionManager>.Instance.GetLentghOfCurrentWorld(true, Singleton<SaveManager>.Instance.lastWorld - 1) ? Singleton<LevelSelectionManager>.Instance.GetLentghOfCurrentWorld(true, Singleton<SaveManager>.Instance.lastWorld - 1) - 1 : (int)Singleton<SaveManager>.Instance.normalProgress[Singleton<SaveManager>.Instance.lastWorld - 1]) / 12.0f + 5 * (Singleton<SaveManager>.Instance.lastWorld - 1)));
        }
        else
        {
            Singleton<ColorManager>.Instance.SetColorIndex(0);
        }
        Singleton<ColorManager>.Instance.ChangeColors();
        fakeLoading.gameObject.SetActive(false);
        canMove = true;
        Singleton<MainMenu>.Instance.StartIntro();
        if (Singleton<SaveManager>.Instance.lastWorld != 0)
        {
            // Only assigns a track; PlayLoadedMusic has to be called to start it.
            Singleton<AudioManager>.Instance.LoadLastWMusic(Singleton<SaveManager>.Instance.lastWorld - 1);
        }
        else
            Singleton<AudioManager>.Instance.LoadLastWMusic(0);
    }

    void Update()
    {
        if (canMove)
        {
            // Vector3 equality tolerates tiny differences, and a lerp alone never lands exactly,
            // so the position is snapped once the two are close.
            if (transform.position != ConvertVectorToCameraPos(CurrentPos))
            {
                transform.position = Vector3.Lerp(transform.position, ConvertVectorToCameraPos(CurrentPos), Speed * Time.deltaTime);
            }
            else
            {
                transform.position = ConvertVectorToCameraPos(CurrentPos);
            }
        }
        // Drag is clamped to ±5 per axis, multiplied by time scale so it does nothing while
        // paused, and divided by gyroTation. Vertical drag pitches the camera, and horizontal drag
        // yaws it the opposite way. The next step pulls rotation back toward identity.
        transform.eulerAngles += new Vector3(Mathf.Clamp(Singleton<TouchManager>.Instance.GetDelta().y*Time.timeScale, -5, 5) / gyroTation, -Mathf.Clamp(Singleton<TouchManager>.Instance.GetDelta().x * Time.timeScale, -5, 5) / gyroTation, 0);
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.identity, Time.deltaTime * 7.5f);
    }

    public Vector3 ConvertVectorToCameraPos(Vector3 _vect)
    {
        return new Vector3(_vect.x, _vect.y, zDepth);
    }
    public void SetCameraPos(Vector3 _pos)
    {
        CurrentPos = ConvertVectorToCameraPos(_pos);
    }

    public void RumbleInstant(Vector2 intensity, float duration = 1)
    {
        // Stops every coroutine on this component, including the startup sequence if it is still
        // running.
        StopAllCoroutines();
        // Snapping first centres the shake on the target position, not on wherever an interrupted
        // shake or easing left the camera.
        transform.position = ConvertVectorToCameraPos(CurrentPos);
        StartCoroutine(Rumble(intensity, duration));
    }

    /// <summary>
    /// intensity is the maximum offset per axis, scaled by the curve at the completed fraction. For
    /// example, intensity (0.2, 0.1) with a curve value of 0.5 gives offsets up to ±0.1 and ±0.05.
    /// </summary>
    public IEnumerator Rumble(Vector2 intensity, float duration = 1)
    {
        float elapsed = 0f;
        Vector3 originalCamPos = transform.position;

        while (elapsed < duration)
        {

            elapsed += Time.deltaTime;

            float percentComplete = elapsed / duration;
            float damper = RumbleIntensityCurve.Evaluate(percentComplete);

            // map value to [-1, 1]
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= intensity.x * damper;
            y *= intensity.y * damper;

            transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

            yield return null;
        }

        // Elapsed time uses deltaTime, so the shake freezes at time scale 0. When it ends, the
        // captured start position is restored.
        transform.position = originalCamPos;
    }
}
