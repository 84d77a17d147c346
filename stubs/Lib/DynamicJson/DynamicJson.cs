// Stands in for Codeplex.Data.DynamicJson (not served), handing the JSON work to Newtonsoft.Json.
// Parse gives a dynamic view of a JSON text: objects and arrays as DynamicJson, numbers as double,
// strings, bools and null as themselves; `d.name` reads a member (a missing one throws), `d.name()`
// tells whether the member is there, `d[0]`/`d["name"]` index, foreach and casts to IEnumerable or
// object[] walk an array (an object gives its members as key/value pairs), other casts deserialize,
// and ToString() gives the JSON text. Serialize writes the public properties of an object as JSON.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new PropertiesOnly() };

        readonly JContainer json;

        DynamicJson(JContainer json) { this.json = json; }

        public static dynamic Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return ToValue(JToken.ReadFrom(reader));
        }

        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj, Settings);

        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array:
                    return new DynamicJson((JContainer)token);
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.ToObject<double>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        bool TryMember(string name, out object result)
        {
            var token = (json as JObject)?.Property(name)?.Value;
            result = token == null ? null : ToValue(token);
            return token != null;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result) => TryMember(binder.Name, out result);

        // d.name() asks whether the member is there.
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = args.Length == 0 ? (object)TryMember(binder.Name, out _) : null;
            return args.Length == 0;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = null;
            if (indexes.Length != 1) return false;
            if (json is JArray array && indexes[0] is int index)
            {
                if (index < 0 || index >= array.Count) return false;
                result = ToValue(array[index]);
                return true;
            }
            return indexes[0] is string name && TryMember(name, out result);
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type == typeof(IEnumerable) || binder.Type == typeof(object[]))
            {
                var items = json is JArray array
                    ? array.Select(ToValue)
                    : ((JObject)json).Properties().Select(p => (object)new KeyValuePair<string, object>(p.Name, ToValue(p.Value)));
                result = binder.Type == typeof(object[]) ? items.ToArray() : (object)items.ToList();
                return true;
            }
            result = json.ToObject(binder.Type);
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() =>
            (json as JObject)?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>();

        public override string ToString() => json.ToString(Formatting.None);

        // DynamicJson writes the public properties of an object, not its fields.
        class PropertiesOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                base.GetSerializableMembers(objectType).Where(m => m is PropertyInfo).ToList();
        }
    }
}
