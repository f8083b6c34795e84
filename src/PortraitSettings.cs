/*
 * Asset holding per-gender generation settings, each with an int max and chances from 0 to 1 for
 * facial hair, glasses and hair, plus a texture list.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class PortraitSettings : ScriptableObject
{
    public GenderSettings male;
    public GenderSettings female;
    public Texture[] textures;

    [Serializable]
    public class GenderSettings
    {
        public int max;
        [Range(0f, 1f)]
        public float facialHairChance;
        [Range(0f, 1f)]
        public float glassesChance;
        [Range(0f, 1f)]
        public float hairChance = 1f;
    }
}
