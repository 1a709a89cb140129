/*
 * Gives three ways to handle an excluded item: remove it, replace it or skip it.
 */
namespace LoggingMiddleware.Enums
{
    public enum ExcludeAction
    {
        Remove,
        Replace,
        Skip
    }
}
