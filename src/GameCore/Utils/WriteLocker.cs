using System;
using System.Threading;

namespace GameCore.Utils
{
    public class WriteLocker : IDisposable
    {
        private bool disposed = false;
        private ReaderWriterLockSlim _locker;

        public WriteLocker(ReaderWriterLockSlim locker)
        {
            _locker = locker;
            _locker.EnterWriteLock();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent, so calls after the first return immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // A lock is released only by the thread that holds it, so the finalizer leaves it.
            if (disposing)
                _locker.ExitWriteLock();
            disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~WriteLocker()
        {
            Dispose(false);
        }
    }
}
