/*
 * Pages are 1-based: page 3 with pageSize 20 skips 40 items and takes the next 20. The IQueryable
 * overload keeps paging inside the query provider.
 */
using System.Collections.Generic;
using System.Linq;

namespace RennoVik.SSO.Utils.Helpers
{
    public static class PagingExtensions
    {
        public static IQueryable<TSource> Page<TSource>(this IQueryable<TSource> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }

        public static IEnumerable<TSource> Page<TSource>(this IEnumerable<TSource> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }
    }
}
