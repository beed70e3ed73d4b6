/*
 * Shape for JSON whose "data" array fills DataItems, while every other top-level property is kept
 * in the private extension dictionary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Xamarin.Messaging.Tasks
{
    public class DataSet
    {
        [JsonProperty("data")]
        public IEnumerable<DataItem> DataItems { get; set; }

        [JsonExtensionData]
        private IDictionary<string, JToken> JsonData;
    }
}
