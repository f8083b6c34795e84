/*
 * Holds missingLinks, one static HashSet shared by all code that uses it.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeirarchyIcons {
    private static Texture2D missingLinkIcon = null;

    public static HashSet<object> missingLinks = new HashSet<object> ();
}
