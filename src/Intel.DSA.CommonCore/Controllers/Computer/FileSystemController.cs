/*
 * Puts the static System.IO existence and attribute checks behind instance methods, so code such
 * as the path safety check depends on an object.
 */
using System.IO;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class FileSystemController
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public FileAttributes GetAttributes(string path)
        {
            return File.GetAttributes(path);
        }
    }
}
