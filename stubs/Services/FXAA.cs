// Stand-in for the FXAA image effect of the main camera (anti-aliasing): a Behaviour whose enabled flag the options switch; nothing is drawn.
using UnityEngine;

public class FXAA : Behaviour
{
}
