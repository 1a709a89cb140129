/*
 * Holds a read lock on the given ReaderWriterLockSlim from construction until Dispose, for use in
 * a using block; a second Dispose does nothing, and the finalizer marks the guard disposed without
 * exiting the lock.
 */
using GameCore.Utils;
using System;
using System.Threading;

namespace RennoVik.SSO.Utils
{
    public class ReadLocker : IDisposable
    {
        private bool disposed = false;
        private readonly ReaderWriterLockSlim _locker;

        public ReadLocker(ReaderWriterLockSlim locker)
        {
            this._locker = locker;
            // The constructor blocks until the read lock is granted.
            this._locker.EnterReadLock();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // A lock is released only by the thread that holds it, so the finalizer leaves it.
            if (disposing)
                _locker.ExitReadLock();
            disposed = true;
        }
        ~ReadLocker()
        {
            Dispose(false);
        }
    }
}
