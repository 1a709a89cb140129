/*
 * Extension methods on IMemoryCache that build entity cache keys from a type name, an id and an
 * optional language id. They store entities under those keys with a 15-minute absolute expiry and
 * skip null entities.
 */
using Microsoft.Extensions.Caching.Memory;
using System;
using System.ComponentModel.DataAnnotations;

namespace RennoVik.SSO.Utils.CacheHelpers
{
    public static class CacheHelpersExtension
    {
        public static void AddOrUpdateEntityToCache<TEntity>(this IMemoryCache _memoryCache, TEntity entity)
        {
            if (entity != null)
            {
                var cacheKey = _memoryCache.GetCacheKey(entity);
                _memoryCache.Set(cacheKey, entity, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(15)));
            }
        }

        public static void AddOrUpdateEntityToCache<TEntity>(this IMemoryCache _memoryCache, string key, TEntity entity)
        {
            if (entity != null)
            {
                _memoryCache.Set(key, entity, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(15)));
            }
        }

        public static string GetCacheKey<TEntity>(this IMemoryCache _memoryCache, object id, int? languageId = null)
        {
            // For type Foo.Bar, id 5 and language 2 this gives "Foo.Bar5_2"; a null id with no
            // language gives just "Foo.Bar".
            return typeof(TEntity).ToString() + ((id != null) ? id.ToString() : null) + ((languageId != null) ? "_" + languageId.ToString() : string.Empty);
        }

        public static string GetCacheKey<TEntity>(this IMemoryCache _memoryCache, TEntity obj)
        {
            // Reads Id and LanguageId by reflection on the runtime type, and a missing property
            // counts as null; the prefix still comes from TEntity.
            var id = obj.GetType().GetProperty("Id")?.GetValue(obj);
            var languageId = obj.GetType().GetProperty("LanguageId")?.GetValue(obj);
            // With no Id, the LanguageId becomes the id, so an object with only LanguageId 2 is
            // keyed "Foo.Bar2", not "Foo.Bar_2".
            if (id == null && languageId != null)
            {
                id = languageId;
                languageId = null;
            }
            return typeof(TEntity).ToString() + ((id != null) ? id.ToString() : null) + ((languageId != null) ? "_" + languageId.ToString() : "");
        }

        public static string GetCacheKey(this IMemoryCache _memoryCache, Type objType, object id, int? languageId = null)
        {
            if (id == null && languageId != null)
            {
                id = languageId;
                languageId = null;
            }
            return objType.ToString() + id?.ToString() + ((languageId != null) ? "_" + languageId.ToString() : "");
        }
    }
}
