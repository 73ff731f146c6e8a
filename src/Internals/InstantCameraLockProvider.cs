/*
 * Adapts a ChangeLockStateFP delegate to ExternalLock: Lock invokes it with true and Unlock with
 * false.
 */
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    internal class InstantCameraLockProvider : ExternalLock
    {
        public InstantCameraLockProvider(ChangeLockStateFP fp)
        {
            _fp = fp;
        }

        public override void Lock()
        {
            _fp(true);
        }

        public override void Unlock()
        {
            _fp(false);
        }

        private ChangeLockStateFP _fp;
    }
}
