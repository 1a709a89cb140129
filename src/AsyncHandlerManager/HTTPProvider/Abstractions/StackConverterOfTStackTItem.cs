/*
 * Converts stacks to and from JSON arrays while keeping their order. Write emits items top first,
 * in the order that stack enumeration yields them. Read pushes them back from last to first, so
 * the first array element ends up on top again.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AsyncHandlerManager.HTTPProvider.Abstractions
{
    public class StackConverter<TStack, TItem> : JsonConverter<TStack> where TStack : Stack<TItem>, new()
    {
        public override TStack Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            List<TItem>? content = JsonSerializer.Deserialize<List<TItem>>(ref reader, options);
            // A JSON null returns default, which is null for the stack type.
            if (content == null) return default;
             
            TStack stack = typeToConvert == typeof(Stack<TItem>) ? (TStack)(object) new Stack<TItem>(content.Count) : new TStack();
            // Example: reading [3,2,1] pushes 1, then 2, then 3, leaving 3 on top as it was before
            // writing.
            for (int index = content.Count - 1; index >= 0; index--)
            {
                stack.Push(content[index]);
            }
            return stack;
        }

        public override void Write(Utf8JsonWriter writer, TStack value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (TItem obj in value)
                JsonSerializer.Serialize(writer, obj, options);
            writer.WriteEndArray();
        }
    }
}
