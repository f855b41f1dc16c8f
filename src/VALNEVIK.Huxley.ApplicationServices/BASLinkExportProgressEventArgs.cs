/*
 * Carries an export step number to event listeners; as a CancelEventArgs it starts uncancelled,
 * and a handler may set Cancel.
 */
using System.ComponentModel;

namespace VALNEVIK.Huxley.ApplicationServices.BASLink
{
    public partial class BASLinkExportProgressEventArgs : CancelEventArgs
    {
        public static readonly int MaxStep = 13;
        public int Step { get; private set; }

        public BASLinkExportProgressEventArgs(int step) : base(false)
        {
            Step = step;
        }
    }
}
