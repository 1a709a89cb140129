/*
 * Holds one callback entry: its type, a string value, and a result that defaults to Successed.
 */
namespace AsyncHandlerManager.HTTPProvider.Abstractions;

public class AsyncCallbackData
{
    public CallbackType CallbackType { get; set; }
    public string Value { get; set; }
    public CallbackResultType CallbackResultType { get; set; } = CallbackResultType.Successed;
}
