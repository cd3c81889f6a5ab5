// Stand-in for Caliburn.Micro 2.x/3.x Screen: the activate / deactivate / close lifecycle with its virtual
// hooks (OnInitialize, OnActivate, OnDeactivate), the close guard and the parent link.
using System;

namespace Caliburn.Micro
{
    public class Screen : PropertyChangedBase, IScreen, IChild
    {
        object parent;
        string displayName;
        bool isActive;
        bool isInitialized;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public virtual object Parent
        {
            get { return parent; }
            set { parent = value; NotifyOfPropertyChange("Parent"); }
        }

        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; NotifyOfPropertyChange("DisplayName"); }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set { isActive = value; NotifyOfPropertyChange("IsActive"); }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            private set { isInitialized = value; NotifyOfPropertyChange("IsInitialized"); }
        }

        void IActivate.Activate()
        {
            if (IsActive)
                return;

            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
        }

        void IDeactivate.Deactivate(bool close)
        {
            // An inactive screen that was once shown may still be closed; a never-activated one is left alone.
            if (!IsActive && !(IsInitialized && close))
                return;

            IsActive = false;
            OnDeactivate(close);
        }

        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        // With a conducting parent the parent closes this screen (consulting CanClose); otherwise the screen
        // just closes itself. There are no views to close here.
        public virtual void TryClose(bool? dialogResult = null)
        {
            var conductor = Parent as IConductor;
            if (conductor != null)
                conductor.DeactivateItem(this, true);
            else
                ((IDeactivate)this).Deactivate(true);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }
}
