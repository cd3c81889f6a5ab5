// Stand-in for Caliburn.Micro 2.x/3.x (synchronous API): the screen-lifecycle contracts the program names.
using System;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public interface INotifyPropertyChangedEx : INotifyPropertyChanged
    {
        bool IsNotifying { get; set; }
        void NotifyOfPropertyChange(string propertyName);
        void Refresh();
    }

    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    /// <summary>
    /// Caliburn.Micro's IActivate also declares an Activated event, which this stub leaves out.
    /// </summary>
    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }

    public interface IGuardClose : IClose
    {
        void CanClose(Action<bool> callback);
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, INotifyPropertyChangedEx
    {
    }

    public interface IConductor : INotifyPropertyChangedEx
    {
        void ActivateItem(object item);
        void DeactivateItem(object item, bool close);
    }
}
