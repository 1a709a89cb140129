/*
 * Generic request envelope that pairs a payload with request and device ids and a stack of
 * callbacks, and serializes that stack through StackConverter.
 */
using System.Text.Json.Serialization;

namespace AsyncHandlerManager.HTTPProvider.Abstractions;
public class AsyncRequestData<T> : AsyncObject
{
    public string RequestId { get; set; }
    public string DeviceId { get; set; }
    public T Data { get; set; }

    [JsonConverter(typeof(StackConverter<AsyncCallbackData>))]
    public Stack<AsyncCallbackData> AsyncCallbacks { get; set; } = new();


}
