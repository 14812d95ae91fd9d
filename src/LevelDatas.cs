/*
 * Serializable description of a level: a name plus an array of placed objects, each with a
 * position, rotation, scale, a parameter set and optional position, scale and rotation paths.
 * Objects may hold children of almost the same shape, but children have no Children field, so
 * nesting stops at one level. Vectors and quaternions are held in small classes with public float
 * fields instead of Unity types.
 */
using UnityEngine;
using System;
using System.ComponentModel;

[Serializable]
public class LevelDatas {
    
        public string Name;

        public LevelObject[] objectCollections;
        [Serializable]
        public class _Vector3
        {
            public float x;
            public float y;
            public float z;
            /// <summary>
            /// Copies the three components in the order given.
            /// </summary>
            public _Vector3(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }
        [Serializable]
        public class _Quaternion
        {
            public float x;
            public float y;
            public float z;
            public float w;
            public _Quaternion(float x, float y, float z, float w)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.w = w;
            }
        }
        [Serializable]
        public struct LevelChildren
        {
            public string name;

            public _Vector3 pos;
            public _Quaternion rot;
            public _Vector3 scale;

            public ParameterShell parameters;

            /// <summary>
            /// DefaultValue(null) only records null as the default for serializers that read this
            /// attribute; it assigns nothing by itself.
            /// </summary>
            [DefaultValue(null)]
            public PathDatas _posPath;
            [DefaultValue(null)]
            public PathDatas _scalePath;
            [DefaultValue(null)]
            public PathDatas _rotPath;

            
        }

        [Serializable]
        public struct LevelObject
        {
            public string name;

            public _Vector3 pos;
            public _Quaternion rot;
            public _Vector3 scale;

            public ParameterShell parameters;

            [DefaultValue(null)]
            public PathDatas _posPath;
            [DefaultValue(null)]
            public PathDatas _scalePath;
            [DefaultValue(null)]
            public PathDatas _rotPath;

            /// <summary>
            /// A null Children array means the object has no children.
            /// </summary>
            [DefaultValue(null)]
            public LevelChildren[] Children;

            

            
        }
    
    
}
