/*
 * Declares asynchronous publishing of data to an endpoint, either as an AsyncObject payload or a
 * raw string, with an optional name and a retry count defaulting to one.
 */
using AsyncHandlerManager.HTTPProvider.Abstractions;

namespace AsyncHandlerManager.HTTPProvider.Interfaces
{
    public interface IAsyncHttpPublisher
    {
        Task<bool> Publish<TData>(string name, string endpoint, TData requestData, int retryCount = 1) where TData : AsyncObject;
        Task<bool> Publish<TData>(string endpoint, TData requestData, int retryCount = 1) where TData : AsyncObject;
        Task<bool> Publish(string name, string endpoint, string requestData, int retryCount = 1);
    }
}
