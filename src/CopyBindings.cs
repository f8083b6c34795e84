/*
 * Copies the bindings of another director's timeline onto this object's PlayableDirector whenever
 * the component is changed in the Inspector.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Linq;

[RequireComponent(typeof(PlayableDirector))]
public class CopyBindings : MonoBehaviour
{
    [SerializeField]
    private PlayableDirector copyFrom = null;

    private void OnValidate()
    {
        PlayableDirector destination = GetComponent<PlayableDirector>();
        if (copyFrom && destination)
        {
            PlayableBinding[] sourceBindings = copyFrom.playableAsset.outputs.ToArray();
            PlayableBinding[] destinationBindings = destination.playableAsset.outputs.ToArray();
            for (int i = 0; i < sourceBindings.Length; i++)
            {
                // Outputs are paired by their position in each timeline, so the destination
                // timeline needs at least as many outputs as the source.
                destination.SetGenericBinding(destinationBindings[i].sourceObject, copyFrom.GetGenericBinding(sourceBindings[i].sourceObject));
            }
        }
    }
}
