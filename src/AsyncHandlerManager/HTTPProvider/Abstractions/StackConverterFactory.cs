/*
 * A System.Text.Json converter factory that accepts Stack<T> and any type deriving from it, then
 * builds StackConverter<TStack, TItem> by reflection for the exact type requested.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AsyncHandlerManager.HTTPProvider.Abstractions;


public class StackConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return GetStackItemType(typeToConvert) != null;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var itemType = GetStackItemType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(typeof(StackConverter<,>).MakeGenericType(typeToConvert, itemType));
    }

    private static Type? GetStackItemType(Type? type)
    {
        while (type != null)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Stack<>))
            {
                return type.GetGenericArguments()[0];
            }
            // Walks up the base types, so a class deriving from Stack<int> yields int; a type with
            // no Stack<> ancestor gives null, and then CanConvert returns false.
            type = type.BaseType;
        }
        return null;
    }
}
