/*
 * License chooser with a list of software license view models and a settable selection.
 */
using System.Collections.Generic;

namespace GitHub.ViewModels
{
    public interface ILicenseViewModel
    {
        IList<ISoftwareLicenseViewModel> Licenses { get; }
        ISoftwareLicenseViewModel SelectedLicense { get; set; }
    }
}
