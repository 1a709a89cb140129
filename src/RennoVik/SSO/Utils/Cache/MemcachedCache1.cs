/*
 * Memcached-backed cache for T whose keys are prefixed with T's type name. Get wraps each key in a
 * locked MemcacheItem that the caller must dispose, and Forget removes the stored entry.
 */
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Exceptions.Extensions;
using Enyim.Caching;
using System;
using System.Collections.Concurrent;

namespace RennoVik.SSO.Utils.Cache
{
    public class MemcachedCache1<T> : ICacheInterface<T> where T : ICachable
    {
        private readonly IMemcachedClient Cache;

        private readonly string _keyName;
        private readonly int _cacheLifetime = 900;

        public MemcachedCache1(IMemcachedClient mc)
        {
            _keyName = typeof(T).Name;
            Cache = mc;          
        }

        public ICacheItem<T> Get(object key, Func<object, T> allocator)
        {
            return new MemcacheItem<T>(GenerateKey(key), Cache, allocator, _cacheLifetime);
        }

        protected string GenerateKey(object val)
        {
            // For example, a type named User with key 42 gives "User_42", and a null key gives
            // "User_".
            return _keyName + "_" + val?.ToString();
        }

        public void Forget(object key)
        {
            Cache.Remove(GenerateKey(key));
        }
    }
}
