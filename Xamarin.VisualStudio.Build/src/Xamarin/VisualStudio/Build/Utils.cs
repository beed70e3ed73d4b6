/*
 * Chooses between a wrapper over System.IO.FileInfo and native kernel32 calls on paths carrying
 * the Win32 extended-length prefix, and returns either through IFileInfo and IDirectoryInfo.
 * FileInfo.Get makes that choice from path length or a caller flag. The long-path classes strip
 * the prefix again before asking DirectoryInfo.Get for a parent. They send each open, create and
 * delete through Win32, whose helpers turn a native handle into a FileStream, or into null when
 * the handle is null or invalid.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Win32.SafeHandles;
using Xamarin.VisualStudio.Build.Properties;

namespace Xamarin.VisualStudio.Build
{
	public class LongDirectoryInfo : IDirectoryInfo
	{
		/// <summary>
		/// The stored FullName always carries the prefix, added only when missing. The bare prefix
		/// is rejected like an empty path.
		/// </summary>
		public LongDirectoryInfo(string path)
		{
			if (string.IsNullOrEmpty(path) || path is FileInfo.LongPathsPrefix)
			{
				throw new ArgumentException(nameof(path));
			}

			var fullName = path.StartsWith(FileInfo.LongPathsPrefix) ? path : FileInfo.LongPathsPrefix + path;
			// Splitting on the separator makes the prefix produce three leading parts, so "C:\a\b"
			// becomes "\\?\C:\a\b" and splits into "", "", "?", "C:", "a", "b". A trailing
			// separator leaves Name empty.
			var parts = fullName.Split(Path.DirectorySeparatorChar);
			var name = parts.LastOrDefault();

			Name = name;
			FullName = fullName;

			// The threshold is the prefix's three separators plus one, so four. Six parts give a
			// parent, built from "\\?\C:\a". A drive root such as "C:" splits into only four parts
			// and keeps Parent null.
			if (parts.Length > FileInfo.LongPathsPrefix.Count(c => c == Path.DirectorySeparatorChar) + 1)
			{
				var parentFullName = string.Join(Path.DirectorySeparatorChar.ToString(), parts.Take(parts.Length - 1));
				// The prefix is removed before the parent path is handed to DirectoryInfo.Get.
				Parent = DirectoryInfo.Get(parentFullName.Replace(FileInfo.LongPathsPrefix, string.Empty));
			}
		}

		public string Name { get; }
		public string FullName { get; }
		public bool IsLongPath => true;

		public IDirectoryInfo Parent { get; }

		public bool Exists()
		{
			// Existence means a valid handle could be opened for read-write; a directory opens only
			// with the backup-semantics flag. The handle is closed again at once.
			using (var handle = Win32.OpenHandle(FullName, FileAccess.ReadWrite, Win32.BackupSemantics))
				return handle != null && !handle.IsInvalid;
		}

		public void Create()
		{
			if (Exists())
			{
				return;
			}

			// Missing ancestors are created first, recursively from the top down, because
			// CreateDirectory makes only the last level.
			if (Parent != null && !Parent.Exists())
			{
				Parent.Create();
			}

			if (!Win32.CreateDirectory(FullName, IntPtr.Zero))
				throw new Win32Exception();
		}
	}

	public class LongFileInfo : IFileInfo
	{
		public LongFileInfo(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || fileName is FileInfo.LongPathsPrefix)
			{
				throw new ArgumentException(nameof(fileName));
			}

			// The name is prefixed the same way as in LongDirectoryInfo. Directory is always set
			// here, from every part but the last, with the prefix stripped.
			var fullName = fileName.StartsWith(FileInfo.LongPathsPrefix) ? fileName : FileInfo.LongPathsPrefix + fileName;
			var parts = fullName.Split(Path.DirectorySeparatorChar);
			var name = parts.LastOrDefault();
			var extension = Path.GetExtension(name);
			var parentFullName = string.Join(Path.DirectorySeparatorChar.ToString(), parts.Take(parts.Length - 1));

			Name = name;
			FullName = fullName;
			Extension = extension;
			Directory = DirectoryInfo.Get(parentFullName.Replace(FileInfo.LongPathsPrefix, string.Empty));
		}

		public string Name { get; }
		public string FullName { get; }
		public string Extension { get; }

		public bool IsReadOnly
		{
			get
			{
				var attr = Win32.GetFileAttributes(FullName);
				return (attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
			}
		}

		public long Length
		{
			get
			{
				// A path that cannot be opened for reading reports a length of zero rather than
				// throwing.
				using (var fs = Win32.OpenStream(FullName, FileAccess.Read))
				{
					if (fs != null)
					{
						return fs.Length;
					}
				}
				return 0;
			}
		}

		public bool IsLongPath => true;
		public IDirectoryInfo Directory { get; }

		public bool Exists()
		{
			// Existence means the file can be opened for reading, so a file that exists but cannot
			// be opened reports false.
			using (var fs = Win32.OpenStream(FullName, FileAccess.Read))
				return fs != null;
		}

		/// <summary>
		/// Returns true at once if the file already exists and leaves its content untouched.
		/// Otherwise it writes content as UTF-8, and a null content gives an empty file.
		/// </summary>
		public bool Create(string content = null)
		{
			if (Exists())
			{
				return true;
			}

			try
			{
				using (var fs = Win32.CreateStream(FullName, FileAccess.Write))
				{
					if (fs == null)
					{
						// A null stream means CreateFile failed. It is reported as a missing
						// directory, and the handler below rethrows it, while any other exception
						// turns into false.
						throw new DirectoryNotFoundException(string.Format(Resources.IFileInfo_CreateError_DirectoryNotFound, FullName, Directory.FullName));
					}

					var bytes = System.Text.Encoding.UTF8.GetBytes(content ?? string.Empty);
					fs.Write(bytes, 0, bytes.Length);
				}
				return true;
			}
			catch (DirectoryNotFoundException)
			{
				throw;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Only Open, Create and OpenOrCreate choose a handle. Any other mode leaves it null, so
		/// GetStream returns null.
		/// </summary>
		public FileStream Open(FileMode mode, FileAccess access)
		{
			SafeFileHandle handle = null;

			if (mode == FileMode.Open)
			{
				handle = Win32.OpenHandle(FullName, access, FileAttributes.Normal);
			}
			else if (mode == FileMode.Create)
			{
				handle = Win32.CreateHandle(FullName, access, FileAttributes.Normal);
			}
			else if (mode == FileMode.OpenOrCreate)
			{
				// OpenOrCreate first tries to open an existing file and falls back to creating one
				// only when that handle is null or invalid.
				handle = Win32.OpenHandle(FullName, access, FileAttributes.Normal);
				if (handle == null || handle.IsInvalid)
				{
					handle = Win32.CreateHandle(FullName, access, FileAttributes.Normal);
				}
			}

			return Win32.GetStream(handle, access);
		}

		/// <summary>
		/// These overloads all end in CopyTo(IFileInfo, bool), and FileInfo.Get decides whether the
		/// destination is long-path or not.
		/// </summary>
		public IFileInfo CopyTo(string destFileName)
		{
			return CopyTo(FileInfo.Get(destFileName));
		}

		public IFileInfo CopyTo(IFileInfo destFile)
		{
			return CopyTo(destFile, false);
		}

		public IFileInfo CopyTo(string destFileName, bool overwrite)
		{
			return CopyTo(FileInfo.Get(destFileName), overwrite);
		}

		public IFileInfo CopyTo(IFileInfo destFile, bool overwrite)
		{
			if (!overwrite && destFile.Exists())
			{
				throw new IOException($"The file '{destFile.FullName}' already exists.");
			}

			byte[] data;
			// The whole source is read into one byte array before the destination is opened.
			using (var inputStream = Win32.OpenStream(FullName, FileAccess.Read))
			{
				if (inputStream == null)
				{
					throw new FileNotFoundException(null, FullName);
				}
				data = new byte[inputStream.Length];
				inputStream?.Read(data, 0, data.Length);
			}

			// FileMode.Create makes the destination's Open create the file, or replace one that
			// already exists when overwrite is set.
			using (var outputStream = destFile.Open(FileMode.Create, FileAccess.Write))
			{
				outputStream?.Write(data, 0, data.Length);
			}

			return destFile;
		}

		public void Delete()
		{
			Win32.DeleteFile(FullName);
		}
	}

	static class ProcessExtensions
	{
		internal static bool IsVisualStudio(this Process process)
		{
			// The null-conditional call gives false for a null process. The name must match
			// exactly.
			return process?.ProcessName == "devenv";
		}

		/// <summary>
		/// The process that started this one, read from /proc on Linux and from the native process
		/// information on Windows; null when there is none or it has exited.
		/// </summary>
		internal static Process GetParentProcess(this Process process)
		{
			try {
				int parentId;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
					var info = new ProcessBasicInformation();
					if (NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out _) != 0)
						return null;
					parentId = info.InheritedFromUniqueProcessId.ToInt32();
				} else {
					// The command name in field 2 may hold spaces, so the fields after its ')' are read.
					var stat = File.ReadAllText($"/proc/{process.Id}/stat");
					parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
				}
				return parentId == 0 ? null : Process.GetProcessById(parentId);
			} catch (Exception) {
				return null;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		struct ProcessBasicInformation
		{
			internal IntPtr ExitStatus;
			internal IntPtr PebBaseAddress;
			internal IntPtr AffinityMask;
			internal IntPtr BasePriority;
			internal IntPtr UniqueProcessId;
			internal IntPtr InheritedFromUniqueProcessId;
		}

		[DllImport("ntdll.dll")]
		static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);
	}

	public static class ExceptionExtensions
	{
		/// <summary>
		/// Unwraps an AggregateException holding one exception and a TargetInvocationException, again
		/// and again, down to the exception that really failed.
		/// </summary>
		public static Exception Normalize(this Exception exception)
		{
			if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
				return aggregate.InnerExceptions[0].Normalize();
			if (exception is System.Reflection.TargetInvocationException && exception.InnerException != null)
				return exception.InnerException.Normalize();
			return exception;
		}
	}

	static class StringExtensions
	{
		internal static System.Security.SecureString ToSecureString(this string value)
		{
			var secure = new System.Security.SecureString();
			foreach (var character in value)
				secure.AppendChar(character);
			secure.MakeReadOnly();
			return secure;
		}
	}

	public static class TaskLoggingHelperExtensions
	{
		public static void LogPerf(this TaskLoggingHelper logger, Task task, string message)
		{
			// Written at low importance and prefixed with the task's type name and a round-trip
			// "O" local timestamp, so entries can be ordered and compared.
			logger.LogMessage(MessageImportance.Low, $"{task.GetType().Name}: {DateTime.Now.ToString("O")} - {message}");
		}
	}

	public static class FileInfo
	{
		public const int MaxPathLength = 248;
		public const string LongPathsPrefix = "\\\\?\\";

		/// <summary>
		/// A path of 248 characters or more, or any path with enforceLongPathsSupport set, gets
		/// LongFileInfo. For example, 10 characters with the flag set still goes long. A null path
		/// throws on Length.
		/// </summary>
		public static IFileInfo Get(string path, bool enforceLongPathsSupport = false)
		{
			if (path.Length >= MaxPathLength || enforceLongPathsSupport)
			{
				return new LongFileInfo(path);
			}
			else
			{
				return new FileInfoFacade(path);
			}
		}
	}

	public class FileInfoFacade : IFileInfo
	{
		readonly System.IO.FileInfo fileInfo;

		public FileInfoFacade(string fileName) : this(new System.IO.FileInfo(fileName))
		{
		}

		public FileInfoFacade(System.IO.FileInfo fileInfo)
		{
			this.fileInfo = fileInfo;
			// The directory is captured once at construction and is not refreshed like the file
			// data.
			Directory = DirectoryInfo.Get(fileInfo.Directory.FullName);
		}

		/// <summary>
		/// Every member read goes through Refresh, so Exists, Length and IsReadOnly reflect the
		/// disk at the moment of the call and not a cached snapshot.
		/// </summary>
		System.IO.FileInfo FileInfo
		{
			get
			{
				fileInfo.Refresh();
				return fileInfo;
			}
		}

		public string Name => FileInfo.Name;

		public string FullName => FileInfo.FullName;

		public string Extension => FileInfo.Extension;

		public bool IsReadOnly => FileInfo.IsReadOnly;

		public long Length => FileInfo.Length;

		public bool IsLongPath => false;

		public IDirectoryInfo Directory { get; }

		public bool Exists() => FileInfo.Exists;

		public bool Create(string content = null)
		{
			if (Exists())
			{
				return true;
			}

			// Unlike LongFileInfo, a missing directory is checked up front and thrown, while a
			// failed write returns false.
			if (!Directory.Exists())
			{
				throw new DirectoryNotFoundException(string.Format(Resources.IFileInfo_CreateError_DirectoryNotFound, FullName, Directory.FullName));
			}

			try
			{
				File.WriteAllText(FullName, content ?? string.Empty);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public FileStream Open(FileMode mode, FileAccess access) => FileInfo.Open(mode, access);

		public IFileInfo CopyTo(string destFileName)
			=> CopyTo(destFileName, false);

		/// <summary>
		/// IFileInfo destinations are copied by FullName through System.IO.FileInfo.CopyTo, which
		/// honours overwrite.
		/// </summary>
		public IFileInfo CopyTo(IFileInfo destFile)
			=> CopyTo(destFile.FullName);

		public IFileInfo CopyTo(string destFileName, bool overwrite)
		{
			var info = FileInfo.CopyTo(destFileName, overwrite);
			return new FileInfoFacade(info);
		}

		public IFileInfo CopyTo(IFileInfo destFile, bool overwrite)
			=> CopyTo(destFile.FullName, overwrite);

		public void Delete()
		{
			FileInfo.Delete();
		}
	}

	static class Win32
	{
		/// <summary>FILE_FLAG_BACKUP_SEMANTICS, which CreateFile needs to open a directory.</summary>
		internal const FileAttributes BackupSemantics = (FileAttributes)0x02000000;

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

		/// <summary>
		/// The managed FileAccess, FileShare, FileMode and FileAttributes values are passed to
		/// CreateFile as raw 32-bit numbers.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern SafeFileHandle CreateFile(string lpFileName, [MarshalAs(UnmanagedType.U4)]FileAccess fileAccess, [MarshalAs(UnmanagedType.U4)]FileShare fileShare, IntPtr lpSecurityAttributes, [MarshalAs(UnmanagedType.U4)]FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)]FileAttributes flagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool DeleteFile(string path);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetFileTime(IntPtr hFile, ref System.Runtime.InteropServices.ComTypes.FILETIME lpCreationTime, ref System.Runtime.InteropServices.ComTypes.FILETIME lpLastAccessTime, ref System.Runtime.InteropServices.ComTypes.FILETIME lpLastWriteTime);

		[DllImport("kernel32.dll")]
		internal static extern bool SetFileAttributes(string lpFileName, [MarshalAs(UnmanagedType.U4)]FileAttributes dwFileAttributes);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern FileAttributes GetFileAttributes(string lpFileName);

		internal static SafeFileHandle OpenHandle(string path, FileAccess access, FileAttributes attributes = FileAttributes.Normal)
		{
			// Read-only handles let others read. Any write access also lets others read and write.
			// FileMode.Open has the same value as OPEN_EXISTING.
			return CreateFile(path, access, access == FileAccess.Read ? FileShare.Read : FileShare.Read | FileShare.Write, IntPtr.Zero, FileMode.Open, attributes, IntPtr.Zero);
		}

		internal static FileStream OpenStream(string path, FileAccess access) => GetStream(OpenHandle(path, access), access);

		internal static SafeFileHandle CreateHandle(string path, FileAccess access, FileAttributes attributes = FileAttributes.Normal)
		{
			// FileMode.Create has the same value as CREATE_ALWAYS, so an existing file is
			// truncated.
			return CreateFile(path, access, access == FileAccess.Read ? FileShare.Read : FileShare.Read | FileShare.Write, IntPtr.Zero, FileMode.Create, attributes, IntPtr.Zero);
		}

		internal static FileStream CreateStream(string path, FileAccess access) => GetStream(CreateHandle(path, access), access);

		internal static FileStream GetStream(SafeFileHandle handle, FileAccess access)
		{
			// The returned FileStream owns the handle, and disposing the stream closes it.
			return handle != null && !handle.IsInvalid ? new FileStream(handle, access) : null;
		}
	}

	public class TaskLoggingHelperTraceListener : TraceListener
	{
		TaskLoggingHelper logger;

		public TaskLoggingHelperTraceListener(TaskLoggingHelper logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Plain Write and WriteLine output is dropped. Only TraceEvent and TraceData reach the
		/// build log.
		/// </summary>
		public override void Write(string message)
		{
		}

		public override void WriteLine(string message)
		{
		}

		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
		{
			var message = string.Empty;
			// Null data becomes an empty string rather than null, so it still gets logged.
			if (data != null)
			{
				message = data.ToString();
			}

			WriteMessage(eventType, message);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			WriteMessage(eventType, message);
		}

		void WriteMessage(TraceEventType type, string message, params object[] args)
		{
			// Null messages are skipped entirely.
			if (message == null)
			{
				return;
			}

			// Information is logged at high importance and Verbose at low. Error and Warning
			// become build errors and warnings.
			switch (type)
			{
				case TraceEventType.Information:
					logger.LogMessage(MessageImportance.High, message, args);
					break;
				case TraceEventType.Verbose:
					logger.LogMessage(MessageImportance.Low, message, args);
					break;
				case TraceEventType.Error:
					logger.LogError(message, args);
					break;
				case TraceEventType.Warning:
					logger.LogWarning(message, args);
					break;
				// Critical, Start, Stop and the other event types are not logged.
				default:
					break;
			}
		}
	}
}
