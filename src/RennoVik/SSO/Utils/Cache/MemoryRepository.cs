/*
 * In-process cache for TItem built on one MemoryCache plus one single-slot semaphore per key. Each
 * semaphore is handed to MemItem, so concurrent Get calls for the same key run one at a time until
 * the previous item is disposed. Keys carry the type name as a prefix, as in "Order_7" for a type
 * named Order.
 */
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Exceptions.Extensions;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace RennoVik.SSO.Utils.Cache
{
    public class MemoryRepository<TItem> : ICacheInterface<TItem> where TItem : ICachable
    {

        private readonly string _keyName;

        private MemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        private ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object, SemaphoreSlim>();

        /// <summary>
        /// MemItem reads this value as milliseconds of sliding expiration, so an entry is kept 900
        /// ms past its last access.
        /// </summary>
        private readonly int _cacheLifetime = 900;

        public MemoryRepository()
        {
           _keyName = typeof(TItem).Name;              
        }


        public ICacheItem<TItem> Get(object key, Func<object, TItem> allocator)
        {
            var generatedKey = GenerateKey(key);
            ICacheItem<TItem>? result = null;
            try
            {
                // Semaphores are keyed by the raw key and created once; later calls for that key
                // reuse the same instance.
                var lck = _locks.GetOrAdd(key, (k) => { return new SemaphoreSlim(1, 1); });             
                result = new MemItem<TItem>(generatedKey, lck, _cache, allocator, _cacheLifetime);

            }
            catch (Exception)
            {
                _locks.TryRemove(generatedKey, out _);
                throw;
            }

            return result;
        }

        protected string GenerateKey(object val)
        {
            return _keyName + "_" + val?.ToString();
        }

        public void Forget(object key)
        {
            _cache.Remove(GenerateKey(key));
        }       

    }
}
