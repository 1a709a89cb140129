/*
 * Marks a cacheable value that reports whether it is still valid and can store itself.
 */
namespace RennoVik.SSO.Utils.Cache
{
	public interface ICachable
	{
		bool IsCacheValid { get; }
		void Store();
	}
}
