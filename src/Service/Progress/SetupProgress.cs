/*
 * Immutable progress snapshot holding which step out of how many is running and the percentage
 * reached within that step.
 */
using System;

namespace SetupHelper.Service.Progress
{
    public readonly struct SetupProgress
    {
        public SetupProgress(int rank, int total, int percentage)
        {
            this.Rank = rank;
            // Total is raised to Rank when smaller, e.g. rank 4 with total 3 gives Total 4.
            this.Total = rank > total? rank: total;
            this.Percentage = percentage;
        }

        public int Rank { get; }

        public int Total { get; }

        public int Percentage { get; }
    }
}
