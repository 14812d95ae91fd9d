// Replacement for the Anti-Cheat Toolkit's ObscuredTypes (CodeStage.AntiCheat.ObscuredTypes): plain values, prefs kept in PlayerPrefs as they are.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        /// <summary>
        /// A plain int here; the toolkit's ObscuredInt keeps its value encrypted in memory.
        /// </summary>
        [SerializeField] int value;

        ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt obscured)
        {
            return obscured.value;
        }

        public bool Equals(ObscuredInt other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt other && Equals(other);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        [SerializeField] bool value;

        ObscuredBool(bool value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool obscured)
        {
            return obscured.value;
        }

        public bool Equals(ObscuredBool other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredBool other && Equals(other);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    // Values go to PlayerPrefs unchanged (a bool as the int 1 or 0). Nothing is encrypted, so nothing can be
    // found altered: onAlterationDetected is kept for callers to set but never raised.
    public static class ObscuredPrefs
    {
        public static Action onAlterationDetected;

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static int GetInt(string key)
        {
            return PlayerPrefs.GetInt(key);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public static bool GetBool(string key)
        {
            return PlayerPrefs.GetInt(key) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static string GetString(string key)
        {
            return PlayerPrefs.GetString(key);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
