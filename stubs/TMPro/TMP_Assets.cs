// Stand-in for the TextMeshPro text plug-in (TMPro): font and sprite assets, and the style and alignment settings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    [Serializable]
    public class TMP_SpriteCharacter
    {
        public string name;
    }

    // The sprites that <sprite name="..."> tags show.
    public class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable = new List<TMP_SpriteCharacter>();

        public int GetSpriteIndexFromName(string name)
        {
            return spriteCharacterTable.FindIndex(c => c != null && c.name == name);
        }
    }

    // The project's text settings, the asset "TMP Settings" under Resources: the sprite asset that
    // <sprite name="..."> tags use when the text has none of its own.
    public class TMP_Settings : ScriptableObject
    {
        [SerializeField] TMP_SpriteAsset m_defaultSpriteAsset;

        static TMP_Settings s_Instance;

        public static TMP_Settings instance
        {
            get
            {
                if (s_Instance == null) s_Instance = Resources.Load<TMP_Settings>("TMP Settings");
                return s_Instance;
            }
        }

        public static TMP_SpriteAsset defaultSpriteAsset { get { return instance != null ? instance.m_defaultSpriteAsset : null; } }
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    // Horizontal flags (left 1, center 2, right 4, justified 8) combined with vertical ones (top 256, middle 512, bottom 1024).
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032
    }
}
