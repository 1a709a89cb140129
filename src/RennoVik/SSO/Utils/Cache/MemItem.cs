/*
 * Cache handle over a MemoryCache that holds a per-key semaphore for its whole life. The
 * constructor takes the lock, then reads the entry or builds it with the allocator and stores it
 * with a sliding expiration; Dispose or the finalizer releases the lock. Each item must be
 * disposed before the next caller for the same key can proceed. Store writes the item back and
 * restarts its expiration, and Forget evicts the entry while the lock stays held.
 */
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Exceptions.Extensions;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Threading;

namespace RennoVik.SSO.Utils.Cache
{
    [Serializable]
    internal class MemItem<ItemType> : ICacheItem<ItemType> 
        where ItemType: ICachable
    {
        private bool disposed = false;

        private readonly ItemType _item;

        private readonly MemoryCache _mc;
        private readonly int _cacheLifetime;
        private readonly string _key;

        private SemaphoreSlim _lock;

        /// <summary>
        /// Lock waits at most 15000 ms, i.e. 15 seconds, before it gives up.
        /// </summary>
        private readonly static int LockTimeout = 15000;

        public ItemType Item { get { return _item; } }

        public MemItem(object key, SemaphoreSlim lck, MemoryCache mc, Func<object, ItemType> allocator, int cacheLifetime)
        {
            _lock = lck;
            _mc = mc;
            _cacheLifetime = cacheLifetime;
            _key = key.ToString();

            // Lock runs before the try, so a timeout is not caught below; Lock marks the item
            // disposed itself before it throws.
            Lock(key);
            try
            {
                if (!mc.TryGetValue(key, out _item))
                {
                    _item = allocator(key);
                    if (_item == null)
                        CoreException.Throw(PlatformErrors.CacheAllocationFailed, "Invalid object");

                    var cacheEntryOptions = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMilliseconds(cacheLifetime));
                    // Save data in cache.
                    mc.Set(key, _item, cacheEntryOptions);
                }
            }
            catch (Exception ex)
            {
                // Released on failure, because the caller never gets an item to dispose. Marked
                // disposed so the finalizer does not release it again.
                ReleaseLock();
                disposed = true;
                throw ex;
            }
        }

        private void Lock(object key)
        {
            if (!_lock.Wait(LockTimeout))
            {
                // Never held, so the finalizer must not release another caller's hold.
                disposed = true;
                throw new OperationFailedException("Cache lock failed!");
            }
        }
        private void Lock()
        {
            Lock(_key + "_lock");
        }

        private void ReleaseLock()
        {
            // Releases only while the count is 0. The semaphores from MemoryRepository allow at
            // most one holder, so releasing a second time would throw SemaphoreFullException.
            if(_lock.CurrentCount <= 0)
                _lock.Release();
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

            ReleaseLock();
            disposed = true;
        }


        public void Forget()
        {
            _mc.Remove(_key);
        }

        public void Store()
        {
            // Set replaces the entry and restarts its sliding window before the item's own Store
            // runs.
            var cacheEntryOptions = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMilliseconds(_cacheLifetime));
            _mc.Set(_key, _item, cacheEntryOptions);
            _item.Store();
        }

        ~MemItem()
        {
            Dispose(false);
        }
    }
}
