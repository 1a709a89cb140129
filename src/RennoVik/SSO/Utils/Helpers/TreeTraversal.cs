/*
 * Lazy tree walks over any node type, given a function that lists a node's children.
 */
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.Helpers
{
    public static class TreeTraversal
    {
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this T head, System.Func<T, IEnumerable<T>> childrenFunc)
        {
            // Pre-order: each node comes first, then every child's whole subtree before the next
            // child.
            yield return head;
            foreach (var node in childrenFunc(head))
                foreach (var child in node
                        .AsDepthFirstEnumerable(childrenFunc))
                    yield return child;
        }

        public static IEnumerable<T> AsBreadthFirstEnumerable<T>(this T head, System.Func<T, IEnumerable<T>> childrenFunc)
        {
            // Works by re-enumerating its own output. For each node it yields, it yields that
            // node's children, so nodes come level by level.
            yield return head;
            var last = head;
            foreach (var node in head
                    .AsBreadthFirstEnumerable(childrenFunc))
            {
                foreach (var child in childrenFunc(node))
                {
                    yield return child;
                    last = child;
                }
                // Stops when the node being expanded is the newest yielded node and it added no
                // children.
                if (last.Equals(node)) yield break;
            }
        }
    }
}
