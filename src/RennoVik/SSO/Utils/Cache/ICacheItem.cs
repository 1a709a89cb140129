/*
 * A disposable handle to a cached value that can store or forget it.
 */
using System;

namespace RennoVik.SSO.Utils.Cache
{
	public interface ICacheItem<T> : IDisposable where T : ICachable
	{
		T Item { get; }
		void Forget();
		void Store();
	}
}
