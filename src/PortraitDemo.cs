/*
 * Start runs as a coroutine over the portraits generated from portraitSettings under this
 * transform, waiting cycleTime seconds and then destroying each one in turn.
 */
using System.Collections;
using Valrovel.View;
using UnityEngine;

public class PortraitDemo : MonoBehaviour
{
    [SerializeField]
    private PortraitSettings portraitSettings;
    [SerializeField]
    private float cycleTime = 1f;

    private IEnumerator Start()
    {
        foreach (PortraitObject portraitObject in PortraitBuilder.GeneratePortraits(portraitSettings, transform))
        {
            yield return new WaitForSeconds(cycleTime);
            Destroy(portraitObject.gameObject);
        }
    }
}
