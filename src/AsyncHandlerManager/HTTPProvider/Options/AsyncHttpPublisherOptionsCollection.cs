/*
 * Internal list of publisher options filled by the builder; AsyncHttpPublisher looks entries up by
 * Name with First, so the first match wins.
 */
namespace AsyncHandlerManager.HTTPProvider.Options;
internal class AsyncHttpPublisherOptionsCollection
{
    internal List<AsyncHttpPublisherOption> Collection = new List<AsyncHttpPublisherOption>();

    internal void Add(AsyncHttpPublisherOption option)
    {
        this.Collection.Add(option);
    }

    internal void AddRange(IEnumerable<AsyncHttpPublisherOption> options)
    {
        this.Collection.AddRange(options);
    }
}
