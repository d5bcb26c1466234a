// Stand-in for the Unity engine (UnityEngine): JsonUtility.ToJson, written with Newtonsoft.Json under
// Unity's rules: public and [SerializeField] fields only (no properties), not [NonSerialized] ones,
// base class fields first, enums as numbers.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsContractResolver()
        };

        /// <summary>
        /// Unity also has ToJson(obj, prettyPrint) and FromJson, which this stub lacks.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            // Unlike Unity, nested classes without [Serializable] and Dictionary fields are
            // written here too.
            return JsonConvert.SerializeObject(obj, settings);
        }

        private sealed class FieldsContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    var declared = new List<MemberInfo>();
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly)
                        {
                            declared.Add(field);
                        }
                    }
                    members.InsertRange(0, declared);
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                return property;
            }
        }
    }
}
