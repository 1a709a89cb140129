/*
 * Closes the two-parameter StackConverter over Stack<TItem>, so an attribute needs only the item
 * type.
 */
namespace AsyncHandlerManager.HTTPProvider.Abstractions;
public class StackConverter<TItem> : StackConverter<Stack<TItem>, TItem>
{
}
