/*
 * Binds one step's rank and total so that callers report only a percentage; with no progress sink,
 * reporting does nothing.
 */
using System;

namespace SetupHelper.Service.Progress
{
    internal class SetupProgressReporter
    {
        private readonly int _rank;
        private readonly int _rankTotal;
        private readonly IProgress<SetupProgress> _progress;

        public SetupProgressReporter(int rank, int rankTotal, IProgress<SetupProgress> progress)
        {
            this._rank = rank;
            this._rankTotal = rankTotal;
            _progress = progress;
        }

        public void ReportProgress(int percentage)
        {
            // The percentage is forwarded as given, with no clamping to the range 0 to 100.
            _progress?.Report(new SetupProgress(_rank, _rankTotal, percentage));
        }
    }
}
