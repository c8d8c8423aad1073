/*
 * Stores entities as text files under a root directory, with one folder per id that holds an
 * Entity file named with the parser's extension. Get deserializes that file, and Save rewrites it
 * with a temporary backup. Copy duplicates a whole entity folder under the target's Id and
 * rewrites its Entity file, and Remove deletes the folder. File work inside each method runs under
 * one lock per instance, so calls on the same saver don't overlap on disk. The backup deletion in
 * Save runs after the lock is released.
 */
using System;
using System.IO;
using Valritix.File.Extension;
using Valritix.Generel.Parser;

namespace Valritix.Auto.Setup
{
    internal class EntityFileSaver : ISaver<IEntity>
    {

        /// <summary>
        /// Turns entities to and from text and supplies the file extension used in every path
        /// below.
        /// </summary>
        private StrParser _StrParser;
        public string RootDir { get; internal set; }


        /// <summary>
        /// A null, empty or whitespace root is rejected; a null parser falls back to a new
        /// JsonParser for this instance.
        /// </summary>
        public EntityFileSaver(string rootDir, StrParser strParser = null)
        {
            if (String.IsNullOrWhiteSpace(rootDir))
            {
                throw new ArgumentException($"'{nameof(rootDir)}' cannot be null or whitespace.", nameof(rootDir));
            }
            RootDir = rootDir;
            _StrParser = strParser ?? new JsonParser();
        }

        /// <summary>
        /// Base name used only for backup files in Save; the other paths write Entity as a literal,
        /// so a rename must change both.
        /// </summary>
        public const string SettingFileName = "Entity";
        /// <summary>
        /// The lock belongs to this instance, so two savers over the same root do not exclude each
        /// other.
        /// </summary>
        private Object Locker = new object();
        public T Get<T>(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or whitespace.", nameof(id));
            }
            // Example: root C:\data, id abc and extension json give C:\data\abc\Entity.json.
            string settingFilePath = Path.Combine(RootDir, id, $"Entity.{_StrParser.Extension}");
            lock (Locker)
            {
                if (System.IO.File.Exists(settingFilePath))
                {
                    return _StrParser.Deserialize<T>(System.IO.File.ReadAllText(settingFilePath));
                }
            }
            // A missing file yields default(T), which is null for reference types, instead of
            // throwing.
            return default(T);
        }

        public void Save(IEntity setting, string id)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }
            // Only null and empty are rejected here, so a whitespace id passes this check, unlike
            // in Get and Remove.
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or empty.", nameof(id));
            }
            string settingFilePath = Path.Combine(RootDir, id, $"Entity.{_StrParser.Extension}");
            string backFilePath = null;
            lock (Locker)
            {
                // The current file is first moved aside under a Guid-based name, so if
                // serialization or writing throws, the earlier content survives in that backup.
                if (System.IO.File.Exists(settingFilePath))
                {
                    backFilePath = Path.Combine(RootDir, id, $"{SettingFileName}.{Guid.NewGuid()}.{_StrParser.Extension}");
                    System.IO.File.Move(settingFilePath, backFilePath);
                }
                // The id folder is created on the first save of an entity.
                string entityFolder = Path.GetDirectoryName(settingFilePath);
                if (!Directory.Exists(entityFolder))
                {
                    Directory.CreateDirectory(entityFolder);
                }
                using (StreamWriter settingFileStream = System.IO.File.CreateText(settingFilePath))
                {
                    settingFileStream.Write(_StrParser.Serialize(setting));
                }
            }
            // The backup is deleted only after the new file is written; if writing failed, it
            // stays in the id folder next to the Entity file.
            if (backFilePath != null)
            {
                System.IO.File.Delete(backFilePath);
            }
        }
        public Guid Copy(IEntity srcEntity, IEntity disEntity)
        {
            if (srcEntity == null)
            {
                throw new ArgumentNullException(nameof(srcEntity));
            }
            if (disEntity == null)
            {
                throw new ArgumentNullException(nameof(disEntity));
            }
            // The returned id is the destination entity's own Id; no new Guid is generated.
            var disId = disEntity.Id;

            var srcEntityFolder = Path.Combine(RootDir, srcEntity.Id.ToString());
            var disEntityFolder = Path.Combine(RootDir, disId.ToString());

            // The source folder must exist and the target folder must not; both checks run before
            // the lock is taken.
            if (!Directory.Exists(srcEntityFolder))
            {
                throw new Exception("source dir not exists");
            }
            if (Directory.Exists(disEntityFolder))
            {
                throw new Exception("tartget dir exists");
            }
            lock (Locker)
            {
                // CopyTo is an extension from Valritix.File.Extension; the true argument is passed
                // on as shown.
                new DirectoryInfo(srcEntityFolder).CopyTo(disEntityFolder, true);

                // The copied Entity file still describes the source, so it is deleted and replaced
                // with the serialized destination entity.
                var disEntityInfoPath = Path.Combine(disEntityFolder, $"Entity.{_StrParser.Extension}");
                if (System.IO.File.Exists(disEntityInfoPath))
                {
                    System.IO.File.Delete(disEntityInfoPath);
                }
                using (StreamWriter settingFileStream = System.IO.File.CreateText(disEntityInfoPath))
                {
                    settingFileStream.Write(_StrParser.Serialize(disEntity));
                }
            }
            return disId;
        }
        public void Remove(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or whitespace.", nameof(id));
            }
            // The whole id folder is deleted recursively, including any leftover backups; a
            // missing folder is left as is.
            string entityFolder = Path.Combine(RootDir, id);
            lock (Locker)
            {
                if (Directory.Exists(entityFolder))
                {
                    Directory.Delete(entityFolder, true);
                }
            }
        }

    }
}
