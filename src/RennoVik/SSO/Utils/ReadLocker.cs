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
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes a repeat call return at once; Dispose(true) also suppresses the
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
        }
        ~ReadLocker()
        {
            Dispose(false);
        }
    }
}
