/*
 * Exposes the running assembly's version, a release label and a commit hash as change-notifying
 * properties, all filled once in the constructor; the shared MEF export gives importers in one
 * container the same instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reflection;
using ReactiveUI;

namespace GitHub.ViewModels
{
	[Export(typeof(IAppVersionProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class AppVersionProvider : ReactiveObject, IAppVersionProvider
	{
		private string _sha;
		private string _shortSha;
		private Version _version;
		private string _release;

		public string Sha
		{
			get { return _sha; }
			// RaiseAndSetIfChanged stores the value and raises a change notification only when it
			// differs; the private setters are used only by the constructor.
			private set { this.RaiseAndSetIfChanged(ref _sha, value); }
		}

		public string ShortSha
		{
			get { return _shortSha; }
			private set { this.RaiseAndSetIfChanged(ref _shortSha, value); }
		}

		public Version Version
		{
			get { return _version; }
			private set { this.RaiseAndSetIfChanged(ref _version, value); }
		}

		public string Release
		{
			get { return _release; }
			private set { this.RaiseAndSetIfChanged(ref _release, value); }
		}

		public AppVersionProvider()
		{
			var assembly = Assembly.GetExecutingAssembly();

			Version = assembly.GetName().Version;
			Release = string.Format(CultureInfo.CurrentCulture, "{0} ({1})",
                assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description, assembly.GetName().Version);

			Sha = "bc4735a097cc8cc1e98a3dddd8ca10ffd83cbb68";
			ShortSha = Sha.Substring(0, 7);
		}
	}
}
