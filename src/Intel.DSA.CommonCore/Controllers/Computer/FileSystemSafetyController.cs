using System.IO;
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Tells whether a path is a plain file that the service may read or write: not a folder and not a link to elsewhere
    /// </summary>
    public class FileSystemSafetyController
    {
        private readonly FileSystemController _fileSystem;

        public FileSystemSafetyController(FileSystemController fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// IsFile for a plain file, and for a missing one unless mustExist
        /// </summary>
        public PathSafetyEnum IsFileSafe(string path, bool mustExist)
        {
            var isDirectory = _fileSystem.DirectoryExists(path);
            if (!isDirectory && !_fileSystem.FileExists(path))
            {
                return mustExist ? PathSafetyEnum.DoesNotExist : PathSafetyEnum.IsFile;
            }
            if ((_fileSystem.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
            {
                return PathSafetyEnum.IsSymbolicLink;
            }
            return isDirectory ? PathSafetyEnum.IsDirectory : PathSafetyEnum.IsFile;
        }
    }
}
