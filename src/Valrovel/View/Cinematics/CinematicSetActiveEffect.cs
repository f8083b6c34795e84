/*
 * Switches a fixed set of scene objects on or off for a cinematic and dresses any modules inside
 * them for the current data. Execute sets each object to isActive, applies agency decals to its
 * ModuleViews and swatches to its payloads, and can deploy those payloads. Reset sets the same
 * objects to the opposite state.
 */
using System.Collections.Generic;
using Valrovel;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
	public class CinematicSetActiveEffect : CinematicEffect
	{
        public override ETag Tag { get { return ETag.SetActive; } }

        protected override IEnumerable<object> GetValidEventReferences()
        {
            yield return Start;
            yield return CinematicValidator.ETag.Payload;
            yield return CinematicValidator.ETag.Vehicle;
            yield return CinematicValidator.ETag.Planet;
            yield return CinematicValidator.ETag.Milestone;
            yield return CinematicValidator.ETag.Building;
            yield return CinematicValidator.ETag.Agency;
            yield return CinematicBindingTag;
        }

        public override bool IsLoading { get; protected set; }

        [SerializeField]
		private GameObject[] gameObjects;

		[SerializeField]
		private bool isActive = true;

		public override void Reset()
		{
			if (gameObjects == null)
			{
				return;
			}
			for (int i = 0; i < gameObjects.Length; i++)
			{
				// Like Execute, this loop skips null entries.
				if (!(gameObjects[i] == null))
				{
					gameObjects[i].SetActive(!isActive);
				}
			}
		}

		public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			if (gameObjects == null)
			{
				return;
			}
			for (int i = 0; i < gameObjects.Length; i++)
			{
				if (!(gameObjects[i] == null))
				{
					gameObjects[i].SetActive(isActive);
					// Without includeInactive this finds only active modules, so when isActive is
					// false the object has just been made inactive and none are found.
					ModuleView[] componentsInChildren = gameObjects[i].GetComponentsInChildren<ModuleView>();
					for (int j = 0; j < componentsInChildren.Length; j++)
					{
						ModuleView moduleView = componentsInChildren[j];
						moduleView.SetAgencyDecals(data.agency);
						if (moduleView.HasType(ModuleView.EType.Payload))
						{
							ViewData.ApplySwatchToPayload(moduleView, data.payload);
							// The deploy is deferred through Delay; the animator is rebound first,
							// then DeployInstant is triggered.
							if (forceDeployPayloads)
							{
								this.Delay(1, delegate
								{
									Animator animator = moduleView.GetComponent<NestedPrefabs>().GetAnimator;
									if (animator)
									{
										animator.Rebind();
										animator.SetTrigger(MissionGameplayScene.PayloadAnimationTrigger.DeployInstant.ToString());
									}
								});
							}
						}
					}
				}
			}
		}
	}
}
