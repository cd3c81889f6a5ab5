/*
 * Supplies the portable package manager with the Cef package name, expected version and libcef.dll
 * canary path, and extracts the Chromium archive on demand, loading libcef.dll once that
 * extraction sequence ends.
 */
using GitHub.IO;
using System;
using System.IO;
using System.Reactive.Linq;

namespace GitHub.Helpers
{
	public class ChromiumPackageManager : PortablePackageManager
	{
		public ChromiumPackageManager(IOperatingSystem operatingSystem, IProgram program, IZipArchive zipArchive) : base(operatingSystem, program, zipArchive)
		{
		}

		public IObservable<ProgressResult> ExtractChrome()
		{
			return ExtractPackageIfNeeded("chromium-pack.7z")
				.Finally(() => {
					GitHub.UI.Native.UnsafeNativeMethods.LoadLibrary(Path.Combine(GetPackageDestinationDirectory(false, true), "libcef.dll"));
				});
		}

		protected override string GetPathToCanary(string rootDir)
		{
			// A null root is replaced before Path.Combine, which would otherwise throw on a null
			// argument.
			return Path.Combine(rootDir ?? "___NOTHERE___LOL", "libcef.dll");
		}

		protected override string GetPackageName()
		{
			return "Cef";
		}

		protected override string GetExpectedVersion()
		{
			return "115967";
		}
	}
}
