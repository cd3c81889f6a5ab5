/*
 * Describes the program from the assembly that holds this class: its folder, name and version,
 * read again on each access.
 */
using System.ComponentModel.Composition;
using System.IO;
using Octokit;

namespace GitHub.IO
{
    [Export(typeof(IProgram))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgramInfo : IProgram
    {
        public string ExecutingAssemblyDirectory
        {
            // Location is the full path of the loaded file; only its folder is returned.
            get { return Path.GetDirectoryName(typeof(ProgramInfo).Assembly.Location); }
        }

        public ProductHeaderValue ProductHeader
        {
            get
            {
                var assembly = typeof(ProgramInfo).Assembly.GetName();
                return new ProductHeaderValue(assembly.Name, assembly.Version.ToString());
            }
        }
    }
}
