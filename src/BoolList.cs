/*
 * Serializable holder for a list of anti-cheat obscured boolean values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class BoolList
{
    public List<ObscuredBool> l;
   

}
