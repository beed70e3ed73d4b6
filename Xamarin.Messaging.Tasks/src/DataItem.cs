/*
 * One entry of a data set's "data" array: the file it names and its universal type identifier,
 * with every other property of the entry kept so the item round-trips through JSON unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Xamarin.Messaging.Tasks
{
    public class DataItem
    {
        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("universal-type-identifier")]
        public string UniversalTypeIdentifier { get; set; }

        [JsonExtensionData]
        IDictionary<string, JToken> JsonData;
    }
}
