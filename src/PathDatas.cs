using UnityEngine;
using System;
using DG.Tweening;

// The saved form of a Sequencer; a field missing from a level file keeps Sequencer's default.
[Serializable]
public class PathDatas
{
    public Sequencer.SequenceTypes SequenceType;
    public float delay = 0;
    public Ease easeType = Ease.Linear;
    public int loops = 1;
    public LoopType loopType;
    public PathType pathType;
    public bool isClosedPath;
    public bool relative;
    public bool isLocal;
    public float ReturnTime;
    public float ReturnDelay;
    public Vector2SequenceData[] PositionSequence;
    public Vector2SequenceData[] ScaleSequence;
    public FloatSequenceData[] RotationSequence;
}

[Serializable]
public class Vector2SequenceData
{
    public Vector2 Vector;
    public float Duration;
    public float Wait;
}

[Serializable]
public class FloatSequenceData
{
    public float Value;
    public float Duration;
    public float Wait;
}
