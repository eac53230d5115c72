// Stand-in for Xamarin.Essentials SecureStorage on this machine (the package's netstandard assembly only throws),
// written from the project's callers: the values are kept, unencrypted, in SecureStorage.xml in the data folder,
// the folder App.InitDatabase keeps data.db in (MyDocuments, which the host sets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private const string FileName = "SecureStorage.xml";

        private static readonly object FileLock = new object();

        /// <summary>
        /// An empty or whitespace key is simply looked up or stored in this stub, unlike
        /// Xamarin.Essentials, whose GetAsync and SetAsync throw ArgumentNullException for it.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (FileLock)
            {
                Read().TryGetValue(key, out var value);
                return Task.FromResult(value);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            lock (FileLock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }

            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (FileLock)
            {
                var values = Read();
                if (!values.Remove(key))
                {
                    return false;
                }

                Write(values);
                return true;
            }
        }

        public static void RemoveAll()
        {
            lock (FileLock)
            {
                File.Delete(FilePath);
            }
        }

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), FileName);

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }

            return XDocument.Load(FilePath).Root.Elements("item")
                .ToDictionary(item => (string)item.Attribute("key"), item => item.Value);
        }

        private static void Write(Dictionary<string, string> values)
        {
            new XDocument(new XElement("secureStorage",
                    values.Select(pair => new XElement("item", new XAttribute("key", pair.Key), pair.Value))))
                .Save(FilePath);
        }
    }
}
