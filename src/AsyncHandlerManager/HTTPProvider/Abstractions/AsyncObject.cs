/*
 * Base class that turns payloads into JSON and back with System.Text.Json, serializing by the
 * runtime type so that properties of derived classes are included.
 */
using System.Text.Json;

namespace AsyncHandlerManager.HTTPProvider.Abstractions;

public abstract class AsyncObject
{
    public string ToJson()
    {
        return JsonSerializer.Serialize(this, GetType());
    }

    public T? FromJson<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json);
    }
}
