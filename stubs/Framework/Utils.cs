// Stand-in for the vendor's utility library (the real one can't be had): Money, logging,
// serialization, settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Forks.Utils
{
    /// <summary>Marker for an amount.</summary>
    public sealed class 金额 { }

    /// <summary>Marker for a unit price.</summary>
    public sealed class 单价 { }

    /// <summary>A decimal tagged with what it measures; arithmetic runs on decimal.</summary>
    [Serializable]
    public struct Money<T>
    {
        public Money(decimal value) { Value = value; }

        public decimal Value { get; set; }

        public static implicit operator decimal(Money<T> money) { return money.Value; }
        public static implicit operator Money<T>(decimal value) { return new Money<T>(value); }

        public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture); }
    }

    public static class Money
    {
        /// <summary>Boxes a Money of the given marker type.</summary>
        public static object Create(Type markerType, decimal value)
        {
            return Activator.CreateInstance(typeof(Money<>).MakeGenericType(markerType), value);
        }

        public static bool IsMoney(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Money<>);
        }
    }

    /// <summary>Writes a named log's lines to standard error.</summary>
    public class Logger
    {
        private readonly string mName;

        public Logger(string name) { mName = name; }

        public void Error(string message) { Write("ERROR", mName, message); }

        internal static void Write(string level, string name, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level, name, message);
        }
    }
}

namespace Forks.Utils.Data
{
    public enum DbProviderType { SqlClient, OleDb }

    public enum DbmsType { SqlServer, SQLite }
}

namespace Forks.Utils.Collections
{
    public static class EnumerableUtil
    {
        public static IEnumerable<T> Null<T>() { return new T[0]; }
    }
}

namespace Forks.Utils.Serialization
{
    /// <summary>
    /// Round-trips an object through bytes: its type's name, then its public properties as JSON.
    /// </summary>
    public static class SerializeUtil
    {
        public static byte[] BinSerialize(object obj)
        {
            var typeName = obj.GetType().AssemblyQualifiedName;
            var json = JsonSerializer.Serialize(obj, obj.GetType());
            return Encoding.UTF8.GetBytes(typeName + "\n" + json);
        }

        public static object BinDeserialize(byte[] data)
        {
            var text = Encoding.UTF8.GetString(data);
            int split = text.IndexOf('\n');
            var type = Type.GetType(text.Substring(0, split), true);
            return JsonSerializer.Deserialize(text.Substring(split + 1), type);
        }
    }
}

namespace Forks.Utils.Configuration
{
    /// <summary>A string setting with a default.</summary>
    public class StringConfigRef
    {
        public StringConfigRef(string value) { Value = value; }

        public string Value { get; private set; }
    }

    /// <summary>The host's settings: plain key=value lines.</summary>
    public static class ConfigurationUtil
    {
        private static Dictionary<string, string> mSettings = new Dictionary<string, string>();

        public static void Load(string path)
        {
            var settings = new Dictionary<string, string>();
            if (path != null)
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var text = line.Trim();
                    int eq = text.IndexOf('=');
                    if (text.Length == 0 || text.StartsWith("#") || eq < 0)
                        continue;
                    settings[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
                }
            }
            mSettings = settings;
        }

        public static string GetSetting(string key)
        {
            string value;
            return mSettings.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Each StringConfigRef property takes the value of "full class name.property".</summary>
        public static void Fill(object obj)
        {
            foreach (var property in obj.GetType().GetProperties())
            {
                if (property.PropertyType != typeof(StringConfigRef) || !property.CanWrite)
                    continue;
                var value = GetSetting(obj.GetType().FullName + "." + property.Name);
                if (value != null)
                    property.SetValue(obj, new StringConfigRef(value));
            }
        }
    }
}
