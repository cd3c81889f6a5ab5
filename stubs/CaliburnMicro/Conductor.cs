// Stand-in for Caliburn.Micro 2.x/3.x Conductor<T>: a screen that owns one active item, closes the previous
// item (if its CanClose guard allows) when another is activated, and passes its own activation on to it.
using System;

namespace Caliburn.Micro
{
    public class Conductor<T> : Screen, IConductor where T : class
    {
        T activeItem;

        public T ActiveItem
        {
            get { return activeItem; }
            set { ActivateItem(value); }
        }

        /// <summary>
        /// Unlike Caliburn.Micro, this stub raises no ActivationProcessed event after an attempt,
        /// whether the change went through or not. It also has no CloseStrategy: the active item's
        /// own CanClose is asked directly.
        /// </summary>
        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(activeItem))
            {
                if (IsActive)
                    Activate(item);
                return;
            }

            Guard(activeItem, canClose =>
            {
                if (canClose)
                    ChangeActiveItem(item, true);
            });
        }

        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null || !item.Equals(activeItem))
                return;

            if (!close)
            {
                Deactivate(item, false);
                return;
            }

            Guard(item, canClose =>
            {
                if (canClose)
                    ChangeActiveItem(null, true);
            });
        }

        void IConductor.ActivateItem(object item)
        {
            ActivateItem((T)item);
        }

        void IConductor.DeactivateItem(object item, bool close)
        {
            DeactivateItem(item as T, close);
        }

        public override void CanClose(Action<bool> callback)
        {
            Guard(activeItem, callback);
        }

        protected override void OnActivate()
        {
            Activate(activeItem);
        }

        protected override void OnDeactivate(bool close)
        {
            Deactivate(activeItem, close);
        }

        void ChangeActiveItem(T item, bool closePrevious)
        {
            Deactivate(activeItem, closePrevious);

            var child = item as IChild;
            if (child != null && child.Parent != this)
                child.Parent = this;

            if (IsActive)
                Activate(item);

            activeItem = item;
            NotifyOfPropertyChange("ActiveItem");
        }

        static void Guard(T item, Action<bool> callback)
        {
            var guard = item as IGuardClose;
            if (guard != null)
                guard.CanClose(callback);
            else
                callback(true);
        }

        static void Activate(T item)
        {
            var activate = item as IActivate;
            if (activate != null)
                activate.Activate();
        }

        static void Deactivate(T item, bool close)
        {
            var deactivate = item as IDeactivate;
            if (deactivate != null)
                deactivate.Deactivate(close);
        }
    }
}
