/*
 * Describes one named HTTP target (client name, URL, API key, and whether endpoints are absolute)
 * and a fluent builder that collects these targets; AddAsyncHttpPublisher calls Build and
 * registers a named HttpClient for each collected option.
 */
namespace AsyncHandlerManager.HTTPProvider.Options;
public class AsyncHttpPublisherOption
{
    public string Name { get; set; }
    public string Url { get; set; }
    public string Key { get; set; }
    public bool HasAbsUriAddress { get; set; }
}

public class AsyncHttpPublisherOptionsBuilder
{
    private readonly AsyncHttpPublisherOptionsCollection options = new AsyncHttpPublisherOptionsCollection();

    public AsyncHttpPublisherOptionsBuilder AddConfiguration(Action<AsyncHttpPublisherOption> optionAction)
    {
        AsyncHttpPublisherOption option = new AsyncHttpPublisherOption();

        optionAction?.Invoke(option);

        this.options.Add(option);

        return this;
    }

    /// <summary>
    /// Returns the builder's own collection, so options added later through this builder also
    /// appear in it.
    /// </summary>
    internal AsyncHttpPublisherOptionsCollection Build() => this.options;
}
