/*
 * Stand-in for XNA's Microsoft.Xna.Framework.Storage: the console's storage device is a folder,
 * set by GUNSLOADED_STORAGE (default: GunsLoaded under the user's local data folder). Each title
 * opens a container, a sub-folder named after the title.
 */
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string folder;

        public StorageDevice(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The device the GUNSLOADED_STORAGE setting names.
        /// </summary>
        public static StorageDevice FromSetting()
        {
            string folder = Environment.GetEnvironmentVariable("GUNSLOADED_STORAGE");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GunsLoaded");
            return new StorageDevice(folder);
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(folder, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer
    {
        public StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
