/*
 * Pressing Space logs the readiness percentages of the marsReadiness set in the inspector. It then
 * logs, for each threshold group, the values GetCurrent picks for that readiness: resources,
 * payload IDs, crew limit, power capacity and reliability.
 */
using Valrovel;
using UnityEngine;
using static Valrovel.Data;
using static Valrovel.Data.MissionTemplate;
using static Valrovel.Data.Payload;

public class MarsReadinessTest : MonoBehaviour
{
    [Label("Mars Readiness Example (This would normally come from agency)")]
    public MarsReadiness marsReadiness;

    [Space]
    public RequirementsThresholdGroup requirements;
    /// <summary>
    /// These threshold groups are set in the inspector, and GetCurrent selects from each of them
    /// using marsReadiness.
    /// </summary>
    public PayloadThresholdGroup payloads;
    public PayloadCrewThresholdGroup payloadCrew;
    public PayloadPowerThresholdGroup payloadPower;
    public PayloadReliabilityThresholdGroup payloadReliability;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Proper Requirements
            Debug.Log("Total: " + marsReadiness.GetPercentage() + "%");
            Debug.Log("Experience: " + marsReadiness.experience.GetPercentage() + "%");
            Debug.Log("Expertise: " + marsReadiness.expertise.GetPercentage() + "%");
            Debug.Log("Preparation: " + marsReadiness.preparation.GetPercentage() + "%");

            // Each group is queried with the same readiness, so all logged values belong to one
            // readiness level.
            foreach (var resource in requirements.GetCurrent(marsReadiness).resources)
            {
                Debug.Log("Resource: " + resource.name + " " + resource.amount);
            }

            // Payloads
            foreach (var payloadId in payloads.GetCurrent(marsReadiness).GetPayloadIds(Agency.Type.USA))
            {
                // Payload IDs are requested for the USA agency type only.
                Debug.Log("Payload ID: " + payloadId);
            }

            // All Payload Args
            PayloadCrewThreshold payloadCrew_Threshold = payloadCrew.GetCurrent(marsReadiness);
            // Each payload group returns its own threshold type, and one field of it is logged.
            Debug.Log("Payload Max Crew: " + payloadCrew_Threshold.maxCrew);

            PayloadPowerThreshold payloadPower_Threshold = payloadPower.GetCurrent(marsReadiness);
            Debug.Log("Payload Power: " + payloadPower_Threshold.powerCapacity);

            PayloadReliabilityThreshold payloadReliability_Threshold = payloadReliability.GetCurrent(marsReadiness);
            Debug.Log("Payload Reliabilty: " + payloadReliability_Threshold.reliability);
        }
    }
}
