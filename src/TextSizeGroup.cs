/*
 * Caps every registered text setter's maxSize at the smallest size in the group, on each Add and
 * each frame.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class TextSizeGroup : MonoBehaviour {

	#region private variables

	List<TextSetter> texts = new List<TextSetter>();

	#endregion

	#region public methods

	public void Add (TextSetter text) {
		texts.Add(text);
		Refresh();
	}

	public void Remove (TextSetter text) {
		texts.Remove(text);
	}

	#endregion

	#region monobehaviour

	void Update () {
		Refresh();
	}

	[ContextMenu("Test")]
	public void Refresh () {
		if (texts.Count == 0) return;
		// Example: sizes 14, 18 and 20 give each member a maxSize of 14.
		var minSize = texts.Min(text => text.size);
		for (int i = 0; i < texts.Count; i ++) {
			texts[i].maxSize = minSize;
		}
	}

	#endregion
}
