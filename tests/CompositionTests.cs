using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GitHub.AppStartup;
using Xunit;

namespace GitHub.Tests
{
    // The start (job 1): the container that the bootstrapper builds composes every exported part that
    // needs no WPF type. A part that fails for want of an export fails the test when a class for
    // that contract exists (it lost its [Export]), and so does a contract exported twice where one is
    // imported; a contract with no class at all is not written yet and its importers are skipped.
    public class CompositionTests : IDisposable
    {
        readonly string appData = Path.Combine(Path.GetTempPath(), "compose-" + Guid.NewGuid().ToString("N"));
        readonly string xdgDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public CompositionTests()
        {
            // The shared caches and the message folder open under the local application data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdgDataHome);
            if (Directory.Exists(appData))
                Directory.Delete(appData, true);
        }

        [Fact]
        public void EveryExportedPartComposesOrWaitsForAContractNoClassImplementsYet()
        {
            var failures = new List<string>();
            var skipped = new List<string>();
            var getInstance = Caliburn.Micro.IoC.GetInstance;
            using (var container = Bootstrapper.CreateContainer())
            try
            {
                // Parts that ask the app context for a service at construction reach the container
                // through Caliburn's IoC, as the bootstrapper wires it.
                Caliburn.Micro.IoC.GetInstance = (service, key) => container.GetExportedValues<object>(
                    string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key).FirstOrDefault();
                // A contract exported more than once may only be imported as many.
                var parts = container.Catalog.Parts.ToList();
                var imports = parts.SelectMany(x => x.ImportDefinitions).ToList();
                failures.AddRange(parts.SelectMany(x => x.ExportDefinitions)
                    .GroupBy(x => x.ContractName)
                    .Where(x => x.Count() > 1)
                    .Where(x => !imports.Any(i => i.ContractName == x.Key) || imports.Any(i => i.ContractName == x.Key && i.Cardinality != ImportCardinality.ZeroOrMore))
                    .Select(x => x.Key + ": exported " + x.Count() + " times"));

                var contracts = parts.SelectMany(x => x.ExportDefinitions).Select(x => x.ContractName).Distinct().OrderBy(x => x);
                foreach (var contract in contracts)
                {
                    try
                    {
                        foreach (var value in container.GetExportedValues<object>(contract))
                            Assert.NotNull(value);
                    }
                    catch (Exception ex)
                    {
                        var reason = Describe(ex);
                        if (reason == null)
                            skipped.Add(contract);
                        else
                            failures.Add(contract + ": " + reason);
                    }
                }
            }
            finally
            {
                Caliburn.Micro.IoC.GetInstance = getInstance;
            }

            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures) + Environment.NewLine + "skipped: " + string.Join(", ", skipped));
        }

        // Null when the failure is one the test allows: a part that needs WPF, or a contract that no
        // class implements yet (or only one that needs WPF).
        static string Describe(Exception ex)
        {
            var all = Flatten(ex).ToList();
            if (all.Any(NeedsWpf))
                return null;

            var messages = string.Join(" | ", all.Select(x => x.GetType().Name + ": " + x.Message.Replace(Environment.NewLine, " ")));
            if (messages.Contains("More than one export was found"))
                return messages;

            var missing = all.SelectMany(x => Regex.Matches(x.Message, @"No exports were found that match the constraint:\s+ContractName\s+(\S+)").Cast<Match>())
                .Select(x => x.Groups[1].Value)
                .Distinct()
                .ToList();
            if (missing.Count == 0 || all.Any(x => !(x is CompositionException) && !(x is ImportCardinalityMismatchException) && !(x is ComposablePartException)))
                return messages;

            var unexported = missing.SelectMany(contract => ProgramTypes.Value
                    .Where(type => type.IsClass && !type.IsAbstract && type.Namespace != "GitHub.SampleData"
                        && type.GetInterfaces().Concat(new[] { type }).Any(x => x.FullName == contract)
                        && !type.IsDefined(typeof(ExportAttribute), false))
                    .Select(type => contract + " (implemented by " + type.FullName + ", which exports nothing)"))
                .ToList();
            return unexported.Count == 0 ? null : string.Join(", ", unexported);
        }

        static bool NeedsWpf(Exception ex)
        {
            return (ex is FileNotFoundException || ex is TypeLoadException || ex is FileLoadException)
                && (ex.Message.Contains("Presentation") || ex.Message.Contains("WindowsBase") || ex.Message.Contains("System.Xaml"));
        }

        static readonly Lazy<IList<Type>> ProgramTypes = new Lazy<IList<Type>>(() =>
            new[] { typeof(Bootstrapper).Assembly, typeof(GitHub.UI.Octicon).Assembly }.SelectMany(assembly =>
            {
                try
                {
                    return assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(x => x != null).ToArray();
                }
            }).ToList());

        static IEnumerable<Exception> Flatten(Exception ex)
        {
            if (ex == null)
                yield break;
            yield return ex;
            var composition = ex as CompositionException;
            if (composition != null)
                foreach (var inner in composition.Errors.SelectMany(x => Flatten(x.Exception)))
                    yield return inner;
            foreach (var inner in Flatten(ex.InnerException))
                yield return inner;
        }
    }
}
