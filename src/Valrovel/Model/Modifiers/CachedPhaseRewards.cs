/*
 * Holds already computed phase rewards, which UnifiedMissionRewards reads field by field.
 */
using System;

namespace Valrovel.Model.Modifiers
{
    [Serializable]
    public class CachedPhaseRewards
    {
        public int funds;
        public int science;
        public int scienceTurns;
        public int support;
        public int diplomacy;
    }
}
