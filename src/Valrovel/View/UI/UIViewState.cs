using System;
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// One screen layout of the UI (an asset under Resources/ViewStates): the elements it shows and
    /// the actions its action bar lists. Entering a state shows exactly its elements.
    /// </summary>
    public class UIViewState : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            /// <summary>
            /// The element prefab; the controller shows the instance it made from it.
            /// </summary>
            public UIViewElement element;
        }

        [Serializable]
        public class RelevantAction
        {
            public string action;
            public string localisation;
        }

        public Entry[] entries = new Entry[0];
        public RelevantAction[] relevantActions = new RelevantAction[0];
    }
}
