/*
 * Spins a transform every frame around its yaw only, and on FadeIn fades a full-screen image from
 * opaque black to transparent with DOTween over fadeTime seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
    public class EndgameCreditsScene : SceneController {

        [SerializeField] private Image fadeBg;
        [SerializeField] private float fadeTime = 1f;
        
        [Header("Mars Rotation")]
        [SerializeField] private Transform marsRotationTransform;

        [Header("Rotation")]
        [SerializeField] private float rotateSpeed;
        [SerializeField] private Vector3 rotateAxis;

        /// <summary>
        /// Holds the running fade so a repeated FadeIn can kill it before starting another; null
        /// until the first call.
        /// </summary>
        private Tween activeTween;

        protected override void PostInitialise() {
            base.PostInitialise();
        }

        private void Update() {
            // NOTE: modified to only rotate around y-axis, it was making other weird rotations that weren't intentional
            marsRotationTransform.rotation = Quaternion.Euler(0f, marsRotationTransform.rotation.eulerAngles.y, 0f);
            // The step is applied per frame and is not scaled by Time.deltaTime, so a unit axis
            // with rotateSpeed 2 turns 2 degrees every frame.
            marsRotationTransform.Rotate(rotateAxis * rotateSpeed);
        }
            
        public void FadeIn() {
            if (activeTween != null) {
                activeTween.Kill();
            }
            
            // Snapping to opaque black first means every fade starts from full black, even if a
            // previous fade was killed midway.
            fadeBg.color = Color.black;
            
            var seq = DOTween.Sequence();
            seq.Join(fadeBg.DOFade(0, fadeTime));
            activeTween = seq;
        }
    }
}
