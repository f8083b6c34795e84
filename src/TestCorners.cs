/*
 * Each Update, in edit mode too, copies the RectTransform's world and local corners into the
 * four-element arrays and stores the main Game view size. That size is read by reflection from a
 * non-public static method of UnityEditor.GameView, so it needs the UnityEditor assembly to be
 * loaded.
 */
using System;
using System.Reflection;
using UnityEngine;

[ExecuteInEditMode]
public class TestCorners : MonoBehaviour
{
    public Vector2 size;
    public Vector3[] world = new Vector3[4];
    public Vector3[] local = new Vector3[4];

    private void Update()
    {
        var rectTransform = transform as RectTransform;
        rectTransform.GetWorldCorners(world);
        rectTransform.GetLocalCorners(local);
        size = GetMainGameViewSize();
    }

    public static Vector2 GetMainGameViewSize()
    {
        var gameViewType = Type.GetType("UnityEditor.GameView,UnityEditor");
        var method = gameViewType.GetMethod("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
        return (Vector2)method.Invoke(null, null);
    }
}
