/*
 * Picks a directory wrapper by path length: 248 characters or more gets LongDirectoryInfo, and
 * shorter paths get DirectoryInfoFacade.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.VisualStudio.Build
{
    public static class DirectoryInfo
    {
        public static IDirectoryInfo Get(string path)
        {
            if(path.Length >= FileInfo.MaxPathLength)
                return new LongDirectoryInfo(path);
            else
                return new DirectoryInfoFacade(path);
        }
    }
}
