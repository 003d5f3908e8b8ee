// Stand-in for Microsoft.Xna.Framework.Storage (StorageDevice, StorageContainer), which
// MonoGame DesktopGL does not have. The "device" is the folder "Storage" under the working
// directory; a container opens on it, and the paths the game passes (which start with the
// container's DisplayName) are files under that folder. The device counts as gone when its
// folder is removed. Only the members the game calls are here.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string folder;

        private StorageDevice(string folder)
        {
            this.folder = folder;
        }

        public bool IsConnected
        {
            get { return Directory.Exists(folder); }
        }

        /// <summary>
        /// Picks the device at once; it comes back without one when the folder cannot be made.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "Storage");
            try
            {
                Directory.CreateDirectory(folder);
                return Task.FromResult(new StorageDevice(folder));
            }
            catch (IOException)
            {
                return Task.FromResult<StorageDevice>(null);
            }
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Task.FromResult(new StorageContainer(folder, displayName));
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder, string displayName)
        {
            this.folder = folder;
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }

        private string FullPath(string path)
        {
            return Path.Combine(folder, path);
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(FullPath(directory));
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(FullPath(directory));
        }

        public bool FileExists(string file)
        {
            return File.Exists(FullPath(file));
        }

        /// <summary>
        /// Names come back in the form the other members take: relative to the device folder.
        /// </summary>
        public string[] GetFileNames(string directory)
        {
            string[] files = Directory.GetFiles(FullPath(directory));
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetRelativePath(folder, files[i]);
            }
            return files;
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(FullPath(file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(FullPath(file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(FullPath(file));
        }

        public void Dispose()
        {
        }
    }
}
