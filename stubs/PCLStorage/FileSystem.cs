// Stand-in for the PCLStorage package, which NuGet does not serve: only the file calls that
// src/HelperModel/Helper.cs makes, done for real on this machine's disk. LocalStorage is a folder
// of the app's own under this user's local application data, as a phone gives each app its own.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// The PCLStorage enum also has GenerateUniqueName and FailIfExists; this stub has only these
    /// two, so OpenIfExists is 0 here rather than its value in the library.
    /// </summary>
    public enum CreationCollisionOption { OpenIfExists, ReplaceExisting }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    /// <summary>
    /// The library's IFile also has Name, Path and open, rename and move calls, and its text calls
    /// are extension methods; this stub makes just these three members.
    /// </summary>
    public interface IFile
    {
        Task WriteAllTextAsync(string contents);
        Task<string> ReadAllTextAsync();
        Task DeleteAsync();
    }

    public interface IFolder
    {
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get
            {
                var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Dalvanex");
                Directory.CreateDirectory(root);
                return new DiskFolder(root);
            }
        }
    }

    class DiskFolder : IFolder
    {
        readonly string path;

        public DiskFolder(string path)
        {
            this.path = path;
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var target = Path.Combine(path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(target))
                Directory.Delete(target, true);
            Directory.CreateDirectory(target);
            return Task.FromResult<IFolder>(new DiskFolder(target));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var target = Path.Combine(path, name);
            if (!Directory.Exists(target))
                throw new DirectoryNotFoundException("Folder not found: " + target);
            return Task.FromResult<IFolder>(new DiskFolder(target));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var target = Path.Combine(path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(target))
                File.WriteAllText(target, string.Empty);
            return Task.FromResult<IFile>(new DiskFile(target));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var target = Path.Combine(path, name);
            if (!File.Exists(target))
                throw new FileNotFoundException("File not found: " + target, target);
            return Task.FromResult<IFile>(new DiskFile(target));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var target = Path.Combine(path, name);
            if (File.Exists(target))
                return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(target))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }
    }

    class DiskFile : IFile
    {
        readonly string path;

        public DiskFile(string path)
        {
            this.path = path;
        }

        public Task WriteAllTextAsync(string contents)
        {
            File.WriteAllText(path, contents);
            return Task.CompletedTask;
        }

        /// <summary>Read off the caller's thread, as a phone's storage is, so the text comes after the caller's await returns.</summary>
        public Task<string> ReadAllTextAsync()
        {
            return Task.Run(() => File.ReadAllText(path));
        }

        public Task DeleteAsync()
        {
            File.Delete(path);
            return Task.CompletedTask;
        }
    }
}
