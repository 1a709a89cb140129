/*
 * Checks JSON round trips of async request payloads and of Stack subclasses through the converter
 * factory. Also checks that a response succeeds only while its error list is empty.
 */
using AsyncHandlerManager.HTTPProvider.Abstractions;
using System.Text.Json;

namespace Tests;

public class AsyncPayloadTests
{
    /// <summary>
    /// A class derived from Stack shows that the factory handles derived stack types, not only
    /// Stack&lt;T&gt; itself.
    /// </summary>
    public class CallbackStack : Stack<int> { }

    [Fact]
    public void ToJson_and_FromJson_keep_the_data_and_the_callback_order()
    {
        var request = new AsyncRequestData<string> { RequestId = "r1", Data = "hello" };
        request.AsyncCallbacks.Push(new AsyncCallbackData { CallbackType = CallbackType.Url, Value = "first" });
        request.AsyncCallbacks.Push(new AsyncCallbackData { CallbackType = CallbackType.Url, Value = "second" });

        var copy = request.FromJson<AsyncRequestData<string>>(request.ToJson());

        Assert.Equal(("r1", "hello"), (copy.RequestId, copy.Data));
        // "first" and then "second" were pushed, and the copy enumerates "second" then "first".
        // The round trip keeps the pop order instead of reversing it.
        Assert.Equal(new[] { "second", "first" }, copy.AsyncCallbacks.Select(c => c.Value));
    }

    [Fact]
    public void The_factory_converts_stack_subclasses_in_order()
    {
        var options = new JsonSerializerOptions { Converters = { new StackConverterFactory() } };
        var stack = new CallbackStack();
        stack.Push(1);
        stack.Push(2);

        var json = JsonSerializer.Serialize(stack, options);
        var copy = JsonSerializer.Deserialize<CallbackStack>(json, options);

        // The top of the stack is written first: pushing 1 then 2 gives [2,1].
        Assert.Equal("[2,1]", json);
        Assert.Equal(new[] { 2, 1 }, copy);
        // JSON null gives a null stack, not an empty one.
        Assert.Null(JsonSerializer.Deserialize<CallbackStack>("null", options));
    }

    [Fact]
    public void A_response_succeeds_only_without_errors()
    {
        var response = new AsyncResponseData<int>();
        Assert.True(response.Success);
        response.Errors.Add("failed");
        Assert.False(response.Success);
    }
}
