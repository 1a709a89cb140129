// Stand-in for the DevNet.Logger log search, which runs on Elasticsearch, and neither that
// library nor an Elasticsearch server is to be had here. It pages the entries that WriteLogger
// wrote, newest first, and does not evaluate the query or the sort.
using Nest;

namespace DevNet.Logger
{
    public static class ReadLogger
    {
        /// <summary>
        /// page is 1-based.
        /// </summary>
        public static LogDataResponse GetData(List<Func<QueryContainerDescriptor<object>, QueryContainer>> query, SortDescriptor<object> sort, int page, int pageSize)
        {
            lock (WriteLogger.Entries)
            {
                return new LogDataResponse
                {
                    Total = WriteLogger.Entries.Count,
                    Data = Enumerable.Reverse(WriteLogger.Entries).Skip((page - 1) * pageSize).Take(pageSize).ToList()
                };
            }
        }
    }
}
