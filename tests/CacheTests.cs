/*
 * Tests MemoryRepository: it allocates once per key until the item is forgotten, it throws on a
 * null allocation, and it blocks a second holder of the same key. Also tests the type, id and
 * language format of the cache keys.
 */
using Microsoft.Extensions.Caching.Memory;
using RennoVik.SSO.Utils.Cache;
using RennoVik.SSO.Utils.CacheHelpers;
using RennoVik.SSO.Utils.Exceptions;

namespace Tests;

public class CacheTests
{
    /// <summary>
    /// Store counts its calls, so the test can see whether a later Get returns the same instance.
    /// </summary>
    public class Counter : ICachable
    {
        public int Stored { get; private set; }
        public bool IsCacheValid => true;
        public void Store() => Stored++;
    }

    public class Product
    {
        public int? Id { get; set; }
        public int? LanguageId { get; set; }
    }

    [Fact]
    public void MemoryRepository_allocates_once_until_the_item_is_forgotten()
    {
        var repository = new MemoryRepository<Counter>();
        var allocations = 0;
        // Counts allocator calls, which shows when the repository makes a new item instead of
        // reusing one.
        Func<object, Counter> allocate = key => { allocations++; return new Counter(); };

        using (var item = repository.Get(1, allocate))
        {
            item.Store();
            Assert.Equal(1, item.Item.Stored);
        }
        using (var item = repository.Get(1, allocate))
        {
            // The second Get reuses the first item: there is still one allocation, and the item
            // keeps its Stored count of 1.
            Assert.Equal((1, 1), (allocations, item.Item.Stored));
            // Forgetting through the item makes the next Get allocate again (the second
            // allocation). Forget(1) by key then makes the last Get the third allocation.
            item.Forget();
        }
        using (repository.Get(1, allocate)) { }
        repository.Forget(1);
        using (repository.Get(1, allocate)) { }

        Assert.Equal(3, allocations);
    }

    [Fact]
    public void A_failed_allocation_throws_and_frees_the_key_for_good()
    {
        var repository = new MemoryRepository<Counter>();

        // An allocator that returns null makes Get throw CoreException.
        Assert.Throws<CoreException>(() => repository.Get("k", key => null));
        var holder = repository.Get("k", key => new Counter());
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // While holder is not disposed, a Get for the same key on another thread blocks: it is
        // still waiting after 300 ms and completes only after Dispose.
        var next = Task.Run(() => repository.Get("k", key => new Counter()));
        Assert.False(next.Wait(300));
        holder.Dispose();
        using var item = next.Result;
        Assert.NotNull(item.Item);
    }

    [Fact]
    public void Cache_keys_are_the_type_the_id_and_the_language()
    {
        var cache = new MemoryCache(new MemoryCacheOptions());
        var product = new Product { Id = 42, LanguageId = 1 };

        cache.AddOrUpdateEntityToCache(product);
        cache.AddOrUpdateEntityToCache("product-of-the-day", product);

        // The key is the full type name, then the id, an underscore and the language:
        // "Tests.CacheTests+Product" + "42" + "_1".
        Assert.Equal("Tests.CacheTests+Product42_1", cache.GetCacheKey<Product>(42, 1));
        Assert.Same(product, cache.Get(cache.GetCacheKey<Product>(42, 1)));
        Assert.Same(product, cache.Get("product-of-the-day"));
        // With a null Id, both the id and the underscore are left out, which gives "...Product3".
        Assert.Equal("Tests.CacheTests+Product3", cache.GetCacheKey(new Product { LanguageId = 3 }));
        Assert.Equal("Tests.CacheTests+Product3", cache.GetCacheKey(typeof(Product), null, 3));
    }
}
