using Newtonsoft.Json;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// Deep copies of models and lists of models, so that a screen can edit a copy and leave the
    /// caller's instance untouched.
    /// </summary>
    public static class CloneExtensions
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            // Keeps the runtime type of items declared as a base type.
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// Returns a deep copy made by a JSON round trip: every public read/write property is copied,
        /// state not exposed that way (and properties marked JsonIgnore) is not. Null gives null.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
            {
                return default;
            }

            string json = JsonConvert.SerializeObject(source, typeof(T), Settings);
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
