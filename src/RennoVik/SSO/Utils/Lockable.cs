/*
 * Hands out disposable guards over one recursive ReaderWriterLockSlim: Lock and ReadLock return a
 * ReadLocker holding a read lock, and WriteLock wraps the same lock in a WriteLocker.
 */
namespace RennoVik.SSO.Utils
{
    using System.Threading;

    public class Lockable : ILockable
    {
        private readonly ReaderWriterLockSlim _locker =
            new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public ReadLocker Lock()
        {
            return ReadLock();
        }

        public GameCore.Utils.WriteLocker WriteLock()
        {
            return new GameCore.Utils.WriteLocker(_locker);
        }

        public ReadLocker ReadLock()
        {
            return new ReadLocker(_locker);
        }
    }
}
