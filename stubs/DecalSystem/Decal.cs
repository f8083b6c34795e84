// Stand-in for the decal projector plug-in (DecalSystem): a decal holds the texture it projects; nothing is drawn.
using UnityEngine;

namespace DecalSystem
{
    public class Decal : MonoBehaviour
    {
        public Texture texture;
        public object agency;

        /// <summary>Shows the agency's decal on the given layer.</summary>
        public void SetNewAgencyDecal(object agency, int layer)
        {
            this.agency = agency;
            gameObject.layer = layer;
        }

        /// <summary>Projects the texture; null leaves the decal blank.</summary>
        public void SetNewDecalTexture(Texture texture)
        {
            this.texture = texture;
        }
    }
}
