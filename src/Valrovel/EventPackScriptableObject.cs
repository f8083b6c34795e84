/*
 * Wraps one Data.EventPack in a Unity asset, which Scenario finds through Resources.
 */
using UnityEngine;

#pragma warning disable IDE0019

namespace Valrovel
{
    public class EventPackScriptableObject : ScriptableObject
    {
        public Data.EventPack eventPack;
    }
}
