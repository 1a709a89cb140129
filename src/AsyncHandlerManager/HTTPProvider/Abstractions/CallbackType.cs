/*
 * Defines three integer-backed callback delivery kinds, URL, Firebase and SignalR, numbered 1 to
 * 3.
 */
namespace AsyncHandlerManager.HTTPProvider.Abstractions
{
    public enum CallbackType : int
    {
        Url = 1,
        Firebase = 2,
        SignalR = 3
    }
}
