/*
 * Holds a serialized list that pairs event image categories with textures. Whenever the asset is
 * enabled, it rebuilds the eventImages dictionary from that list so textures can be looked up by
 * category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Valrovel
{   
    public class EventImages : ScriptableObject
    {
        [SerializeField]
        List<ImageMap> imageMap;

        /// <summary>
        /// Starts from a new dictionary each time. A null list leaves it empty, and for a repeated
        /// category the first texture is kept while each later one only logs an error.
        /// </summary>
        void OnEnable()
        {
            eventImages = new Dictionary<EImageType, Texture>();
            if(imageMap != null)
            {
                for (int i = 0; i < imageMap.Count; ++i)
                {
                    if (eventImages.ContainsKey(imageMap[i].imageType) == false)
                    {
                        eventImages.Add(imageMap[i].imageType, imageMap[i].imageSprite);
                    }
                    else
                    {
                        Debug.LogError("Multiple event sprites with the same key");
                    }
                }
            }
        }

        public enum EImageType
        {
            Launch,
            Media,
            Natural,
            News,
            Political,
            Science,
            Mars,
            Stars,
            SolarSystem,
        }

        [Serializable]
        public struct ImageMap
        {
            public EImageType imageType;
            public Texture imageSprite;
        }

        public Dictionary<EImageType, Texture> eventImages;
    }
}
