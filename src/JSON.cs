using UnityEngine;

public static class JSON
{
    // A missing entry deserializes as null: no offset for a position, no turn for a rotation.
    public static Vector3 PosToVector3(LevelDatas._Vector3 _v)
    {
        if (_v == null)
        {
            return Vector3.zero;
        }
        return new Vector3(_v.x, _v.y, _v.z);
    }

    public static Quaternion RotToQuaternion(LevelDatas._Quaternion _q)
    {
        if (_q == null)
        {
            return Quaternion.identity;
        }
        return new Quaternion(_q.x, _q.y, _q.z, _q.w);
    }
}
