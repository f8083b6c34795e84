/*
 * Holds one astronaut trait as plain data: which trait it is, the kind of effect, an integer
 * magnitude, a level, a salary multiplier and whether the trait is unique. The keys for the
 * trait's name and description are built from the name of its Id member. Two subclasses add a
 * Target enum that narrows a resource or reward effect to one area.
 */
using System;

namespace Valrovel.Model.AstronautTraits
{
    [Serializable]
    public class AstronautTrait
    {
        public TraitId Id { get; set; }
        public EffectType Type { get; set; }
        public int Value { get; set; }
        public uint Level { get; set; }
        public float SalaryMultiplier { get; set; }
        public bool IsUnique { get; set; }
        
        public enum EffectType
        {
            None,
            ResourceModification,
            RequirementModification,
            RewardModification,
            LaunchRating,
            RecoveryTime,
            RetirementAge,
            ActionModification,
            ModuleReliability,
            PositiveEvents,
            UnusedActions,
            ResourcePerTurn,
            CrewModification,
            MarsExperience
        }

        /// <summary>
        /// Members take values from 0 upward in declaration order, so inserting or reordering one
        /// shifts the number behind every later member, while LocalisationTag keys depend only on
        /// member names.
        /// </summary>
        public enum TraitId
        {
            Trait_None,
            Trait_CommsSpecialist,
            Trait_NavSpecialist,
            Trait_Electrician,
            Trait_ProblemSolver,
            Trait_Celebrity,
            Trait_Scientist,
            Trait_Economist,
            Trait_TestPilot,
            Trait_Athlete,
            Trait_Longevity,
            Trait_EarlyStarter,
            Trait_ObservationSpecialist,
            Trait_Engineer,
            Trait_TestPilot2,
            Trait_ProblemSolver2,
            Trait_Enthusiast,
            Trait_Multinational,
            Trait_Electrician2,
            Trait_Athlete2,
            Trait_Lucky,
            Trait_Bootstrapper,
            Trait_CommsOfficer,
            Trait_DataAnalyst,
            Trait_RocketScientist,
            Trait_ExtremelyLucky,
            Trait_ProblemSolver3,
            Trait_AdvancedEngineer,
            Trait_ElectronicsExpert,
            Trait_DoubleTime,
            Trait_MarsMissionPlanner
        }
        
        
        private const string BaseLocalisationTag = "Crew_{0}";
        private const string DescriptionLocalisationTag = "Crew_{0}_Desc";

        /// <summary>
        /// Defaults describe an empty trait: no id, no effect, Value 0, level 1 and a salary
        /// multiplier of 1, the identity value for a multiplier.
        /// </summary>
        public AstronautTrait()
        {
            Id =  AstronautTrait.TraitId.Trait_None;
            Type = AstronautTrait.EffectType.None;
            Value = 0;
            Level = 1;
            SalaryMultiplier = 1;
            IsUnique = false;
        }
        
        /// <summary>
        /// For Id Trait_Scientist this gives Crew_Trait_Scientist, and the description key below
        /// gives Crew_Trait_Scientist_Desc.
        /// </summary>
        public string LocalisationTag()
        {
            return string.Format(BaseLocalisationTag, Id.ToString());
        }
        
        public string LocalisationTagDescription()
        {
            return string.Format(DescriptionLocalisationTag, Id.ToString());
        }
    }
}

namespace Valrovel.Model.AstronautTraits
{
    public class ResourceModifierTrait : AstronautTrait
    {
        public enum TargetType
        {
            None,
            Communication,
            Navigation,
            Power,
            Data
        }

        public TargetType Target { get; set; }
    }
}

namespace Valrovel.Model.AstronautTraits
{
    public class RewardModifierTrait : AstronautTrait
    {
        /// <summary>
        /// This enum has no None member, so a new RewardModifierTrait targets Support, the member
        /// with value 0, until Target is set.
        /// </summary>
        public enum TargetType
        {
            Support,
            Science,
            Funds,
            Diplomacy
        }

        public TargetType Target { get; set; }
    }
}
