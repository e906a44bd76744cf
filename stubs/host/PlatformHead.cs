// Stand-in for the phone's platform: the platform head's services (SQLite file, display, locale, properties store).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Cyrotor.Services;
using SQLite;
using Xamarin.Forms.Internals;

namespace MELREVIO.Host
{
    /// <summary>SQLite databases are files in the data folder, as in the app's private folder on a phone.</summary>
    sealed class HostSQLite : ISQLite
    {
        readonly string _dataDir;

        public HostSQLite(string dataDir)
        {
            _dataDir = dataDir;
        }

        public SQLiteConnection GetConnection(string file) => new SQLiteConnection(Path.Combine(_dataDir, file));

        public SQLiteAsyncConnection GetAsyncConnection(string file) => new SQLiteAsyncConnection(Path.Combine(_dataDir, file));

        public bool TestFileExists(string folder, string file) => File.Exists(Path.Combine(_dataDir, folder ?? "", file));
    }

    /// <summary>The phone's display, in pixels and dots per inch.</summary>
    sealed class HostDisplay : IDisplay
    {
        public double Height => HostDeviceInfo.PixelHeight;

        public double Width => HostDeviceInfo.PixelWidth;

        public double Xdpi => 420;

        public double Ydpi => 420;

        public double Scale => HostDeviceInfo.Density;
    }

    /// <summary>The phone's locale (en-US) made the culture of the UI thread.</summary>
    sealed class HostLocalize : ILocalize
    {
        public static readonly CultureInfo PhoneCulture = CultureInfo.GetCultureInfo("en-US");

        public void SetLocale()
        {
            Thread.CurrentThread.CurrentCulture = PhoneCulture;
            Thread.CurrentThread.CurrentUICulture = PhoneCulture;
        }
    }

    /// <summary>
    /// Application.Properties kept in a JSON file of the data folder. Strings, booleans and
    /// integers are stored as JSON values; other types as {"$type", "value"} so they come back as
    /// the same type.
    /// </summary>
    sealed class PropertiesStore : IDeserializer
    {
        const string FileName = "Properties.json";
        readonly string _path;

        public PropertiesStore(string dataDir)
        {
            _path = Path.Combine(dataDir, FileName);
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(Load());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Save(properties);
            return Task.CompletedTask;
        }

        /// <summary>Stores KEY=VALUE pairs as strings, before the app reads its settings.</summary>
        public void Store(IEnumerable<KeyValuePair<string, string>> values)
        {
            var properties = Load();
            foreach (var pair in values)
                properties[pair.Key] = pair.Value;
            // The app's API setting points at the server stand-in on this machine unless given, so
            // no start calls the fixed server address that the app names as its default.
            if (!properties.ContainsKey("API"))
                properties["API"] = "http://127.0.0.1:2859/api/";
            Save(properties);
        }

        public IDictionary<string, object> Load()
        {
            var properties = new Dictionary<string, object>();
            if (!File.Exists(_path))
                return properties;
            var json = JsonNode.Parse(File.ReadAllText(_path)) as JsonObject;
            if (json == null)
                return properties;
            foreach (var pair in json)
                properties[pair.Key] = FromJson(pair.Value);
            return properties;
        }

        void Save(IDictionary<string, object> properties)
        {
            var json = new JsonObject();
            foreach (var pair in properties)
                json[pair.Key] = ToJson(pair.Value);
            string temp = _path + ".tmp";
            File.WriteAllText(temp, json.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, _path, true);
        }

        static JsonNode ToJson(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case int i: return JsonValue.Create(i);
                case DateTime d: return Typed(value, d.ToString("o", CultureInfo.InvariantCulture));
                case DateTimeOffset d: return Typed(value, d.ToString("o", CultureInfo.InvariantCulture));
                case TimeSpan t: return Typed(value, t.ToString("c", CultureInfo.InvariantCulture));
                case IFormattable f: return Typed(value, f.ToString(null, CultureInfo.InvariantCulture));
                default: return Typed(value, value.ToString());
            }
        }

        static JsonNode Typed(object value, string text) =>
            new JsonObject { ["$type"] = value.GetType().FullName, ["value"] = text };

        static object FromJson(JsonNode node)
        {
            if (node == null)
                return null;
            if (node is JsonObject typed)
            {
                string text = (string)typed["value"];
                switch ((string)typed["$type"])
                {
                    case "System.DateTime": return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    case "System.DateTimeOffset": return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    case "System.TimeSpan": return TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
                    case "System.Guid": return Guid.Parse(text);
                }
                var type = Type.GetType((string)typed["$type"]);
                if (type != null && typeof(IConvertible).IsAssignableFrom(type))
                    return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return text;
            }
            var value = node.AsValue();
            if (value.TryGetValue(out string s))
                return s;
            if (value.TryGetValue(out bool b))
                return b;
            if (value.TryGetValue(out int i))
                return i;
            if (value.TryGetValue(out long l))
                return l;
            return value.GetValue<double>();
        }
    }
}
