/*
 * Describes one vehicle module: its type flags, the connection points used to measure its height,
 * the renderers that draw it, and the decals that carry agency markings. The height is measured
 * from connection transforms, in Awake and each time Height is read, and the result is cached in
 * the height field. Editor hooks fill an unset type from the object's name and collect the
 * renderers. The decal methods rebuild their decal list whenever it is empty or holds a null
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Valrovel.View
{
    public class ModuleView : MonoBehaviour
    {
        [Serializable]
        public class Connection
        {
            public Transform transform;
            public float radius;

            public void DrawGizmo ()
            {
            }
        }

        /// <summary>
        /// These are flags, so a module can have several types at once, for example Rocket | Upper
        /// = 10.
        /// </summary>
        [Flags]
        public enum EType
        {
            None = 0,
            Payload = 1 << 0,
            Rocket = 1 << 1,
            Booster = 1 << 2,
            Upper = 1 << 3,
            Supplementary = 1 << 4,
            Fairing = 1 << 5,
            Connector = 1 << 6,
            Station = 1 << 7,
            Satellite = 1 << 8,
            Rover = 1 << 9,
            Base = 1 << 10
        }

        [EnumFlag]
        public EType type;

        [Header ("Connectors")]
        public Connection top;
        public Connection bottom;
        /// <summary>
        /// Optional points for measuring height; when their transform is null, Height falls back to
        /// top and bottom.
        /// </summary>
        public Connection topHeight;
        public Connection bottomHeight;
        /// <summary>
        /// Cached height, overwritten in Awake and on every successful read of Height.
        /// </summary>
        public float height;

        [Header ("Supplementary Boosters")]
        public float supplementaryRadiusOffset;

        [Header ("Main Renderers")]
        public Renderer[] mainRenderers;
        public DecalSystem.Decal[] decals;

        void Awake()
        {
            // Awake stores only the vertical difference between top and bottom, while Height uses
            // the straight-line distance between the chosen points.
            if(top.transform != null && bottom.transform != null)
                height = top.transform.position.y - bottom.transform.position.y;
        }

        public float Height
        {
            get
            {
                // If a connection or its transform is missing, the access throws and the getter
                // returns 0, leaving the cached field unchanged.
                try
				{
                    Connection topConnection = topHeight.transform != null ? topHeight : top;
                    Connection bottomConnection = bottomHeight.transform != null ? bottomHeight : bottom;
                    height = Vector3.Distance(topConnection.transform.position, bottomConnection.transform.position);
                    return height;
                }
				catch
				{
                    return 0f;
				}
            }
        }

        public bool HasType (EType type)
        {
            return EnumUtility.HasFlag (type, this.type, EnumUtility.EnumType.Unity);
        }

        void OnValidate ()
        {
            // With no type set, the text before the first underscore in the object's name is
            // parsed as a type; for example "Booster_Large" gives Booster, and a failed parse
            // leaves the type at None.
            if ((int) this.type == 0)
            {
                EType type;
                if (EnumUtility.TryParse (this.name.Split (new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries)[0], out type))
                {
                    this.type = type;
                }
            }

            if (this.top != null && this.bottom != null && this.top.transform && this.bottom.transform)
            {
                // Reading Height here only refreshes the cached height field in the editor; the
                // returned value is thrown away.
                _ = this.Height;
            }

        }

        void OnDrawGizmosSelected ()
        {
            if (this.top != null && this.bottom != null)
            {
                this.top.DrawGizmo ();
                this.bottom.DrawGizmo ();
            }
        }

        private bool AlmostEqual (float a, float b)
        {
            return Mathf.Abs (a - b) < 0.1f;
        }

        [ContextMenu ("Set Main Renderers")]
        public void SetMainRenderers ()
        {
            var list = new List<Renderer> ();
            var renderers = this.GetComponentsInChildren<Renderer> ();
            
            foreach (Renderer renderer in renderers)
            {
                // Only active child renderers are returned by this call, and any that carry a
                // decal are left out of mainRenderers.
                if(renderer.GetComponent<DecalSystem.Decal>() != null) continue;
                
                list.Add (renderer);
            }

            mainRenderers = list.ToArray ();
        }

        public void SetAgencyDecals(Agency agency) 
        {
            // The cached decal list is rebuilt from all children, inactive ones included, when it
            // is empty or any entry is null.
            if (this.decals == null || this.decals.Length == 0 || this.decals.Any(d => d == null))
            {
                this.decals = this.GetComponentsInChildren<DecalSystem.Decal>(true);
            }

            foreach(var decal in decals) 
            {
                // Each decal receives the agency together with this module's layer.
                decal.SetNewAgencyDecal(agency, this.gameObject.layer); 
            }
        }

        public void HideDecals() 
        {
            if (this.decals == null || this.decals.Length == 0 || this.decals.Any(d => d == null))
            {
                this.decals = this.GetComponentsInChildren<DecalSystem.Decal>(true);
            }
            
            foreach(var decal in decals)
            {
                // Each decal is given a null texture.
                decal.SetNewDecalTexture(null);
            }
        }
    }
}
