/*
 * Plain data holder pairing a camera with a visibility flag and a scale value.
 */
using UnityEngine;

public class SgtThrusterVisibility
{
    public Camera Camera;

    public bool Visible;

    public float Scale;
}
