/*
 * Abstracts a file that may sit on a long path, exposing its directory, size and attributes, plus
 * stream opening, creation, deletion and copy overloads that each return an IFileInfo.
 */
using System.IO;

namespace Xamarin.VisualStudio.Build
{
	public interface IFileInfo
	{
		string Name { get; }
		string FullName { get; }
		string Extension { get; }
		bool IsReadOnly { get; }
		long Length { get; }
		bool IsLongPath { get; }

		IDirectoryInfo Directory { get; }

		bool Exists();
		bool Create(string content = null);
		FileStream Open(FileMode mode, FileAccess access);

		IFileInfo CopyTo(string destFileName);
		IFileInfo CopyTo(IFileInfo destFile);
		IFileInfo CopyTo(string destFileName, bool overwrite);
		IFileInfo CopyTo(IFileInfo destFile, bool overwrite);

		void Delete();
	}
}
