/*
 * Shows an agency's Mars readiness as two breakdowns, expertise and preparation, both taken from
 * one readiness state built from the agency and the controller's simulation.
 */
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.View.Payload
{
    public class PayloadSelectMarsReadiness : MonoBehaviour
    {
        [Header("Breakdown")]

        [SerializeField] private RaceToMars.MarsReadinessBreakdownElement preparationBreakdown;
        [SerializeField] private RaceToMars.MarsReadinessBreakdownElement expertiseBreakdown;

        private RaceToMars.MarsReadinessState ReadinessState { get; set; }

        public void Set(Agency agency)
        {
            // A fresh state is built on every call and replaces the previous one.
            ReadinessState = new RaceToMars.MarsReadinessState(agency, Controller.Instance.simulation);
            expertiseBreakdown.Set(ReadinessState.Agency, ReadinessState.GetCategory<MarsReadiness.Expertise>());
            preparationBreakdown.Set(ReadinessState.Agency, ReadinessState.GetCategory<MarsReadiness.Preparation>());
        }
    }
}
