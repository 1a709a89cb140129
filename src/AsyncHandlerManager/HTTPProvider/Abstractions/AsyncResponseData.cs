/*
 * Response envelope whose Success is derived rather than stored: it is true exactly when Errors is
 * empty.
 */
namespace AsyncHandlerManager.HTTPProvider.Abstractions;

public class AsyncResponseData<T> : AsyncObject
{
    public T Data { get; set; }
    public bool Success => this.Errors.Count == 0;
    public List<string> Errors { get; set; } = new();
}
