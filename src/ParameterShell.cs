using System;

// A struct, so every copy (prefab, saved level entry, spawned object) owns its values: a ball that
// spends its rebounds does not spend those of the level entry it is rebuilt from on restart.
[Serializable]
public struct ParameterShell
{
    public enum TriggerTypes
    {
        Solid,
        Switchable,
        DeathZone,
        Slower,
        Destructible
    }

    public TriggerTypes CollisionType;
    public bool IsSwitched;
    public int GenericValue;
    // [0] the scale and [1] the rebounds of the balls a container splits into.
    public float[] GenericVector;
    public float Force;
    public bool Snap;
    public bool IsMoving;
    public bool IsRotating;
    public bool IsScaling;
}
