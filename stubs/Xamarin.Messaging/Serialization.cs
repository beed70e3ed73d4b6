// Stand-in for the build host's messaging library: task input and output serialization with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Messaging.Build.Serialization
{
    public interface ITaskSerializer
    {
        string SerializeInputs(Task task);
        object Deserialize(string json, Type taskType);
    }

    /// <summary>
    /// A task travels as a JSON object of its own settable properties (those of the MSBuild base
    /// classes stay behind); items keep their ItemSpec and custom metadata.
    /// </summary>
    public class TaskSerializer : ITaskSerializer
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new TaskItemConverter() } });

        public string SerializeInputs(Task task) => Serialize(task, property => true);

        internal static string SerializeOutputs(object task) => Serialize(task, property => property.IsDefined(typeof(OutputAttribute)));

        public object Deserialize(string json, Type taskType)
        {
            var task = Activator.CreateInstance(taskType);
            foreach (var value in JObject.Parse(json).Properties())
            {
                var property = taskType.GetProperty(value.Name);
                property.SetValue(task, value.Value.ToObject(property.PropertyType, serializer));
            }
            return task;
        }

        static string Serialize(object task, Func<PropertyInfo, bool> include)
        {
            var json = new JObject();
            foreach (var property in task.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.DeclaringType.Assembly != typeof(Task).Assembly && include(p)))
            {
                var value = property.GetValue(task);
                if (value != null)
                    json[property.Name] = JToken.FromObject(value, serializer);
            }
            return json.ToString(Formatting.None);
        }

        class TaskItemConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(ITaskItem).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var item = (ITaskItem)value;
                var metadata = new JObject();
                foreach (DictionaryEntry entry in item.CloneCustomMetadata())
                    metadata[(string)entry.Key] = (string)entry.Value;
                new JObject { ["ItemSpec"] = item.ItemSpec, ["Metadata"] = metadata }.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var json = JObject.Load(reader);
                var metadata = json["Metadata"].ToObject<Dictionary<string, string>>();
                return new TaskItem((string)json["ItemSpec"], metadata);
            }
        }
    }
}
