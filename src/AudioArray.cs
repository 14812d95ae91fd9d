using UnityEngine;
using System;

[Serializable]
public class AudioArray
{
    public AudioClip[] sources;
}
