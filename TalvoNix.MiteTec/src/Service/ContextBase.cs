/*
 * Abstract context holding a settable Job, with a virtual Dispose that does nothing unless a
 * subclass overrides it.
 */
using TalvoNix.JobServices;
using System;

namespace TalvoNix.MiteTec.Service
{
    public abstract class ContextBase : IDisposable
    {
        public virtual Job Job { get; set; }

        public virtual void Dispose()
        {
        }
    }
}
