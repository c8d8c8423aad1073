/*
 * Stores one job setting as a single Setting file directly under the root directory, and every
 * method ignores its id argument. Get reads the file with Json.NET and hands the root directory to
 * deserialization callbacks through the streaming context. Save writes through the configured
 * parser, moving the old file aside first and deleting it afterwards. Remove deletes the whole
 * root directory. One lock per instance guards the file operations.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization;
using Valritix.File.Extension;
using Valritix.Generel.Parser;

namespace Valritix.Auto.Setup
{
    internal class JobFileSaver : ISaver<ISetting>
    {
        /// <summary>
        /// Shared by all instances and created on first use by a constructor called without a
        /// parser, with Format set to true.
        /// </summary>
        private static StrParser DefaultParser;
        private StrParser _StrParser;
        public string RootDir { get; internal set; }

        /// <summary>
        /// 默认为Json格式
        /// </summary>
        /// <param name="rootDir"></param>
        /// <param name="strParser"></param>
        public JobFileSaver(string rootDir, StrParser strParser = null)
        {
            if (String.IsNullOrWhiteSpace(rootDir))
            {
                throw new ArgumentException($"'{nameof(rootDir)}' cannot be null or whitespace.", nameof(rootDir));
            }
            RootDir = rootDir;
            // A supplied parser wins; otherwise every instance reuses the single static default.
            _StrParser = strParser ?? (DefaultParser ?? (DefaultParser = new JsonParser() { Format = true }));
        }

        public const string SettingFileName = "Setting";

        private object Locker = new object();
        public T Get<T>(string id = null)
        {
            // Example: root D:\job and extension json give D:\job\Setting.json, whatever id is
            // passed.
            string settingFilePath = Path.Combine(RootDir, $"{SettingFileName}.{_StrParser.Extension}");
            lock (Locker)
            {
                if (System.IO.File.Exists(settingFilePath))
                {
                    // Deserialization uses Json.NET directly rather than the configured parser,
                    // and the context carries a SettingParametes holding this saver's RootDir.
                    return JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(settingFilePath), new JsonSerializerSettings()
                    {
                        Context = new StreamingContext(StreamingContextStates.All, new SettingParametes() { RootDir = RootDir })
                    });
                }
            }
            return default(T);
        }

        public void Save(ISetting setting, string id = null)
        {
            string settingFilePath = Path.Combine(RootDir, $"{SettingFileName}.{_StrParser.Extension}");
            string backFilePath = null;
            lock (Locker)
            {
                if (System.IO.File.Exists(settingFilePath))
                {
                    // The backup sits beside the Setting file under a Guid-based name, so a failed
                    // write leaves the previous content recoverable.
                    backFilePath = Path.Combine(RootDir, $"{SettingFileName}.{Guid.NewGuid()}.{_StrParser.Extension}");
                    System.IO.File.Move(settingFilePath, backFilePath);
                }
                if (!Directory.Exists(RootDir))
                {
                    Directory.CreateDirectory(RootDir);
                }
                using (StreamWriter settingFileStream = System.IO.File.CreateText(settingFilePath))
                {
                    settingFileStream.Write(_StrParser.Serialize(setting));
                }
            }
            if (backFilePath != null)
            {
                System.IO.File.Delete(backFilePath);
            }
        }

        public void Remove(string name = null)
        {
            lock (Locker)
            {
                // Everything under the root directory is removed recursively, not just the Setting
                // file.
                if (Directory.Exists(RootDir))
                {
                    Directory.Delete(RootDir, true);
                }
            }
        }
    }

    /// <summary>
    /// Context payload for Json.NET deserialization; Get fills only RootDir.
    /// </summary>
    internal class SettingParametes
    {
        public string RootDir { get; set; }
        public Guid JobId { get; set; }
    }

}
