/*
 * Stand-in for EPiServer's Dynamic Data Store: one in-memory store a type (or store name), kept
 * for the life of the process. Objects are stored as JSON copies, so a load gives a new object.
 * An object that implements IDynamicData gets an Identity when first saved, and the IDynamicData
 * objects it holds (alone or in lists) are saved in their own stores as well.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace EPiServer.Data
{
    /// <summary>
    /// The id of a stored object, written "{StoreId}:{ExternalId}".
    /// </summary>
    [JsonConverter(typeof(IdentityJsonConverter))]
    [TypeConverter(typeof(IdentityTypeConverter))]
    public class Identity
    {
        private static long _lastStoreId;

        public Identity(long storeId, Guid externalId)
        {
            StoreId = storeId;
            ExternalId = externalId;
        }

        public long StoreId { get; private set; }
        public Guid ExternalId { get; private set; }

        public static Identity NewIdentity()
        {
            return new Identity(System.Threading.Interlocked.Increment(ref _lastStoreId), Guid.NewGuid());
        }

        public static Identity NewIdentity(Guid externalId)
        {
            return new Identity(System.Threading.Interlocked.Increment(ref _lastStoreId), externalId);
        }

        public static bool TryParse(string value, out Identity identity)
        {
            identity = null;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            var parts = value.Split(':');
            long storeId;
            Guid externalId;
            if (parts.Length == 2 && long.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out storeId) && Guid.TryParse(parts[1], out externalId))
            {
                identity = new Identity(storeId, externalId);
                return true;
            }
            if (parts.Length == 1 && Guid.TryParse(parts[0], out externalId))
            {
                identity = new Identity(0, externalId);
                return true;
            }
            return false;
        }

        public static Identity Parse(string value)
        {
            Identity identity;
            if (!TryParse(value, out identity))
            {
                throw new FormatException(string.Format("'{0}' is not a valid identity", value));
            }
            return identity;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Identity;
            return other != null && other.ExternalId == ExternalId;
        }

        public override int GetHashCode()
        {
            return ExternalId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", StoreId, ExternalId);
        }
    }

    public class IdentityJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Identity);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : Identity.Parse((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    public class IdentityTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            return text != null ? (string.IsNullOrEmpty(text) ? null : Identity.Parse(text)) : base.ConvertFrom(context, culture, value);
        }
    }
}

namespace EPiServer.Data.Dynamic
{
    public interface IDynamicData
    {
        Identity Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyCreateStore { get; set; }
        public bool AutomaticallyRemapStore { get; set; }
        public string StoreName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EPiServerDataIndexAttribute : Attribute
    {
    }

    public class PropertyBag : Dictionary<string, object>
    {
    }

    public class DynamicDataStore : IDisposable
    {
        /// <summary>
        /// Nothing saved here survives a restart, whereas EPiServer's Dynamic Data Store keeps its
        /// data in the database.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DynamicDataStore> Stores = new ConcurrentDictionary<string, DynamicDataStore>();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly object _lock = new object();
        private readonly Dictionary<Identity, string> _items = new Dictionary<Identity, string>();
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Identity> _loaded = new System.Runtime.CompilerServices.ConditionalWeakTable<object, Identity>();

        private DynamicDataStore(string name, Type storeType)
        {
            Name = name;
            StoreType = storeType;
        }

        public string Name { get; private set; }

        public Type StoreType { get; private set; }

        internal static string StoreNameOf(Type type)
        {
            var attribute = (EPiServerDataStoreAttribute)type.GetCustomAttribute(typeof(EPiServerDataStoreAttribute), false);
            return attribute != null && !string.IsNullOrEmpty(attribute.StoreName) ? attribute.StoreName : type.FullName;
        }

        internal static DynamicDataStore Get(Type type, bool create)
        {
            var name = StoreNameOf(type);
            if (!create)
            {
                var attribute = (EPiServerDataStoreAttribute)type.GetCustomAttribute(typeof(EPiServerDataStoreAttribute), false);
                DynamicDataStore existing;
                if (!Stores.TryGetValue(name, out existing) && (attribute == null || !attribute.AutomaticallyCreateStore))
                {
                    return null;
                }
            }
            return Stores.GetOrAdd(name, n => new DynamicDataStore(n, type));
        }

        /// <summary>
        /// Saves the object (a new one gets an id) and returns its id.
        /// </summary>
        public Identity Save(object value)
        {
            var dynamicData = value as IDynamicData;
            var id = dynamicData != null ? dynamicData.Id : null;
            if (id == null)
            {
                _loaded.TryGetValue(value, out id);
            }
            if (id == null)
            {
                id = Identity.NewIdentity();
                if (dynamicData != null)
                {
                    dynamicData.Id = id;
                }
            }
            SaveChildren(value);
            lock (_lock)
            {
                _items[id] = JsonConvert.SerializeObject(value, Settings);
            }
            return id;
        }

        /// <summary>
        /// IDynamicData held by the object's properties are stored in their own stores.
        /// </summary>
        private static void SaveChildren(object value)
        {
            foreach (var property in value.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var child = property.GetValue(value);
                var children = child is IDynamicData ? new[] { child } : (child as IEnumerable ?? new object[0]).OfType<IDynamicData>().Cast<object>().ToArray();
                foreach (var item in children)
                {
                    Get(item.GetType(), true).Save(item);
                }
            }
        }

        public T Load<T>(Identity id)
        {
            string json;
            lock (_lock)
            {
                if (id == null || !_items.TryGetValue(id, out json))
                {
                    return default(T);
                }
            }
            return Track<T>(id, json);
        }

        public IEnumerable<T> LoadAll<T>()
        {
            List<KeyValuePair<Identity, string>> items;
            lock (_lock)
            {
                items = _items.ToList();
            }
            return items.Select(item => Track<T>(item.Key, item.Value)).ToList();
        }

        /// <summary>
        /// A loaded object keeps its id, so saving it again replaces the stored one.
        /// </summary>
        private T Track<T>(Identity id, string json)
        {
            var value = JsonConvert.DeserializeObject<T>(json, Settings);
            if (value != null && !(value is IDynamicData))
            {
                _loaded.Add(value, id);
            }
            return value;
        }

        public IEnumerable<T> Items<T>()
        {
            return LoadAll<T>();
        }

        /// <summary>
        /// The stored objects whose property has the value.
        /// </summary>
        public IEnumerable<T> Find<T>(string propertyName, object value)
        {
            var property = typeof(T).GetProperty(propertyName);
            return LoadAll<T>().Where(item => Equals(property.GetValue(item), value)).ToList();
        }

        public IEnumerable<PropertyBag> FindAsPropertyBag(string propertyName, object value)
        {
            List<string> items;
            lock (_lock)
            {
                items = _items.Values.ToList();
            }
            var properties = StoreType.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            var bags = new List<PropertyBag>();
            foreach (var item in items.Select(json => JsonConvert.DeserializeObject(json, StoreType, Settings)))
            {
                var bag = new PropertyBag();
                foreach (var property in properties)
                {
                    bag[property.Name] = property.GetValue(item);
                }
                if (bag.ContainsKey(propertyName) && Equals(bag[propertyName], value))
                {
                    bags.Add(bag);
                }
            }
            return bags;
        }

        public void Delete(object value)
        {
            var dynamicData = value as IDynamicData;
            if (dynamicData != null && dynamicData.Id != null)
            {
                Delete(dynamicData.Id);
            }
        }

        public void Delete(Identity id)
        {
            lock (_lock)
            {
                _items.Remove(id);
            }
        }

        public void DeleteAll()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }

        public void Dispose()
        {
        }
    }

    public static class DynamicDataStoreExtensions
    {
        public static DynamicDataStore GetStore(this Type type)
        {
            return DynamicDataStore.Get(type, false);
        }

        public static DynamicDataStore GetOrCreateStore(this Type type)
        {
            return DynamicDataStore.Get(type, true);
        }
    }
}
