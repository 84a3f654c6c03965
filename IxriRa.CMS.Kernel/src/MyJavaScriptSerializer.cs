/*
 * Serializes any object to a JSON string with Json.NET, leaving out properties whose value is
 * null.
 */
using Newtonsoft.Json;

namespace IxriRa.CMS.Kernel.Common
{
    public class MyJavaScriptSerializer
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
