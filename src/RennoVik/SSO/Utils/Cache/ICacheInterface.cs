/*
 * Gets a cache entry by key, using an allocator that builds the value from the key, or forgets the
 * key.
 */
using System;

namespace RennoVik.SSO.Utils.Cache
{
	public interface ICacheInterface<T> where T : ICachable
	{
		ICacheItem<T> Get(object key, Func<object, T> allocator);
		
		void Forget(object key);
	}
}
