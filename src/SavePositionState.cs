/*
 * Context-menu commands that cache the local position, rotation and scale of this transform and
 * all its children, and later write them back.
 */
using UnityEngine;
using System.Collections.Generic;

public class SavePositionState : MonoBehaviour {
    public struct Data {
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scale;

        public Data(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            this.pos = pos;
            this.rot = rot;
            this.scale = scale;
        }
    }

    /// <summary>
    /// SaveStateToObject must run before ApplyStateToObject, because this stays null until then.
    /// </summary>
    Dictionary<Transform, Data> positions;
    [ContextMenu("Cache Current State to Object")]
	public void SaveStateToObject () {
        // A new dictionary on each save discards the previous cache.
        positions = new Dictionary<Transform, Data>();

        var transforms = GetComponentsInChildren<Transform>();


        foreach(var trans in transforms) {
            positions.Add(trans, new Data(trans.localPosition, trans.localRotation, trans.localScale));
        }
    }

    [ContextMenu("Apply Cached State to Object")]
	public void ApplyStateToObject() {
        foreach(var pos in positions) {
            var trans = pos.Key;
            trans.localPosition = pos.Value.pos;
            trans.localRotation = pos.Value.rot;
            trans.localScale = pos.Value.scale;
        }
    }
}
