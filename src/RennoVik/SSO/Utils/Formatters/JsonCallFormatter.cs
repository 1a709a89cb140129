/*
 * ICallFormatter that converts values to and from JSON with Newtonsoft, using the settings given
 * at construction.
 */
using RennoVik.SSO.Utils.Abstractions;
using Newtonsoft.Json;

namespace RennoVik.SSO.Utils.Formatters
{
    public class JsonCallFormatter : ICallFormatter
    {
        /// <summary>
        /// Null after the parameterless constructor; Newtonsoft then uses its default settings.
        /// </summary>
        readonly JsonSerializerSettings settings;

        public JsonCallFormatter()
        { }

        public JsonCallFormatter(JsonSerializerSettings settings)
        {
            this.settings = settings;
        }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public string Serialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public T Deserialize<T>(string obj)
        {
            return JsonConvert.DeserializeObject<T>(obj, settings);
        }
    }
}
