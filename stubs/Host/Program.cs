// Stand-in for the vendor's web plug-in host (the real one can't be had): installs the plug-in
// into a database file, starts it, and serves calls read as JSON lines on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.Utils;
using Forks.Utils.Configuration;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Install;

namespace Host
{
    public static class Program
    {
        public static readonly Assembly Plugin = typeof(Quasalia.Storage.Util).Assembly;

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new MoneyConverterFactory() },
        };

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Host <database file> [settings file]");
                return 2;
            }
            ConfigurationUtil.Load(args.Length > 1 ? args[1] : null);
            Install(args[0]);
            Quasalia.Storage.StorageUnitedInfoInit.Register();
            Quasalia.Storage.TimerTasks.StorageTimer.Init();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                    Console.Out.WriteLine(Handle(line));
            }
            Quasalia.Storage.TimerTasks.StorageTimer.Reset();
            return 0;
        }

        /// <summary>Creates the missing tables and views, the host's role table, and runs the data patches.</summary>
        public static void Install(string database)
        {
            Dmo.Database = database;
            using (var context = new TransactionContext())
            {
                DmoSchema.CreateMissing(context.Session, DmoSchema.DmoTypes(typeof(Dmo).Assembly).Concat(DmoSchema.DmoTypes(Plugin)));
                context.Session.ExecuteSqlNonQuery("CREATE TABLE IF NOT EXISTS WPF_UserRoles (Plugin TEXT, RoleGroup TEXT)");
                context.Commit();
            }
            using (var context = new TransactionContext())
            {
                foreach (var patch in Plugin.GetTypes().Where(t => t.IsDefined(typeof(DataPatchAttribute))))
                    ((IDataPatch)Activator.CreateInstance(patch)).Execute(context);
                context.Commit();
            }
        }

        /// <summary>Runs one call in a transaction and answers with one JSON line.</summary>
        public static string Handle(string line)
        {
            try
            {
                using (var request = JsonDocument.Parse(line))
                using (var context = new TransactionContext())
                {
                    var root = request.RootElement;
                    object result;
                    JsonElement property;
                    if (root.TryGetProperty("export", out property))
                        result = Export(property.GetString(), root, context.Session);
                    else if (root.TryGetProperty("bl", out property))
                        result = CallBL(property.GetString(), root, context.Session);
                    else if (root.TryGetProperty("static", out property))
                        result = CallStatic(property.GetString(), root, context.Session);
                    else
                        throw new Exception("A line names an export, a bl or a static method");
                    context.Commit();
                    return JsonSerializer.Serialize(result, Json);
                }
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                return JsonSerializer.Serialize(new Dictionary<string, string> { { "error", ex.Message } }, Json);
            }
        }

        private static object Export(string name, JsonElement root, IDmoSession session)
        {
            var space = new DomainSpace();
            JsonElement values;
            if (root.TryGetProperty("space", out values))
            {
                foreach (var value in values.EnumerateObject())
                {
                    int colon = value.Name.IndexOf(':');
                    if (colon < 0)
                        space[value.Name] = Plain(value.Value);
                    else
                        space[value.Name.Substring(0, colon)] = value.Value.Deserialize(FindType(value.Name.Substring(colon + 1)), Json);
                }
            }
            BLExports.Execute(name, session, space);
            return space;
        }

        private static object CallBL(string name, JsonElement root, IDmoSession session)
        {
            var type = Plugin.GetTypes().FirstOrDefault(t => t.IsInterface && t.Name == name && t.IsDefined(typeof(BusinessInterfaceAttribute)));
            if (type == null)
                throw new Exception("No BL interface named " + name);
            var bl = BIFactory.Create(type, session);
            return Invoke(bl.GetType(), bl, root.GetProperty("method").GetString(), root, session);
        }

        private static object CallStatic(string name, JsonElement root, IDmoSession session)
        {
            int dot = name.LastIndexOf('.');
            return Invoke(FindType(name.Substring(0, dot)), null, name.Substring(dot + 1), root, session);
        }

        /// <summary>Calls the public method of that name and arity; an IDmoSession parameter gets the session.</summary>
        private static object Invoke(Type type, object target, string name, JsonElement root, IDmoSession session)
        {
            JsonElement argsElement;
            var args = root.TryGetProperty("args", out argsElement) ? argsElement.EnumerateArray().ToList() : new List<JsonElement>();
            var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            var method = type.GetMethods(flags).FirstOrDefault(m => m.Name == name
                && m.GetParameters().Count(p => p.ParameterType != typeof(IDmoSession)) == args.Count);
            if (method == null)
                throw new Exception(string.Format("{0} has no method {1} taking {2} arguments", type.Name, name, args.Count));
            int next = 0;
            var values = method.GetParameters().Select(p => p.ParameterType == typeof(IDmoSession)
                ? session : args[next++].Deserialize(p.ParameterType, Json)).ToArray();
            return method.Invoke(target, values);
        }

        private static Type FindType(string name)
        {
            var type = Type.GetType("System." + name) ?? Type.GetType(name)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new Exception("No type named " + name);
            return type;
        }

        private static object Plain(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String: return value.GetString();
                case JsonValueKind.Number:
                    long number;
                    return value.TryGetInt64(out number) ? (object)number : value.GetDecimal();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                default: throw new Exception("Give a type for the value " + value.GetRawText());
            }
        }
    }

    /// <summary>Money reads and writes as a JSON number.</summary>
    public class MoneyConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type type) { return Money.IsMoney(type); }

        public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options)
        {
            return (JsonConverter)Activator.CreateInstance(typeof(MoneyConverter<>).MakeGenericType(type.GetGenericArguments()));
        }

        private class MoneyConverter<T> : JsonConverter<Money<T>>
        {
            public override Money<T> Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
            {
                return reader.GetDecimal();
            }

            public override void Write(Utf8JsonWriter writer, Money<T> value, JsonSerializerOptions options)
            {
                writer.WriteNumberValue(value.Value);
            }
        }
    }
}
