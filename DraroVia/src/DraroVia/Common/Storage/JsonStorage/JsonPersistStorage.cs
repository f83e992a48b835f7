/*
 * Keeps every stored object as a property of one JSON object in a single file, reading the whole
 * file on each call and rewriting it on each write, with a per-instance lock around both.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraroVia.Common.Storage.JsonStorage
{
    /// <summary>
    /// <see cref="IPersistStorage"/> kept in one JSON file (<c>path/databaseName.json</c>): an object whose properties are the stored objects.
    /// </summary>
    public class JsonPersistStorage : IPersistStorage
    {
        private readonly string _filePath;
        private readonly object _sync = new object();

        public JsonPersistStorage(string path, string databaseName)
        {
            // E.g. path data and databaseName PlatformStorage give the full path of
            // data/PlatformStorage.json.
            _filePath = Path.GetFullPath(Path.Combine(path, databaseName + ".json"));
        }

        public string ReadObject(string uid)
        {
            lock (_sync)
            {
                // An absent uid gives null; a uid written with null data holds a JSON null and
                // reads back as the text null.
                return Load()[uid]?.ToString(Formatting.None);
            }
        }

        public void WriteObject(string uid, string data)
        {
            lock (_sync)
            {
                var root = Load();
                // Invalid JSON in data throws here, before the file is touched.
                root[uid] = JToken.Parse(data ?? "null");
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                var tempPath = _filePath + ".tmp";
                // Written to a temporary file first and then moved over the target, so the old
                // file stays in place if writing fails.
                File.WriteAllText(tempPath, root.ToString(Formatting.Indented));
                File.Move(tempPath, _filePath, true);
            }
        }

        private JObject Load() => File.Exists(_filePath) ? JObject.Parse(File.ReadAllText(_filePath)) : new JObject();
    }
}
