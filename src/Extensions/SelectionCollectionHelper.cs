using System.Collections.Generic;
using ReactiveUI;

namespace GitHub.Extensions
{
    /// <summary>
    /// A list for the UI with one selected item (or none), which can be moved up and down the list.
    /// </summary>
    public class SelectionCollectionHelper<T> : ReactiveObject where T : class
    {
        ReactiveList<T> items;
        T selectedItem;

        public SelectionCollectionHelper()
            : this(null)
        {
        }

        public SelectionCollectionHelper(IEnumerable<T> items)
        {
            this.items = items == null ? new ReactiveList<T>() : new ReactiveList<T>(items);
        }

        public ReactiveList<T> Items
        {
            get { return items; }
            protected set { this.RaiseAndSetIfChanged(ref items, value); }
        }

        public T SelectedItem
        {
            get { return selectedItem; }
            set
            {
                var wasSelected = IsItemSelected;
                this.RaiseAndSetIfChanged(ref selectedItem, value);
                if (wasSelected != IsItemSelected)
                    this.RaisePropertyChanged("IsItemSelected");
            }
        }

        /// <summary>
        /// True while SelectedItem is set.
        /// </summary>
        public bool IsItemSelected
        {
            get { return selectedItem != null; }
        }

        public void AddRange(IEnumerable<T> range)
        {
            Items.AddRange(range);
        }

        /// <summary>
        /// Selects the item after the selected one (the first item when none is selected). When
        /// there is no next item, null is selected if selectNullIfNoneExists is true; otherwise
        /// the selection is kept. Returns the selection.
        /// </summary>
        public T SelectNext(bool selectNullIfNoneExists = true)
        {
            var next = Items.IndexOf(SelectedItem) + 1;
            if (next < Items.Count)
                SelectedItem = Items[next];
            else if (selectNullIfNoneExists)
                SelectedItem = null;
            return SelectedItem;
        }

        /// <summary>
        /// Selects the item before the selected one; at the top of the list, or with nothing
        /// selected, the selection is kept. Returns the selection.
        /// </summary>
        public T SelectPrevious()
        {
            var previous = Items.IndexOf(SelectedItem) - 1;
            if (previous >= 0)
                SelectedItem = Items[previous];
            return SelectedItem;
        }
    }
}
