/*
 * Serializable level entry pairing an asset reference with its file name and rank.
 */
using UnityEngine;
using System;

[Serializable]
public class Level
{
    public Infos _i;
	
    public UnityEngine.Object File;
    [Serializable]
    public struct Infos
    {
        public string FileName;
        public int Rank;

    }

}
