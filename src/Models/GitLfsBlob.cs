/*
 * Pairs a repository-relative path with a content stream. Both are required at construction and
 * never replaced. IsImage checks the path's extension case-insensitively against a fixed list, so
 * "Logo.PNG" counts as an image while "logo.svg" does not.
 */
using System;
using System.IO;
using System.Linq;
using GitHub.Helpers;

namespace GitHub.Models
{
	public class GitLfsBlob
	{
		static readonly string[] imageExtensions = new[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tiff", ".ico" };

		readonly string relativePath;
		public string RelativePath => relativePath;

		readonly Stream stream;
		public Stream Stream => stream;

		public bool IsImage => imageExtensions.Any(x => RelativePath.EndsWith(x, StringComparison.OrdinalIgnoreCase));

		public GitLfsBlob(string relativePath, Stream stream)
		{
			Ensure.ArgumentNotNullOrEmptyString(relativePath, nameof(relativePath));
			Ensure.ArgumentNotNull(stream, nameof(stream));

			this.relativePath = relativePath;
			this.stream = stream;
		}
	}
}
