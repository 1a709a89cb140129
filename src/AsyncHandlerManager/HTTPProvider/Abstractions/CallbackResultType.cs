/*
 * Defines two integer-backed callback outcomes: success is 1 and failure is 2.
 */
namespace AsyncHandlerManager.HTTPProvider.Abstractions
{
    public enum CallbackResultType : int
    {
        Successed = 1,
        Failed = 2
    }
}
