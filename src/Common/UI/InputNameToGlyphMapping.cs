using System;
using UnityEngine;

/// <summary>
/// Maps an input name (e.g. "KBAM_Escape") to the sprite shown for it and to its name in the
/// glyph sprite font.
/// </summary>
public class InputNameToGlyphMapping : ScriptableObjectSingleton<InputNameToGlyphMapping>
{
    [Serializable]
    public class Mapping
    {
        public string inputName;
        public Sprite glyph;
        public string tmpGlyph;
    }

    public Mapping[] mappings = new Mapping[0];

    private Mapping Find(string inputName)
    {
        return string.IsNullOrEmpty(inputName) ? null : Array.Find(mappings, m => m.inputName == inputName);
    }

    public Sprite GetGlyph(string inputName)
    {
        return Find(inputName)?.glyph;
    }

    /// <summary>
    /// The sprite name in the glyph font; an unmapped input uses its own name.
    /// </summary>
    public string GetTMPGlyph(string inputName)
    {
        Mapping mapping = Find(inputName);
        return mapping != null && !string.IsNullOrEmpty(mapping.tmpGlyph) ? mapping.tmpGlyph : inputName;
    }
}
