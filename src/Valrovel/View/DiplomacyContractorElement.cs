/*
 * Shows a contractor as locked or unlocked by switching between two child objects, starting locked
 * at initialisation.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class DiplomacyContractorElement : ScreenElement
    {
        [SerializeField]
        private GameObject lockedCategory;
        [SerializeField]
        private GameObject unlockedCategory;

        /// <summary>
        /// Write-only property; any assignment leaves exactly one of the two objects active.
        /// </summary>
        public bool locked 
        {
            set {
                lockedCategory.SetActive(value);
                unlockedCategory.SetActive(!value);
            }
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            locked = true;
        }
    }
}
