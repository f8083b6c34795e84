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

            /// <summary>
            /// The mode the element is put in when the state is entered (the value of the
            /// element's own mode enum).
            /// </summary>
            public int mode;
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
