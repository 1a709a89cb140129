// Stand-in for the Enyim.Caching memcached client, which no NuGet registry here serves: only the
// members the project calls, written from its callers.
namespace Enyim.Caching
{
    public interface IMemcachedClient
    {
        /// <summary>
        /// Stores the value under key for the given seconds, whether or not the key exists.
        /// </summary>
        bool Set(string key, object value, int seconds);

        /// <summary>
        /// Stores the value only when key is absent; false when it is already there.
        /// </summary>
        bool Add(string key, object value, int seconds);

        /// <summary>
        /// False when key was not there.
        /// </summary>
        bool Remove(string key);
    }
}
