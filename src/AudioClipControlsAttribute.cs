/*
 * Attribute with no members, deriving from Unity's PropertyAttribute.
 */
using UnityEngine;

public class AudioClipControlsAttribute : PropertyAttribute { }
