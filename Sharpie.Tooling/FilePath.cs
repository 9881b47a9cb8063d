/*
 * Wraps a path string as a value type in which a null or empty string becomes the null path, and
 * offers name parts, existence checks, combining and comparison. Equality and hashing go through
 * the same normalized full path, so equal paths hash alike. The implicit conversions let strings
 * and FilePath be used in place of each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sharpie {
	/// <summary>
	/// A file system path. The default value is the null path.
	/// </summary>
	public struct FilePath : IEquatable<FilePath> {
		readonly string path;

		public FilePath (string path)
		{
			// Maps "" to null, so IsNull holds for both.
			this.path = string.IsNullOrEmpty (path) ? null : path;
		}

		public bool IsNull => path == null;

		public string FullPath => path == null ? null : Path.GetFullPath (path);

		public bool FileExists => path != null && File.Exists (path);

		public bool DirectoryExists => path != null && Directory.Exists (path);

		/// <summary>
		/// The trailing separator is trimmed first, so "a/b/" gives "b" instead of an empty name.
		/// </summary>
		public string Name => path == null ? null : Path.GetFileName (path.TrimEnd (Path.DirectorySeparatorChar));

		public string NameWithoutExtension => Path.GetFileNameWithoutExtension (Name);

		public string Extension => path == null ? null : Path.GetExtension (Name);

		/// <summary>
		/// Goes through the full path, so a bare "file.txt" yields the current directory. The null
		/// path returns itself.
		/// </summary>
		public FilePath ParentDirectory => path == null ? this : new FilePath (Path.GetDirectoryName (Path.TrimEndingDirectorySeparator (FullPath)));

		public FilePath Combine (params string [] parts)
		{
			// A null path starts from an empty string, so the result is just the joined parts.
			return new FilePath (Path.Combine (new [] { path ?? string.Empty }.Concat (parts).ToArray ()));
		}

		public FilePath ChangeExtension (string extension)
		{
			return new FilePath (Path.ChangeExtension (path, extension));
		}

		public IEnumerable<FilePath> EnumerateFiles (string pattern)
		{
			return Directory.EnumerateFiles (path, pattern).Select (f => new FilePath (f));
		}

		public void CreateDirectory ()
		{
			// The null path creates ".", the current directory.
			Directory.CreateDirectory (path ?? ".");
		}

		public static FilePath GetTempPath ()
		{
			return new FilePath (Path.GetTempPath ());
		}

		/// <summary>
		/// Paths are equal when they name the same full path.
		/// </summary>
		public bool Equals (FilePath other)
		{
			return Normalized == other.Normalized;
		}

		/// <summary>
		/// Resolved against the current directory at each call, and with the trailing separator
		/// removed, so "dir/" and "dir" compare equal.
		/// </summary>
		string Normalized => path == null ? null : Path.TrimEndingDirectorySeparator (Path.GetFullPath (path));

		public override bool Equals (object obj)
		{
			return obj is FilePath other && Equals (other);
		}

		public override int GetHashCode ()
		{
			return Normalized?.GetHashCode () ?? 0;
		}

		public override string ToString ()
		{
			return path;
		}

		public static bool operator == (FilePath a, FilePath b) => a.Equals (b);

		public static bool operator != (FilePath a, FilePath b) => !a.Equals (b);

		public static implicit operator FilePath (string path) => new FilePath (path);

		/// <summary>
		/// The null path converts to a null string.
		/// </summary>
		public static implicit operator string (FilePath path) => path.path;
	}
}
