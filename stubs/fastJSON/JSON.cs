// Stand-in for fastJSON (an outside JSON library, 2.x): ToJSON hands the object on to Newtonsoft.Json,
// which writes its public fields and properties.
using Newtonsoft.Json;

namespace fastJSON
{
    public static class JSON
    {
        public static string ToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
