/*
 * Cache handle over a memcached client that uses a separate "_lock" key as a lock visible to every
 * client of the server. The constructor takes that lock, builds the item with the allocator and
 * writes it with Set; Dispose or the finalizer deletes the lock key. Store rewrites the item and
 * then calls its own Store. Forget deletes the item's key but leaves the lock in place.
 */
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Exceptions.Extensions;
using Enyim.Caching;
using System;
using System.Diagnostics;
using System.Threading;

namespace RennoVik.SSO.Utils.Cache
{
    [Serializable]
    internal class MemcacheItem<ItemType> : ICacheItem<ItemType>
        where ItemType : ICachable
    {
        private bool disposed = false;
        private readonly ItemType _item;
        private readonly IMemcachedClient _mc;
        private readonly int _cacheLifetime;
        private readonly string _key;
        private readonly static int LockTimeout = 15000;

        public ItemType Item { get { return _item; } }
        
        public MemcacheItem(object key, IMemcachedClient mc, Func<object, ItemType> allocator, int cacheLifetime)
        {
            _mc = mc;
            _cacheLifetime = cacheLifetime;
            _key = key.ToString();

            Lock(key);
            _item = default;

            if(_item == null)
            {
                _item = allocator(key);
                if (_item == null)
                    CoreException.Throw(PlatformErrors.CacheAllocationFailed, "Invalid object");

                if (!mc.Set(key.ToString(), _item, _cacheLifetime))
                    CoreException.Throw(PlatformErrors.CacheLockFailed, "cache write failed");
            }
        }

        private void Lock(object key)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Add succeeds only when the key is absent, so the first caller wins. The lock key
            // expires after LockTimeout/1000 = 15 seconds, which frees it even if its holder never
            // releases it.
            while (!_mc.Add(key.ToString() + "_lock", "", LockTimeout/1000))
            {
                // Sleep(0) only yields the thread, so the wait spins until the 15000 ms budget
                // runs out.
                Thread.Sleep(0);
                if (sw.ElapsedMilliseconds > LockTimeout)
                    throw new OperationFailedException("Cache lock failed!");
            }
        }
        private void Lock()
        {
            Lock(_key + "_lock");
        }

        private void ReleaseLock()
        {
            // This is the key Lock added, because _key is key.ToString() and gets the same "_lock"
            // suffix.
            _mc.Remove(_key + "_lock");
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
            if (!_mc.Set(_key, _item, _cacheLifetime))
                throw new OperationFailedException("cache write failed");

            _item.Store();
        }

        ~MemcacheItem()
        {
            Dispose(false);
        }
    }
}
