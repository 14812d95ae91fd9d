/*
 * Plain data holder pairing an array of levels with integer stacks.
 */
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class LevelRankingDatas
{

    public Level[] listOfLevel;
    public int[] stacks;

}
