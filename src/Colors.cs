/*
 * Serializable pair of foreground and background colours.
 */
using UnityEngine;
using System;

[Serializable]
public class Colors {

	public Color Foreground;
	public Color BackGround;
}
