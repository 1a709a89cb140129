/*
 * Checks the object helpers: turning an object into a dictionary of its own declared properties
 * and back, adding to a dictionary only non-null values for new keys, and waiting on a task while
 * rethrowing its original exception.
 */
using RennoVik.SSO.Utils.Extensions;

namespace Tests;

public class ObjectHelperTests
{
    public class Base
    {
        public int Inherited { get; set; }
    }

    public class Person : Base
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    [Fact]
    public void Objects_turn_into_dictionaries_of_their_own_properties_and_back()
    {
        var values = new Person { Name = "Ann", Age = 30, Inherited = 1 }.AsDictionary();

        // Inherited is declared on Base, so it is left out and only Person's own properties
        // appear.
        Assert.Equal(new Dictionary<string, object> { ["Name"] = "Ann", ["Age"] = 30 }, values);
        var person = values.ToObject<Person>();
        // With no entry for Inherited, the rebuilt object keeps its default of 0.
        Assert.Equal(("Ann", 30, 0), (person.Name, person.Age, person.Inherited));
    }

    [Fact]
    public void AddIfNotNull_skips_nulls_and_keeps_existing_values()
    {
        var values = new Dictionary<string, string> { ["a"] = "1" };

        // An existing key is not overwritten.
        values.AddIfNotNull("a", "2");
        values.AddIfNotNull("b", null);
        values.AddIfNotNull("c", "3");

        Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["c"] = "3" }, values);
    }

    [Fact]
    public void Result_waits_and_rethrows_the_original_exception()
    {
        Assert.Equal(5, Task.FromResult(5).Result());
        // The original exception type comes through, not an AggregateException wrapper.
        Assert.Throws<InvalidOperationException>(() => Task.FromException(new InvalidOperationException()).Result());
    }
}
