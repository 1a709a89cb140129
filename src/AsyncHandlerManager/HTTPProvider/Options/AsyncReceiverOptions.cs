/*
 * Holds a key and a scope that AsyncReceiver matches against each request's X-API-KEY header.
 */
namespace AsyncHandlerManager.HTTPProvider.Options;
public class AsyncReceiverOptions
{
    public string Key { get; set; }
    public string Scope { get; set; }
}
