/*
 * Groups objects by name, adding an approximate memory size for textures, and writes a sorted
 * summary to the Unity error log in batches. DebugList builds its counts in two static
 * dictionaries and empties them after logging, so each call reports only the objects passed to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class DebugUtils : MonoBehaviour
{
    public static string GetFullPath(Component c)
    {
        return null;
    }

    public static void DebugNativeObjects()
    {
    }

    public static void DebugAllObjects()
    {
    }

    private static IDictionary<string, int> debugList = new Dictionary<string, int>();
    private static IDictionary<string, int> debugSize = new Dictionary<string, int>();

    /// <summary>
    /// Approximate bytes per pixel for a format; RGBA32 and every format not listed fall to 4. For
    /// example, a 1024x1024 DXT1 texture gives 1024*1024*0.5 = 524288 bytes.
    /// </summary>
    private static float GetFormatSize(TextureFormat format)
    {
        switch (format)
        {
            case TextureFormat.Alpha8:
                return 1f;
            case TextureFormat.RGB24:
                return 3f;
            case TextureFormat.RGBA32:
            default:
                return 4f;
            case TextureFormat.DXT1:
            case TextureFormat.DXT1Crunched:
                return 0.5f;
            case TextureFormat.DXT5:
            case TextureFormat.DXT5Crunched:
                return 1f;
        }
    }

    private static void DebugList(string title, object[] objects, bool debugType = false, int minSize = 0,
        Type typeFilter = null)
    {
        var totalSize = 0;
        for (var i = 0; i < objects.Length; i++)
        {
            var f = objects[i];
            var name = debugType ? f.GetType().Name : f.ToString();

            // With no filter, the null-conditional gives null, the negation stays null and ??
            // turns it into false, so nothing is skipped. With a filter, objects not assignable to
            // its type are skipped.
            if (!typeFilter?.IsAssignableFrom(f.GetType()) ?? false)
            {
                continue;
            }


            if (f is Texture2D)
            {
                var t = (Texture2D) f;
                // Width, height and format become part of the key, so textures that share a name
                // but differ in size or format are counted separately.
                name = name + " [" + t.width + "/" + t.height + "/" + t.format + "]";

                var texSize = Mathf.CeilToInt(t.width * t.height * GetFormatSize(t.format));
                if (texSize >= minSize)
                {
                    if (debugSize.ContainsKey(name))
                    {
                        debugSize[name] += texSize;
                    }
                    else
                    {
                        debugSize[name] = texSize;
                    }


                    totalSize += texSize;
                }
            }

            if (string.IsNullOrEmpty(name))
            {
                name = "Unknown";
            }

            if (debugList.ContainsKey(name))
            {
                debugList[name] += 1;
            }
            else
            {
                debugList[name] = 1;
            }
        }

        var sb = new System.Text.StringBuilder();
        sb.Append(title);
        if (totalSize > 0)
        {
            // Integer division by 1048576 rounds down, so a total under one megabyte prints as
            // 0Mb.
            sb.Append(" ").Append(totalSize / (1024 * 1024)).Append("Mb");
        }

        sb.AppendLine();
        var keys = new List<string>(debugList.Keys);
        keys.Sort();
        var batchSize = 100;
        for (var i = 0; i < keys.Count; i++)
        {
            sb.Append(keys[i]).Append(" x ").Append(debugList[keys[i]]);
            if (debugSize.ContainsKey(keys[i]))
            {
                sb.Append(" S: ").Append(debugSize[keys[i]] / (1024 * 1024)).Append("Mb");
            }

            sb.AppendLine();

            // The log is flushed at i = 100, 200 and so on, so the first message holds 101 entries
            // and later ones 100. Whatever remains is logged after the loop.
            if (i % batchSize == 0 && i > 0)
            {
                Debug.LogError(sb.ToString());
                sb.Length = 0;
            }
        }

        if (sb.Length > 0)
        {
            Debug.LogError(sb.ToString());
        }

        // Both dictionaries are static, so clearing them here keeps one call's counts out of the
        // next.
        debugList.Clear();
        debugSize.Clear();
    }
}
