/*
 * Copies values between an object's public properties and a string-keyed dictionary using
 * reflection, in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class ObjectExtensions
{
    public static T ToObject<T>(this IDictionary<string, object> source) where T : class, new()
    {
        var someObject = new T();
        var someObjectType = someObject.GetType();

        foreach (var item in source)
        {
            // Each key must name a public property exactly. An unknown key makes GetProperty
            // return null, and this line then throws.
            someObjectType.GetProperty(item.Key).SetValue(someObject, item.Value, null);
        }

        return someObject;
    }

    public static IDictionary<string, object> AsDictionary(
        this object source,
        BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
    {
        // By default, only public instance properties declared on the runtime type itself are
        // included. Inherited ones are not.
        return source.GetType().GetProperties(bindingAttr).ToDictionary
        (
            propInfo => propInfo.Name,
            propInfo => propInfo.GetValue(source, null)
        );

    }
}
