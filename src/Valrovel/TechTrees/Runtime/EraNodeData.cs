/*
 * Invisible runtime node that stands for an era or tree completion reward. It wraps one fixed
 * Research and its EraCompletionReward, and every method that takes an agency ignores it. The
 * reward type picks the category key, the description key, the sprite source and the shadow flag.
 * Both constructor arguments must be non-null, because the overrides use them directly.
 */
using System;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    /// <summary>
    /// The model used inside the simulation, this package contains extra data internally, but its an invisible node
    /// inside the UI
    /// </summary>
    public class EraNodeData : TechNodeData
    {
        public EraCompletionReward completionReward;
        public Valrovel.Data.Research research;

        public EraNodeData(EraCompletionReward completionReward, Valrovel.Data.Research research)
        {
            this.completionReward = completionReward;
            this.research = research;
        }
        
        public override bool FindLookup(string id)
        {
            return research.id == id;
        }
        
        public override string GetCategoryLocalisation()
        {
            // Formats the enum name, so Building gives "ResearchTree_Type_Building", the same key
            // BuildingTechNodeData returns, and Boost gives "ResearchTree_Type_Boost".
            return $"ResearchTree_Type_{completionReward.type}";
        }
        
        public override string[] GetIds()
        {
            return new []{ research.id };
        }
        
        public override string GetNodeNameLocalisation(Agency.Type agency, View.Simulation sim)
        {
            return "Name_Research_" + research.id;
        }
        
        public override string GetNodeDescLocalisation(Agency.Type agency, View.Simulation sim)
        {
            // The ValidForAgency override below always returns true and sets id to the wrapped
            // research, so this method goes on to build a key.
            if (!ValidForAgency(agency, sim, out Valrovel.Data.Research id))
            {
                return string.Empty;
            }
            
            // Buildings use the Base_Screen_Description_ prefix, like BuildingTechNodeData; every
            // other type uses Description_.
            switch (completionReward.type)
            {
                case EraCompletionReward.EType.Building:
                    return $"Base_Screen_Description_{id.id}";
                default:
                    return $"Description_{id.id}";
            }
        }

        public override Valrovel.Data.Research GetResearch(Agency.Type agency, View.Simulation sim)
        {
            return research;
        }

        /// <summary>
        /// Each reward type uses the same sprite source as its own node class: the era sprite for
        /// Boost and Mechanic, the part sprite for Booster, the building sprite for Building and
        /// the milestone sprite for Mission. An unlisted value passes null, so the callback still
        /// runs.
        /// </summary>
        public override void GetResearchImage(Agency.Type agency, View.Simulation sim, Action<Sprite> callback)
        {
            var type = completionReward.type;

            switch (type)
            {
                case EraCompletionReward.EType.Boost:
                    callback(ViewData.GetResearchEraSprite(research));
                    break;
                
                case EraCompletionReward.EType.Booster:
                    MonoBehaviourSingleton<View.Bundles>.instance.GetPartSprite(research.id, callback);
                    break;
                
                case EraCompletionReward.EType.Building:
                    ViewData.TryGetBuildingSprite(research.id, out var sprite);
                    callback(sprite);
                    break;
                
                case EraCompletionReward.EType.Mechanic:
                    callback(ViewData.GetResearchEraSprite(research));
                    break;
                
                case EraCompletionReward.EType.Mission:
                    callback(ViewData.GetMilestoneSprite(research.id));
                    break;
                
                default:
                    callback(null);
                    break;
            }
        }

        /// <summary>
        /// The shadow is on for Boost, Mechanic and Mission and off for Booster and Building,
        /// matching the Mechanic and Mission node classes, which both return true.
        /// </summary>
        public override bool UseResearchImageShadow()
        {
            var shadow = false;
            
            switch (completionReward.type)
            {
                case EraCompletionReward.EType.Boost:
                    shadow = true;
                    break;
                case EraCompletionReward.EType.Mechanic:
                    shadow = true;
                    break;
                case EraCompletionReward.EType.Mission:
                    shadow = true;
                    break;
            }

            return shadow;
        }
        
        /// <summary>
        /// Always true, because an era node applies to every agency.
        /// </summary>
        public override bool ValidForAgency(Agency.Type agency, View.Simulation sim)
        {
            return true;
        }

        public override bool ValidForAgency(Agency.Type agency, View.Simulation sim, out Valrovel.Data.Research id)
        {
            id = research;

            return true;
        }
    }
}
