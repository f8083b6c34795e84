/*
 * Turns the widths of a row of phase stages into distances, so that a progress marker can be
 * placed at any phase. The constructor splits the track into one chunk per stage, built from stage
 * sizes, half the base size and the spacing. GetPosition adds up the chunks before a phase,
 * measured from the track's centre, and GetNormalisedValue maps that same sum onto 0 to 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionSummaryProgressTrack
    {
        private readonly float[] chunks;

        public MissionSummaryProgressTrack (List<MissionSummaryPhaseStage> stages, float spacing, float baseSize)
        {
            int count = stages.Count;

            this.chunks = new float[count];

            float halfBaseSize = baseSize / 2f;

            for (int p = 0; p < count; p++)
            {
                MissionSummaryPhaseStage stage = stages[p];
                // Worked example: sizes 96 and 64, spacing 10, baseSize 64 give half 32. Chunk 0
                // is 96−32 = 64, plus 32+10 once the next stage is seen, so 106. Chunk 1 is
                // 64−32−32 = 0. Size is 106.
                this.chunks[p] += stage.Size - halfBaseSize;
                if (p > 0)
                {
                    this.chunks[p - 1] += halfBaseSize + spacing;
                }

                if (p == count - 1)
                {
                    this.chunks[p] -= halfBaseSize;
                }
            }
        }

        public float Size => this.chunks.Sum ();

        public float GetPosition (int phase)
        {
            float half = this.Size / 2f;
            float min = -half;
            float result = min;

            // Phase 0 adds nothing and sits at the start; phase n adds the first n chunks, so
            // phase must not exceed the stage count. In the example above, phase 0 gives −53, and
            // phase 1 gives 53.
            for (int i = 1; i <= phase; i++)
            {
                result += this.chunks[i - 1];
            }

            return Mathf.Clamp (result, min, half);
        }

        public float GetNormalisedValue (int phase)
        {
            float half = this.Size / 2f;
            float min = -half;
            float result = min;

            for (int i = 1; i <= phase; i++)
            {
                result += this.chunks[i - 1];
            }

            // The same sum is mapped onto 0 to 1 between the two ends, so the example gives 0 for
            // phase 0 and 1 for phase 1.
            return Mathf.InverseLerp (min, half, result);
        }
    }
}
