namespace RennoVik.SSO.Utils.Abstractions;

public interface ICallFormatter
{
    /// <summary>
    /// Serializes the object. If exists, a custom class first serializes the object.
    /// </summary>
    /// <param name="obj">Object to be serialized</param>
    /// <returns></returns>
    public string Serialize(object obj);

    /// <summary>
    /// Generic counterpart of Serialize(object); both should give the same JSON for one value so
    /// Deserialize reads either.
    /// </summary>
    public string Serialize<T>(T obj);

    /// <summary>
    /// Deserializes an object. If exists, a custom class first serializes the object.
    /// </summary>
    /// <typeparam name="T">Type of the object</typeparam>
    /// <param name="obj">JSON payload</param>
    /// <returns></returns>
    T Deserialize<T>(string obj);
}
