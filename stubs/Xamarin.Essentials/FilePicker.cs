// Stand-in for Xamarin.Essentials.FilePicker and FileResult: the pick returns the file that the device was told to hand over (its `file PATH` command).
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        /// <summary>Set by the device; taken by the next pick. Null means the user cancelled.</summary>
        public static string NextPick { get; set; }

        public static Task<FileResult> PickAsync()
        {
            var path = NextPick;
            NextPick = null;
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }
}
