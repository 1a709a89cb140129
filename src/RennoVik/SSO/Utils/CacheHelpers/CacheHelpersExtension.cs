using Microsoft.Extensions.Caching.Memory;
using System;
using System.ComponentModel.DataAnnotations;

namespace RennoVik.SSO.Utils.CacheHelpers
{
    public static class CacheHelpersExtension
    {
        /// <summary>
        /// Stores under the key built from the entity's Id and LanguageId, with an absolute
        /// 15-minute expiry. Null entities are ignored.
        /// </summary>
        public static void AddOrUpdateEntityToCache<TEntity>(this IMemoryCache _memoryCache, TEntity entity)
        {
            if (entity != null)
            {
                var chacheKey = _memoryCache.GetCacheKey(entity);
                _memoryCache.Set(chacheKey, entity, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(15)));
            }
        }

        public static void AddOrUpdateEntityToCache<TEntity>(this IMemoryCache _memoryCache, string key, TEntity entity)
        {
            if (entity != null)
            {
                var chacheKey = key;
                _memoryCache.Set(chacheKey, entity, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(15)));
            }
        }

        /// <summary>
        /// The key is the type name, the id and an optional "_languageId", e.g. id 42 and language
        /// 1 give "Ns.Product42_1". A null id adds nothing.
        /// </summary>
        public static string GetCacheKey<TEntity>(this IMemoryCache _memoryCache, object id, int? languageId = null)
        {
            return typeof(TEntity).ToString() + ((id != null) ? id.ToString() : null) + ((languageId != null) ? "_" + languageId.ToString() : string.Empty);
        }

        public static string GetCacheKey<TEntity>(this IMemoryCache _memoryCache, TEntity obj)
        {
            // Reflection runs on the runtime type, and a missing Id or LanguageId property reads
            // as null.
            var id = obj.GetType().GetProperty("Id")?.GetValue(obj);
            var languageId = obj.GetType().GetProperty("LanguageId")?.GetValue(obj);
            // With no Id, LanguageId moves into the id slot, so the key still ends with a value.
            if (id == null && languageId != null)
            {
                id = languageId;
                languageId = null;
            }
            return typeof(TEntity).ToString() + ((id != null) ? id.ToString() : null) + ((languageId != null) ? "_" + languageId.ToString() : "");
        }

        /// <summary>
        /// Same key shape, with the type passed in; e.g. a null id and languageId 3 give "Ns.X3".
        /// </summary>
        public static string GetCacheKey(this IMemoryCache _memoryCache, Type objType, object id, int? languageId = null)
        {
            var id1 = id;
            var languageId1 = languageId;
            if (id1 == null && languageId1 != null)
            {
                id1 = languageId1;
                languageId1 = null;
            }
            return objType.ToString() + id1?.ToString() + ((languageId1 != null) ? "_" + languageId1.ToString() : "");
        }
    }
}
