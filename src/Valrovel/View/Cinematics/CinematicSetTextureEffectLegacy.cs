/*
 * Picks a texture by agency type from the serialized mapper list and sets it as the main texture
 * of every listed material.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.View;
using Valrovel;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
	public class CinematicSetTextureEffectLegacy : CinematicEffect
	{
		public override ETag Tag { get { return ETag.SetTexture; } }

		protected override IEnumerable<object> GetValidEventReferences()
		{
			yield return CinematicValidator.ETag.Agency;
		}

		public override bool IsLoading { get; protected set; }

		[System.Serializable]
        private struct AgencyTextureMapper
		{
			public Agency.Type agencyType;
			public Texture texture;
		}

		[SerializeField]
		private AgencyTextureMapper[] agencyTextureMappers;
	
		[SerializeField]
		private Material[] materials;
		
		public override void Reset()
		{
		}

		public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			if (data.agency == null)
			{
				return;
			}
			// FirstOrDefault yields a default struct when no pair matches, and the comparison with
			// default detects that case; a pair whose type is zero and whose texture is null also
			// counts as no match.
			AgencyTextureMapper agencyTextureMapper = agencyTextureMappers.FirstOrDefault((AgencyTextureMapper x) => x.agencyType == data.agency.type);
			if (!agencyTextureMapper.Equals(default(AgencyTextureMapper)))
			{
				// These are the Material objects themselves, so every renderer that shares one
				// shows the new texture.
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i].mainTexture = agencyTextureMapper.texture;
				}
			}
		}
	}
}
