/*
 * Covers display-order updates on DisplayOrderModel lists, one-based paging for lists and queries,
 * depth-first and breadth-first walks of a tree, and the enum helpers that list names and build
 * option pairs.
 */
using RennoVik.SSO.Configuration.Enums;
using RennoVik.SSO.Data.Abstracts;
using RennoVik.SSO.Utils.EnumExtenions;
using RennoVik.SSO.Utils.Extensions;
using RennoVik.SSO.Utils.Helpers;

namespace Tests;

public class OrderingTests
{
    public class Item : DisplayOrderModel
    {
        public string Name { get; set; }
    }

    public record Node(int Value, params Node[] Children);

    /// <summary>
    /// Items A to D get Ids 1 to 4 and DisplayOrder 0 to 3.
    /// </summary>
    private static List<Item> Items() =>
        "ABCD".Select((c, i) => new Item { Id = i + 1, Name = c.ToString(), DisplayOrder = i }).ToList();

    /// <summary>
    /// Reads the names back in DisplayOrder, so the string shows the resulting order.
    /// </summary>
    private static string Names(IEnumerable<Item> items) => string.Concat(items.OrderBy(i => i.DisplayOrder).Select(i => i.Name));

    [Fact]
    public void Update_moves_an_item_after_a_later_parent_or_before_an_earlier_one()
    {
        var items = Items();
        // A (order 0) is placed relative to C (order 2). Being earlier, it goes after C: BCAD.
        DisplayOrder.Update(items, items[2], items[0]);
        Assert.Equal("BCAD", Names(items));

        items = Items();
        // D (order 3) is placed relative to B (order 1). Being later, it goes before B: ADBC.
        var updated = DisplayOrder.Update(items, items[1], items[3]);
        Assert.Equal("ADBC", Names(items));
        Assert.Equal("D", updated.Last().Name);
    }

    [Fact]
    public void Page_is_one_based_for_lists_and_queries()
    {
        var numbers = Enumerable.Range(1, 10);

        // Page 2 of size 3 skips 3 items and gives 4, 5, 6.
        Assert.Equal(new[] { 4, 5, 6 }, numbers.Page(2, 3));
        // On a query, page 4 of size 3 skips 9 items and leaves only 10.
        Assert.Equal(new[] { 10 }, numbers.AsQueryable().Page(4, 3));
    }

    [Fact]
    public void Trees_are_walked_depth_first_and_breadth_first()
    {
        var tree = new Node(1, new Node(2, new Node(4)), new Node(3, new Node(5)));

        // Depth-first finishes the subtree of 2 before visiting 3.
        Assert.Equal(new[] { 1, 2, 4, 3, 5 }, tree.AsDepthFirstEnumerable(n => n.Children).Select(n => n.Value));
        // Breadth-first visits 2 and 3 before their children 4 and 5.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, tree.AsBreadthFirstEnumerable(n => n.Children).Select(n => n.Value));
    }

    [Fact]
    public void Enum_helpers_list_names_and_option_pairs()
    {
        Assert.Equal(new[] { "Info", "Proc", "Warn", "Verbose", "Error" }, EnumHelper.IterateEnumValues<ErrorMarkerEnum>());

        // Only two MultipleSelectionsEnum members qualify. Each value is a "TR_" label and each
        // key is the member's byte value.
        var pairs = new List<KeyValuePair<byte?, string>>().GenerateEnumKeyValuePairByCondition<MultipleSelectionsEnum>();
        Assert.Equal(new[] { "TR_VERTICAL", "TR_HORIZONTAL" }, pairs.Select(p => p.Value));
        Assert.Equal((byte?)MultipleSelectionsEnum.Vertical, pairs[0].Key);
        // No Grade member qualifies, so the list stays empty.
        Assert.Empty(new List<KeyValuePair<byte?, string>>().GenerateEnumKeyValuePairByCondition<Grade>());
    }
}
