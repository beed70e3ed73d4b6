/*
 * Abstracts a directory that may sit on a long path, with parent navigation.
 */
namespace Xamarin.VisualStudio.Build
{
	public interface IDirectoryInfo
	{
		string Name { get; }
		string FullName { get; }
		bool IsLongPath { get; }
		IDirectoryInfo Parent { get; }

		bool Exists();
		void Create();
	}
}
