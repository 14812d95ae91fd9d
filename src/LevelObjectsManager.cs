/*
 * Builds a level from serialized LevelDatas by instantiating named prefabs under this manager,
 * then tracks, resets and frames what it spawned. CreateJSONLevel clears the scene, spawns every
 * object except balls, spawns the balls last through ReplaceBalls, caches portals and schedules
 * Refresh. Refresh later collects the manager's direct children into GameObjectsInLevel, which
 * RestartLevel reads to reset touch zones before it respawns the stored balls. AddBounds
 * separately rebuilds boundary objects in boundsContainer from the main camera's size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using IS.Gesture.Assets.Scripts.Tools.NoLinq;
using UnityEngine;

[ExecuteInEditMode]
public class LevelObjectsManager : Singleton<LevelObjectsManager>
{
    public LevelDatas LevelData;
    /// <summary>
    /// Filled by Refresh with every PrefabParameters in the scene, not only this manager's
    /// children.
    /// </summary>
    PrefabParameters[] ObjectsInLevel;

    /// <summary>
    /// Direct children of this manager that carry PrefabParameters, as of the last Refresh;
    /// RestartLevel scans it for touch zones.
    /// </summary>
    public GameObject[] GameObjectsInLevel;

    public string LevelName;

    public int GetLevelIndex()
    {
        return LevelIndex;
    }

    public void IncreaseLevelIndex()
    {
        // No upper bound is checked here.
        LevelIndex += 1;
    }

    public void SetLevelIndex(int num)
    {
        LevelIndex = num;
    }

    /// <summary>
    /// Stored as an ObscuredInt from the anti-cheat library, so the level index is kept obscured in
    /// memory; the accessors above convert it implicitly to and from int.
    /// </summary>
    [SerializeField]
    private ObscuredInt LevelIndex;

    /// <summary>
    /// Within this class only CreateJSONLevel calls FindPortals, so portals spawned later are
    /// missing until FindPortals runs again.
    /// </summary>
    internal Portal[] Portals;


    /// <summary>
    /// Ball and BallContainer entries of the last loaded level, kept so they can be spawned after
    /// all other objects and respawned by RestartLevel.
    /// </summary>
    List<LevelDatas.LevelObject> balls;

    void Start()
    {
        // ExecuteInEditMode also runs Start in the editor; the level name is cleared only in play
        // mode.
        if (Application.isPlaying)
        {
            LevelName = string.Empty;
        }
        boundsContainer.transform.position = Vector3.zero;
    }

    public void CreateJSONLevel(LevelDatas lvlDatas, UnityEngine.Object[] _array)
    {
        if (balls == null)
        {
            balls = new List<LevelDatas.LevelObject>();
        }
        balls.Clear();
        // Kills all running tweens before the objects they may animate are cleared.
        DOTween.Clear();
        ClearObjectsInScene();
        Singleton<GraphicsManager>.Instance.UpdateLevelInfos(LevelName);
        if (lvlDatas.objectCollections != null && lvlDatas.objectCollections.Length > 0 && _array.Length > 0)
        {
            foreach (LevelDatas.LevelObject _obj in lvlDatas.objectCollections) 
            {
                // Entries with an empty name are skipped, as are names with no matching prefab in
                // _array.
                if (_obj.name != string.Empty)
                {
                    UnityEngine.Object go = _array.FirstOrDefault(o => o.name == _obj.name);
                    if (go != null)
                    {
                        // Balls are deferred rather than spawned here, so they appear after every
                        // other object of the level.
                        if (_obj.name == "Ball" || _obj.name == "BallContainer")
                        {
                            balls.Add(_obj);
                        }
                        else
                        {
                            GameObject _go = Instantiate(go) as GameObject;
                            _go.name = _obj.name;
                            _go.transform.position = JSON.PosToVector3(_obj.pos);
                            _go.transform.rotation = JSON.RotToQuaternion(_obj.rot);
                            _go.transform.localScale = JSON.PosToVector3(_obj.scale);
                            // An object without PrefabParameters is still instantiated and placed,
                            // but it is not parented to the manager and its children are not
                            // built.
                            if(_go.GetComponent<PrefabParameters>() != null)
                            {
                                _go.GetComponent<PrefabParameters>().SetParameters(_obj);
                                _go.transform.parent = transform;
                                // Only a ChildContainer gets its nested children, which are
                                // parented to the container instead of the manager, so Refresh
                                // leaves them out of GameObjectsInLevel.
                                if (_obj.name == "ChildContainer" && _obj.Children != null && _obj.Children.Length>0)
                                {
                                    foreach (LevelDatas.LevelChildren _childObj in _obj.Children)
                                    {
                                        UnityEngine.Object childGo = _array.FirstOrDefault(o => o.name == _childObj.name);
                                        if (childGo != null)
                                        {
                                            GameObject _childGo = Instantiate(childGo) as GameObject;
                                            _childGo.name = _childObj.name;
                                            _childGo.transform.position = JSON.PosToVector3(_childObj.pos);
                                            _childGo.transform.rotation = JSON.RotToQuaternion(_childObj.rot);
                                            _childGo.transform.localScale = JSON.PosToVector3(_childObj.scale);
                                            if (_childGo.GetComponent<PrefabParameters>() != null)
                                            {
                                                _childGo.GetComponent<PrefabParameters>().SetParameters(_childObj);
                                            }
                                            _childGo.transform.parent = _go.transform;
                                        }
                                    }
                                }
                            }

                        }
                        
                    }
                }
            }
        }
        // Runs after the loop so balls are created last; FindPortals and RefreshList then see the
        // complete level.
        ReplaceBalls(_array);
        FindPortals();
        RefreshList();
    }

    public void FindPortals()
    {
        Portals = FindObjectsOfType<Portal>();
    }

    public void RestartLevel()
    {
        // Objects hidden during play are shown again and faded in before the inactive list is
        // cleared below.
        for (int i = 0; i < Singleton<GameManager>.Instance.InactiveObjects.Count; i++)
        {
            UltraUtils.SetVisible(Singleton<GameManager>.Instance.InactiveObjects[i], true);
            Singleton<GameManager>.Instance.InactiveObjects[i].GetComponent<PrefabParameters>().FadeIn();
        }

        GameObject[] aExits = GameObject.FindGameObjectsWithTag("Exit");
        for (int i = 0; i < aExits.Length; i++)
        {
            if(aExits[i] != null)
            {
                aExits[i].GetComponent<Collider2D>().enabled = true;
                aExits[i].GetComponent<TextMeshUpdater>().TextMesh.color = Color.white;
                // Restores the exit's current GenericValue from its stored parameters and shows it
                // as text; e.g. an exit whose Parameters.GenericValue is 3 displays "3" again.
                aExits[i].GetComponent<PrefabParameters>().GenericValue = aExits[i].GetComponent<PrefabParameters>().Parameters.GenericValue;
                aExits[i].GetComponent<TextMeshUpdater>().UpdateText(aExits[i].GetComponent<PrefabParameters>().GenericValue.ToString());
            }
          
        }

        for (int i = 0; i < GameObjectsInLevel.Length; i++)
        {
            if (GameObjectsInLevel[i] != null && GameObjectsInLevel[i].tag == "TouchZone")
            {
                // T_TouchZone is reset as a rectangular zone; every other TouchZone is reset as a
                // circular one.
                if (GameObjectsInLevel[i].name != "T_TouchZone")
                {
                    Singleton<GraphicsManager>.Instance.SetCircTZ(GameObjectsInLevel[i], false);
                }
                else
                {
                    Singleton<GraphicsManager>.Instance.SetRectTZ(GameObjectsInLevel[i], false);
                }
            }
        }
        Singleton<GameManager>.Instance.InactiveObjects.Clear();
        // Respawns the stored balls from the global prefab collection rather than from the array
        // the level was loaded with.
        ReplaceBalls(PrefabsCollection.Instance.listOfPrefabs);
        RefreshList();
    }

    public void ReplaceBalls(UnityEngine.Object[] _array)
    {
        // Each stored entry is looked up by name in _array and spawned with its saved position,
        // rotation, scale and parameters; names with no match are skipped.
        for (int i = 0; i < balls.Count; i++)
        {
            UnityEngine.Object go = _array.FirstOrDefault(o => o.name == balls[i].name);
            if (go != null)
            {
                GameObject _go = Instantiate(go) as GameObject;
                _go.name = balls[i].name;
                _go.transform.position = JSON.PosToVector3(balls[i].pos);
                _go.transform.rotation = JSON.RotToQuaternion(balls[i].rot);
                _go.transform.localScale = JSON.PosToVector3(balls[i].scale);
                if (_go.GetComponent<PrefabParameters>() != null)
                {
                    _go.GetComponent<PrefabParameters>().SetParameters(balls[i]);
                    _go.transform.parent = transform;
                }
            }
        }
    }

    public void ActivateBalls(bool b)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Only direct children tagged Ball are affected; balls nested inside another object
            // are not reached.
            if (transform.GetChild(i) != null && transform.GetChild(i).gameObject != null && transform.GetChild(i).gameObject.tag == "Ball")
            {
                // Passing true turns the ball colliders into triggers; false makes them solid
                // again.
                transform.GetChild(i).gameObject.GetComponent<Collider2D>().isTrigger = b;
            }
        }
    }

    public void ClearObjectsInScene()
    {
        transform.Clear();
        // Refresh waits for the end of the frame, so GameObjectsInLevel reflects the cleared
        // hierarchy only after that.
        RefreshList();
    }

    void SnapOnGrid(PrefabParameters[] _collection)
    {
        if (_collection != null)
        {
            foreach (PrefabParameters go in _collection)
            {

                // Null entries are skipped, and objects without Snap set are left untouched.
                if (go != null && go.gameObject != null)
                {
                    if (go.Parameters.Snap)
                    {
                        go.transform.localScale = go.transform.localScale.RoundAbs(10);
                        go.transform.position = go.transform.position.Round(10);
                    }
                }
            }
        }
    }

    public void RefreshList()
    {
        // Each call starts a Refresh pass, which waits for the end of the frame before scanning.
        StopCoroutine(Refresh());
        StartCoroutine(Refresh());
    }

    IEnumerator Refresh()
    {
        // Waiting for the end of the frame lets objects created or removed earlier in the frame
        // settle before the scan.
        yield return new WaitForEndOfFrame();
        ObjectsInLevel = FindObjectsOfType<PrefabParameters>();
        List<GameObject> transitionList = new List<GameObject>();
        foreach (PrefabParameters _obj in ObjectsInLevel)
        {
            // Any PrefabParameters object left at the scene root is adopted by the manager and so
            // joins GameObjectsInLevel.
            if (_obj.transform.parent == null)
            {
                _obj.transform.parent = transform;
            }
            if (_obj.transform.parent == transform)
            {
                transitionList.Add(_obj.gameObject);
            }
            // Depth is flattened: z scale is forced to 1 and z position to 0, keeping every
            // scanned object on the 2D plane.
            if (_obj.transform.localScale.z != 1f)
            {
                _obj.transform.localScale = new Vector3(_obj.transform.localScale.x, _obj.transform.localScale.y, 1f);
            }
            if (_obj.transform.position.z != 0f)
            {
                _obj.transform.position = new Vector3(_obj.transform.position.x, _obj.transform.position.y, 0f);
            }
        }
        GameObjectsInLevel = transitionList.ToArray();
    }

    [SerializeField]
    private Transform boundsContainer;

    [SerializeField]
    private float boundSize = 0.5f;

    public void AddBounds(GameObject _boundPrefab)
    {
        float ratio = 0f;
        // Screens narrower than 0.72 use their own aspect as the playable ratio; wider screens are
        // limited to 2:3.
        if (Camera.main.aspect < 0.72f)
        {
            ratio = Camera.main.aspect;
        }
        else
        {
            ratio = (2f / 3f);
        }

        // x holds the camera's half height and y its half width; e.g. orthographicSize 5 with
        // aspect 0.5625 gives (5, 2.8125).
        Vector2 PolyScreenSize = new Vector2(Camera.main.orthographicSize, Camera.main.aspect * Camera.main.orthographicSize);
        Vector2 RatioScreenSize = new Vector2(Camera.main.orthographicSize, ratio * Camera.main.orthographicSize);

        if (boundsContainer == null)
        {
            return;
        }
        boundsContainer.Clear();

        GameObject b1 = Instantiate(_boundPrefab);
        b1.transform.SetParent(boundsContainer);
        // The top bound sits boundSize beyond the upper screen edge; with the example above,
        // boundSize 0.5 and the manager at y 0, it is at y 5.5 and scaled 3.8125 by 0.5.
        b1.transform.localPosition = new Vector3(0, transform.position.y + PolyScreenSize.x + boundSize, -0.1f);
        b1.name = "Bound";
        b1.transform.localScale = new Vector3(PolyScreenSize.y + boundSize * 2, boundSize);

        GameObject b2 = Instantiate(_boundPrefab);
        b2.transform.SetParent(boundsContainer);
        b2.transform.localPosition = new Vector3(0, transform.position.y - PolyScreenSize.x - boundSize, -0.1f);
        b2.name = "Bound";
        b2.transform.localScale = new Vector3(PolyScreenSize.y + boundSize * 2, boundSize);

        GameObject b3 = Instantiate(_boundPrefab);
        b3.transform.SetParent(boundsContainer);
        // The left and right bounds sit boundSize outside the side edges, e.g. at x -3.3125 and
        // 3.3125, each scaled 0.5 by 5.
        b3.transform.localPosition = new Vector3(transform.position.x - PolyScreenSize.y - boundSize, 0, -0.1f);
        b3.name = "Bound";
        b3.transform.localScale = new Vector3(boundSize, PolyScreenSize.x);

        GameObject b4 = Instantiate(_boundPrefab);
        b4.transform.SetParent(boundsContainer);
        b4.transform.localPosition = new Vector3(transform.position.x + PolyScreenSize.y + boundSize, 0, -0.1f);
        b4.name = "Bound";
        b4.transform.localScale = new Vector3(boundSize, PolyScreenSize.x);

        // Two extra blocks with the Solid material are added beyond the 2:3 play width only on
        // wider screens. E.g. with aspect 0.75 and size 5 the half widths are 3.75 and 3.333, so
        // each block is 1.25 wide and 10 tall, placed at x ±4.583.
        if (Camera.main.aspect >= 0.72f)
        {
            GameObject r1 = Instantiate(_boundPrefab);
            r1.transform.SetParent(boundsContainer);
            r1.GetComponent<Renderer>().sharedMaterial = Singleton<GameParameters>.Instance.Solid;
            r1.transform.localScale = new Vector3((PolyScreenSize.y - RatioScreenSize.y) * 3, RatioScreenSize.x * 2);
            r1.transform.localPosition = new Vector3(transform.position.x - RatioScreenSize.y - r1.transform.localScale.x, 0f, 0f);
            r1.name = "Bound";

            GameObject r2 = Instantiate(_boundPrefab);
            r2.transform.SetParent(boundsContainer);
            r2.GetComponent<Renderer>().sharedMaterial = Singleton<GameParameters>.Instance.Solid;
            r2.transform.localScale = new Vector3((PolyScreenSize.y - RatioScreenSize.y) * 3, RatioScreenSize.x * 2);
            r2.transform.localPosition = new Vector3(transform.position.x + RatioScreenSize.y + r2.transform.localScale.x, 0f, 0f);
            r2.name = "Bound";
        }
        RefreshList();
    }

}
