/*
 * Wraps System.IO.DirectoryInfo and refreshes its cached state on every property read, so Exists
 * and the names reflect the disk at that moment.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.VisualStudio.Build
{
    public class DirectoryInfoFacade : IDirectoryInfo
    {
        readonly System.IO.DirectoryInfo directoryInfo;

        public DirectoryInfoFacade(string path)
        {
            directoryInfo = new System.IO.DirectoryInfo(path);

            // Builds the whole parent chain eagerly, always as facades, and ends at the root,
            // where Parent stays null.
            if (directoryInfo.Parent != null)
                Parent = new DirectoryInfoFacade(directoryInfo.Parent.FullName);
        }

        System.IO.DirectoryInfo DirectoryInfo 
        { 
            get
            {
                directoryInfo.Refresh();
                return directoryInfo;
            }
        }

        public string Name => DirectoryInfo.Name;

        public string FullName => DirectoryInfo.FullName;

        public bool IsLongPath { get { return false; } }

        public IDirectoryInfo Parent { get; }

        public bool Exists() => DirectoryInfo.Exists;

        public void Create() => DirectoryInfo.Create();

    }

}
