// Stand-in for the Reaktion audio-reactive toolkit (Reaktion): a Reaktor reads its level from a linked injector.
using System;
using UnityEngine;

namespace Reaktion
{
    /// <summary>A source of a level in decibels.</summary>
    public class InjectorBase : MonoBehaviour
    {
        public float dbLevel = -1e12f;
    }

    /// <summary>Injects the level of the AudioSource on its object; muting keeps the sound from the output.</summary>
    public class AudioInjector : InjectorBase
    {
        public bool mute = true;
    }

    [Serializable]
    public class InjectorLink
    {
        public InjectorBase reference;

        public float dbLevel => reference != null ? reference.dbLevel : -1e12f;
    }

    public class Reaktor : MonoBehaviour
    {
        public InjectorLink injector = new InjectorLink();
    }
}
