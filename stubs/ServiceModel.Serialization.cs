// Stand-in for the service host's serialisation (VALNEVIK.Huxley.ServiceModel.Serialization): JSON through Json.NET.
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.ServiceModel.Serialization
{
    public class JsonSerializer
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
