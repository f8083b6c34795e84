/*
 * Inspector list of named colors; each ColorNote stores only a private serialized name and color,
 * with no accessors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorNotes : MonoBehaviour
{
    public List<ColorNote> colorNotes = new List<ColorNote>();

    [Serializable]
    public class ColorNote
    {
        [SerializeField]
        private string name;
        [SerializeField]
        private Color color;
    }
}
