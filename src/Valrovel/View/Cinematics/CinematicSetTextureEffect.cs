/*
 * Puts an agency decal on every listed renderer as its main texture. EventReference picks the
 * agency: the data's own agency, or, for a joint mission, the joint mission's friendly agency.
 * When no decal is found the renderers are left as they were, and Reset does nothing.
 */
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
    public class CinematicSetTextureEffect : CinematicEffect
	{
        public override ETag Tag { get { return ETag.SetTexture; } }

        protected override IEnumerable<object> GetValidEventReferences()
        {
            yield return CinematicValidator.ETag.Agency;
            yield return CinematicValidator.ETag.JointAgency;
        }

        [SerializeField]
		private Renderer[] renderers;

		public override void Reset()
		{
		}

		public override bool IsLoading { get; protected set; }

		public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			if (EventReference == CinematicValidator.TagToEventReference(CinematicValidator.ETag.Agency))
            {
                if (data.agency == null)
                {
                    return;
                }
                if (data.agency.TryGetDecal(out Texture2D decal))
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        // Renderer.material gives this renderer its own material instance, so the
                        // shared material asset keeps its texture.
                        renderers[i].material.mainTexture = decal;
                    }
                }
            }

            if (EventReference == CinematicValidator.TagToEventReference(CinematicValidator.ETag.JointAgency))
            {
                // A non-joint mission, or no mission at all, leaves the renderers untouched.
                if (data.mission == null || !data.mission.IsJointMission)
                {
                    return;
                }

                if (data.mission.templateInstance.jointMission.friendlyAgency.TryGetDecal(out Texture2D decalVA))
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        renderers[i].material.mainTexture = decalVA;
                    }
                }
            }
        }
	}
}
