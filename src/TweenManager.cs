/*
 * Builds and plays DOTween sequences for level objects that carry Sequencer components. Init
 * clears all lists, waits two physics steps, then SeekTweens collects the objects, CreateSequences
 * fills each Sequencer's sequence and LauchTweens plays them, in that order. The tweens change
 * entries in the Positions, Rotations and Scales lists, not transforms, and each Sequencer is
 * given the index of its entry. ResetTweens collects the objects again and replays the sequences
 * already built.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

using DG.Tweening;
using UnityEngine.UI;

public class TweenManager : Singleton<TweenManager>
{
    /// <summary>
    /// Top-level level objects that carry at least one Sequencer.
    /// </summary>
    public List<Transform> ObjectsToTween = new List<Transform>();
    /// <summary>
    /// Sequenced children taken out of ChildContainer objects and moved up to the container's
    /// parent.
    /// </summary>
    public List<Transform> ChildsToTween = new List<Transform>();
    /// <summary>
    /// Every Sequencer whose sequence has been built, in build order; LauchTweens plays these.
    /// </summary>
    public List<Sequencer> Sequencers = new List<Sequencer>();

    /// <summary>
    /// Animated values, one slot for each position, scale or rotation sequencer; a slot starts at
    /// the object's initial value and its index is stored on the sequencer as P, S or R.
    /// </summary>
    public List<Vector2> Positions = new List<Vector2>();
    public List<Vector2> Scales = new List<Vector2>();
    public List<float> Rotations = new List<float>();


    void Start()
    {
        DOTween.Init();
    }

    public void Init()
    {            
        // Stops any IInit or resetTweens still waiting on this component, so two builds do not
        // overlap.
        this.StopAllCoroutines();

        this.StartCoroutine(IInit());
    }

    /// <summary>
    /// Empties the collections only; the sequences held by the sequencers are not touched.
    /// </summary>
    public void Clear()
    {
        ObjectsToTween.Clear();
        ChildsToTween.Clear();

        Sequencers.Clear();

        Positions.Clear();
        Scales.Clear();
        Rotations.Clear();
    }

    IEnumerator IInit()
    {
        Clear();
        // Two physics steps pass before objects are searched. CreateSequences reads the lists
        // SeekTweens fills, and LauchTweens plays what CreateSequences recorded.
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        SeekTweens();
        CreateSequences();
        LauchTweens();
    }

    public void SeekTweens()
    {
        // Null entries are skipped, and one item can match both tests below.
        foreach (var item in LevelObjectsManager.Instance.GameObjectsInLevel)
        {
            if (item != null && item.GetComponent<Sequencer>() != null)
            {
                ObjectsToTween.Add(item.transform);
            }

            // Sequenced ChildContainer children move out to the container's parent. An empty
            // GameObject left in their place keeps their pose and becomes their ToFollow.
            if (item != null && item.name == "ChildContainer" && item.transform.childCount > 0)
            {
                int count = item.transform.childCount;
                // Going from the last child down keeps indices valid: SetParent removes child i,
                // which only shifts later children, and each new follower is added after the range
                // still to visit.
                for (int i = count - 1; i >= 0 ; i--)
                {
                    if (item.transform.GetChild(i).GetComponent<Sequencer>() != null)
                    {
                        ChildsToTween.Add(item.transform.GetChild(i).transform);

                        // The follower copies the child's world position and rotation and its
                        // local scale while both sit under the same container.
                        GameObject _following = new GameObject();
                        _following.transform.parent = item.transform;
                        _following.transform.position = item.transform.GetChild(i).transform.position;
                        _following.transform.rotation = item.transform.GetChild(i).transform.rotation;
                        _following.transform.localScale = item.transform.GetChild(i).transform.localScale;
                        item.transform.GetChild(i).GetComponent<PrefabParameters>().ToFollow = _following.transform;
                        item.transform.GetChild(i).SetParent(item.transform.parent);
                    }
                }


                
            }
        }
    }

    /// <summary>
    /// Every Sequencer component on an object is added, so one object can run separate position,
    /// rotation and scale sequences; top-level objects come before extracted children.
    /// </summary>
    public void CreateSequences()
    {

        for (int i = 0; i < ObjectsToTween.Count; i++)
        {
            Sequencer[] _sequencerArr = ObjectsToTween[i].GetComponents<Sequencer>();
            if (_sequencerArr.Length > 0)
            {
                for (int j = 0; j < _sequencerArr.Length; j++)
                {
                    AddSimpleSequencer(_sequencerArr[j]);
                }

            }
        }

        for (int i = 0; i < ChildsToTween.Count; i++)
        {
            Sequencer[] _sequencerArr = ChildsToTween[i].GetComponents<Sequencer>();
            if (_sequencerArr.Length > 0)
            {
                for (int j = 0; j < _sequencerArr.Length; j++)
                {
                    AddSimpleSequencer(_sequencerArr[j]);
                }

            }
        }
    }

    /// <summary>
    /// Appends one linear tween per step to the sequencer's _sequence, then sets looping and easing
    /// and records the sequencer. Example: position steps of 1 s with a 0.5 s wait and of 2 s, on a
    /// closed path with ReturnTime 1, give 1 + 0.5 + 2 + 1 = 4.5 s per loop.
    /// </summary>
    void AddSimpleSequencer(Sequencer _sequencer)
    {
        if (_sequencer.SequenceType == Sequencer.SequenceTypes.Position)
        {
            if (_sequencer.PositionSequence != null)
            {
                Vector2 _iniPos = _sequencer.GetComponent<PrefabParameters>().IniPos;
                Positions.Add(_iniPos);
                // _p is captured by the getter and setter below, so every tween of this sequencer
                // reads and writes the same slot even after more slots are added.
                int _p = Positions.Count - 1;
                _sequencer.P = _p;

                for (int i = 0; i < _sequencer.PositionSequence.Length; i++)
                {

                    
                    _sequencer._sequence.Append(DOTween.To(() => Positions[_p], (x) => Positions[_p] = x, _sequencer.PositionSequence[i].Vector, _sequencer.PositionSequence[i].Duration).SetEase(Ease.Linear));
                    // A zero or negative Wait adds no pause.
                    if (_sequencer.PositionSequence[i].Wait > 0)
                    {
                        _sequencer._sequence.AppendInterval(_sequencer.PositionSequence[i].Wait);
                    }
                }

                // A closed path ends with a tween back to the starting value over ReturnTime.
                if (_sequencer.isClosedPath)
                {
                    _sequencer._sequence.Append(DOTween.To(() => Positions[_p], (x) => Positions[_p] = x, _iniPos, _sequencer.ReturnTime).SetEase(Ease.Linear));
                
                }
                
            }

        }

        if (_sequencer.SequenceType == Sequencer.SequenceTypes.Rotation)
        {
            if (_sequencer.RotationSequence != null)
            {
                float _iniRot = _sequencer.GetComponent<PrefabParameters>().IniRot;
                Rotations.Add(_iniRot);
                int _r = Rotations.Count - 1;
                _sequencer.R = _r;

                for (int i = 0; i < _sequencer.RotationSequence.Length; i++)
                {
                    


                    _sequencer._sequence.Append(DOTween.To(() => Rotations[_r], (x) => Rotations[_r] = x, _sequencer.RotationSequence[i].Value, _sequencer.RotationSequence[i].Duration).SetEase(Ease.Linear));
                    if (_sequencer.RotationSequence[i].Wait > 0)
                    {

                        _sequencer._sequence.AppendInterval(_sequencer.RotationSequence[i].Wait);


                    }

                    
                }

                if (_sequencer.isClosedPath)
                {
                    _sequencer._sequence.Append(DOTween.To(() => Rotations[_r], (x) => Rotations[_r] = x, _iniRot, _sequencer.ReturnTime).SetEase(Ease.Linear));
                    
                }
            }
        }

        if (_sequencer.SequenceType == Sequencer.SequenceTypes.Scale)
        {
            if (_sequencer.ScaleSequence != null)
            {
                Vector2 _iniScale = _sequencer.GetComponent<PrefabParameters>().IniScale;
                Scales.Add(_iniScale);
                int _s = Scales.Count - 1;
                _sequencer.S = _s;

                for (int i = 0; i < _sequencer.ScaleSequence.Length; i++)
                {
                    

                    _sequencer._sequence.Append(DOTween.To(() => Scales[_s], (x) => Scales[_s] = x, _sequencer.ScaleSequence[i].Vector, _sequencer.ScaleSequence[i].Duration).SetEase(Ease.Linear));
                    if (_sequencer.ScaleSequence[i].Wait > 0)
                    {
                        _sequencer._sequence.AppendInterval(_sequencer.ScaleSequence[i].Wait);
                    }
                }

                if (_sequencer.isClosedPath)
                {
                    _sequencer._sequence.Append(DOTween.To(() => Scales[_s], (x) => Scales[_s] = x, _iniScale, _sequencer.ReturnTime).SetEase(Ease.Linear));


                }
            }
        }
        // Looping is set only for negative counts, which DOTween repeats without end, or for
        // counts above 1; 0 and 1 leave a single play.
        if (_sequencer.loops < 0 || _sequencer.loops > 1)
        {
            _sequencer._sequence.SetLoops(_sequencer.loops, _sequencer.loopType);

            // The ReturnDelay pause is appended at the end of the sequence, and only when looping
            // is set.
            if (_sequencer.ReturnDelay > 0)
            {
                _sequencer._sequence.AppendInterval(_sequencer.ReturnDelay);
            }
        }
        // This ease shapes the timing of the whole sequence on top of each step's linear ease.
        _sequencer._sequence.SetEase(_sequencer.easeType);
        

        
        
        Sequencers.Add(_sequencer);
    }

    /// <summary>
    /// Calls PlayTween on each sequencer recorded by AddSimpleSequencer.
    /// </summary>
    public void LauchTweens()
    {
        foreach (var item in Sequencers)
        {
            
            item.PlayTween();
        }
    }

    public void ResetTweens()
    {

        // Both calls use the string form because Unity stops a coroutine by name only if it was
        // started by name; a pending reset starts over.
        StopCoroutine("resetTweens");
        StartCoroutine("resetTweens");
    }

    /// <summary>
    /// Only ObjectsToTween is cleared; Sequencers and the value lists are kept, so LauchTweens
    /// replays the sequences built by the last Init instead of building new ones.
    /// </summary>
    IEnumerator resetTweens()
    {
        
        yield return new WaitForSeconds(0.021f);
        
        ObjectsToTween.Clear();
        
        SeekTweens();
        yield return new WaitForSeconds(0.151f);
        LauchTweens();
    }

}
