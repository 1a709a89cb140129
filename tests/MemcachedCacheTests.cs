using Enyim.Caching;
using RennoVik.SSO.Utils.Cache;

namespace Tests;

public class MemcachedCacheTests
{
    public class Profile : ICachable
    {
        public string Name { get; set; }
        public bool IsCacheValid => true;
        public void Store() { }
    }

    [Fact]
    public void Get_stores_the_item_under_a_lock_that_Dispose_releases_and_Forget_removes_it()
    {
        var client = new MemcachedClient("127.0.0.1", 11211);
        var cache = new MemcachedCache1<Profile>(client);
        var key = Guid.NewGuid().ToString("N");

        using (var item = cache.Get(key, k => new Profile { Name = "p" }))
        {
            Assert.Equal("p", item.Item.Name);
            // Both the item and its lock key exist while the handle is open.
            Assert.False(client.Add($"Profile_{key}", "other", 60));
            Assert.False(client.Add($"Profile_{key}_lock", "", 60));
        }
        // After Dispose the lock key can be added again, so it was released. The 1-second expiry
        // keeps it from lingering.
        Assert.True(client.Add($"Profile_{key}_lock", "", 1));

        cache.Forget(key);
        // Remove returns false because Forget already deleted the item.
        Assert.False(client.Remove($"Profile_{key}"));
    }
}
