/*
 * Builds portrait GameObjects in the editor from randomly chosen component prefabs. A lazily
 * created singleton does the work. The static GeneratePortraits yields all male portraits and then
 * all female ones. The portraits are built only as the caller enumerates them. Each portrait gets
 * a name, one random texture and at most one component per category, drawn from
 * portraitComponentLookup. A portrait equal to one already made is destroyed and not yielded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System;

namespace Valrovel.View
{
    using static PortraitObject;
    using Unity.EditorCoroutines.Editor;

    public class PortraitBuilder
    {
        private static PortraitBuilder instance;
        /// <summary>
        /// Created and initialised on first access.
        /// </summary>
        public static PortraitBuilder Instance
        {
            get
            {
                if (instance == null) 
                {
                    instance = new PortraitBuilder();
                    instance.Initialise();
                }
                return instance;
            }
        }

        void Initialise()
        {
            portraitComponentLookup.Clear();
        }

        const string portraitElementsPath = "Assets/Graphics/Prefabs/Portraits/PortraitComponents";
        /// <summary>
        /// Both genders share the same parent and texture set from the settings.
        /// </summary>
        public static IEnumerable<PortraitObject> GeneratePortraits(PortraitSettings portraitSettings, Transform parent = null)
        {
            foreach(var portrait in Instance.GeneratePortraits(EGender.Male, portraitSettings.male, parent, portraitSettings.textures))
                yield return portrait;

            foreach(var portrait in Instance.GeneratePortraits(EGender.Female, portraitSettings.female, parent, portraitSettings.textures))
                yield return portrait;
        }

        EditorCoroutine routine;
        IEnumerable<PortraitObject> GeneratePortraits(EGender gender, PortraitSettings.GenderSettings genderSettings, Transform parent, params Texture[] textures)
        {
            // Duplicates are judged by PortraitObject's equality.
            var portraitObjects = new HashSet<PortraitObject>();

            // max is an upper bound. If max is 3 and the second portrait equals the first, only
            // two are yielded.
            for (int i = 0; i < genderSettings.max; ++i)
            {
                // Names are zero-padded to three digits, such as Female_007.
                var name = $"{gender}_{i.ToString("000")}";

                // Each component of this portrait uses this texture.
                var randomTexture = textures.RandomElementOrDefault();
                var portrait = GeneratePortrait(name, gender, genderSettings, parent, randomTexture);

                if (portraitObjects.Contains(portrait))
                {
                    GameObject.Destroy(portrait.gameObject);
                }
                else
                {
                    portraitObjects.Add(portrait);
                    yield return portrait;
                }
            }
        }

        PortraitObject GeneratePortrait(string name, EGender gender, PortraitSettings.GenderSettings genderSettings, Transform parent, Texture texture)
        {
            var portraitObject = new GameObject(name).AddComponent<PortraitObject>();
            portraitObject.transform.SetParent(parent);

            // Categories are visited in enum order, with at most one component each.
            var categories = Enum.GetValues(typeof(ECategory));
            foreach(ECategory category in categories)
            {
                var component = GetRandomComponent(category, gender, genderSettings, texture); 
                if (component)
                    portraitObject.AddComponent(component);
            }

            return portraitObject;
        }

        Dictionary<ECategory, List<PortraitComponent>> portraitComponentLookup = new Dictionary<ECategory, List<PortraitComponent>>();
        PortraitComponent GetRandomComponent(ECategory category, EGender gender, PortraitSettings.GenderSettings genderSettings, Texture texture)
        {
            PortraitComponent component = null;

            // Categories other than Hair, FacialHair and Glasses always try to add a component.
            var chanceOfComponent = 1f;
            switch(category)
            {
                case ECategory.Hair: chanceOfComponent = genderSettings.hairChance; break;
                case ECategory.FacialHair: chanceOfComponent = genderSettings.facialHairChance; break;
                case ECategory.Glasses: chanceOfComponent = genderSettings.glassesChance; break;
            }

            // Random.value lies in [0,1], so a chance of 1 always passes and a hairChance of 0.3
            // passes about 30% of the time. A category missing from the lookup yields no
            // component.
            if (UnityEngine.Random.value <= chanceOfComponent && portraitComponentLookup.TryGetValue(category, out var components))
            {
                // Only prefabs that match the gender are eligible. If none match, an error is
                // logged with the category's total component count and null is returned.
                var prefab = components.Where(x => x.IsGender(gender)).RandomElementOrDefault();
                if (prefab)
                {
                    component = GameObject.Instantiate(prefab);
                    // The instance name joins the prefab and texture names, such as "Beard_A" plus
                    // "Skin2" giving "Beard_A_Skin2".
                    component.name = prefab.name + "_" + texture.name;
                    component.SetTexture(texture);
                }
                else Debug.LogErrorFormat("{0} has no {1} components in {2}", category, gender, components.Count);
            }
            
            return component;
        }
    }
}
