using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace zalreTec
{
    /// <summary>
    /// Renames or leaves out properties of a given declaring type, by their JSON names.
    /// </summary>
    public class PropertyRenameAndIgnoreSerializerContractResolver : DefaultContractResolver
    {
        private readonly Dictionary<Type, HashSet<string>> ignores = new Dictionary<Type, HashSet<string>>();
        private readonly Dictionary<Type, Dictionary<string, string>> renames = new Dictionary<Type, Dictionary<string, string>>();

        public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!ignores.ContainsKey(type))
                ignores[type] = new HashSet<string>();

            foreach (string name in jsonPropertyNames)
                ignores[type].Add(name);
        }

        public void RenameProperty(Type type, string propertyName, string newJsonPropertyName)
        {
            if (!renames.ContainsKey(type))
                renames[type] = new Dictionary<string, string>();

            renames[type][propertyName] = newJsonPropertyName;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            if (ignores.TryGetValue(property.DeclaringType, out HashSet<string> ignored) && ignored.Contains(property.PropertyName))
            {
                property.ShouldSerialize = i => false;
                property.Ignored = true;
            }

            if (renames.TryGetValue(property.DeclaringType, out Dictionary<string, string> renamed) && renamed.TryGetValue(property.PropertyName, out string newName))
                property.PropertyName = newName;

            return property;
        }
    }
}
