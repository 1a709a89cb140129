/*
 * Plain-text ICallFormatter: serializing calls ToString and deserializing uses Convert.ChangeType,
 * so the target types must be IConvertible, such as int.
 */
using RennoVik.SSO.Utils.Abstractions;
using System;

namespace RennoVik.SSO.Utils.Formatters
{
    public class StringFormatter : ICallFormatter
    {
        public T Deserialize<T>(string obj)
        {
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        public string Serialize(object obj)
        {
            return obj.ToString();
        }

        public string Serialize<T>(T obj)
        {
            return obj.ToString();
        }
    }
}
