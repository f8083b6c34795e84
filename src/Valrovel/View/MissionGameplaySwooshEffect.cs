/*
 * Plays one swoosh from a start screen point to an end point by driving shader properties through
 * a MaterialPropertyBlock. Partway through, it hands the resource to the gameplay scene and turns
 * on a particle effect for that resource type. SpawnSwoosh places the object, sets the target,
 * colour and hidden effects, and then starts the Swoosh coroutine. The static swooshModifier
 * scales the speed of every swoosh at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionGameplaySwooshEffect : MonoBehaviour
    {
        [Header("Camera")]
        [SerializeField] private Camera swooshCam;
        

        [Header("Swoosh Settings")]
        [SerializeField] private float rampMin = 2f;

        [SerializeField] private float rampMax;
        [SerializeField] private float swooshSpeed = 2.5f;
        [SerializeField] private float screenDivergence = 3f;

        [SerializeField] private float zPosEnd = 4f;
        [SerializeField] private float zPosStart = 10f;

        [Header("Particle Effects")]
        [SerializeField] private List<SwooshEffect> swooshEffects;
        [Serializable] private struct SwooshEffect
        {
            public string resourceType;
            public Transform effect;
            public Color swooshColor;
        }

        private MaterialPropertyBlock MPB;
        private Renderer thisRenderer;
        private MissionGameplayScene gameplayScene;

        public MissionGameplayScene Scene { set => gameplayScene = value; }

        public void SpawnSwoosh(MissionGameplayScene.SwooshParameters swooshParameters)
        {
            // The end point becomes the object's world position at depth zPosEnd, and the start
            // point becomes the shader's _TargetPos at depth zPosStart, both through swooshCam.
            gameObject.transform.position = swooshCam.ScreenToWorldPoint(
                new Vector3(swooshParameters.endPos.x, swooshParameters.endPos.y, zPosEnd));


            // A fresh property block is created on each spawn, so no property set by an earlier
            // swoosh carries over.
            thisRenderer = GetComponent<Renderer>();
            MPB = new MaterialPropertyBlock();
            Vector3 taskScreenPos = swooshCam.ScreenToWorldPoint(new Vector3(swooshParameters.startPos.x,swooshParameters.startPos.y, zPosStart));
            MPB.SetVector("_TargetPos", taskScreenPos);

            SetColour(swooshParameters.resource.name);
            SetEffectsActive(false);
            StartCoroutine(Swoosh(swooshParameters));
        }

        /// <summary>
        /// Shared by all instances; a value of 2 doubles every swoosh's speed.
        /// </summary>
        public static float swooshModifier = 1f;
        
        private IEnumerator Swoosh(MissionGameplayScene.SwooshParameters @params)
        {
            // After the skippable delay, the source element is hidden only for SpaceToPayload and
            // SpaceToTask transitions.
            yield return MissionGameplayScreen.WaitForSecondsSkippable(@params.delay);
            if (@params.element != null)
            {
                if (@params.transition == MissionGameplayScreen.ResourceTransition.SpaceToPayload ||
                    @params.transition == MissionGameplayScreen.ResourceTransition.SpaceToTask)
                {
                    @params.element.Hide();
                }
            }

            AudioManager.Instance.Play(AudioClipId.SFX_SwooshedResource);
            
            // Each swoosh gets a random divergence in the range plus or minus screenDivergence on
            // each axis (±3 by default).
            MPB.SetVector("_Divergence", new Vector2(UnityEngine.Random.Range(-screenDivergence, screenDivergence), 
                                            UnityEngine.Random.Range(-screenDivergence, screenDivergence)));
            
            float currentRamp = 0f;
            bool spawnedResource = false;
            while (currentRamp < 1f)
            {
                // The ramp rises from 0 to 1 at swooshSpeed times swooshModifier per second; the
                // defaults of 2.5 and 1 take about 0.4 seconds. Once the ramp passes 0.4 (about
                // 0.16 seconds in), SwooshComplete is called once, and a particle effect follows
                // unless the transition is SpaceToPayload.
                currentRamp += Time.deltaTime * (swooshSpeed * swooshModifier);
                if (!spawnedResource && currentRamp > 0.4f)
                {
                    gameplayScene.SwooshComplete(@params);
                    if (@params.transition != MissionGameplayScreen.ResourceTransition.SpaceToPayload)
                    {
                        SpawnParticleEffect(@params.resource.name);
                    }
                    spawnedResource = true;
                }
                // Maps the progress onto the range from rampMin to rampMax. Mathf.Lerp clamps its
                // parameter, so a last frame that overshoots 1 still gives rampMax.
                MPB.SetFloat("_Ramp", Mathf.Lerp(rampMin, rampMax, currentRamp));
                thisRenderer.SetPropertyBlock(MPB);
                yield return null;
            }

            // Sets _Ramp to 0 once the swoosh finishes.
            MPB.SetFloat("_Ramp", 0f);
            thisRenderer.SetPropertyBlock(MPB);
        }

        /// <summary>
        /// Turns on the first effect whose resourceType matches; when nothing matches, nothing is
        /// shown.
        /// </summary>
        private void SpawnParticleEffect(string resourceType)
        {
            foreach (SwooshEffect effect in swooshEffects)
            {
                if (effect.resourceType == resourceType)
                {
                    effect.effect.gameObject.SetActive(true);
                    return;
                }
            }
        }

        public void SetEffectsActive(bool active)
        {
            foreach (var b in swooshEffects)
            {
                b.effect.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// The loop does not stop at a match, so the last matching entry's colour wins; with no
        /// match, _Color is never set on the block.
        /// </summary>
        private void SetColour(string resourceType)
        {
            foreach (SwooshEffect effect in swooshEffects)
            {
                if (effect.resourceType == resourceType)
                {
                    MPB.SetColor("_Color", effect.swooshColor);
                }
            }
        }
    }
}
