/*
 * Shows a repository-browsing tab that switches between a login view and a browse view according
 * to its view model. Once activated, it wraps the view model's accounts in a sorted
 * ListCollectionView that feeds the account list. It turns grouping by group name on or off
 * whenever that view or ShowGroups changes, and keeps the selected account in sync both ways. A
 * refresh signal from the view model re-applies sorting, and every binding is disposed when the
 * control deactivates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Collections;
using GitHub.Helpers;
using System.Windows.Data;
using System.Globalization;
using System.ComponentModel;
using System.Reactive;

namespace GitHub.Views.Controls
{
    public partial class BrowseRepositoriesTab : UserControl, IViewFor<IBrowseRepositoriesViewModel>
    {
        public static readonly DependencyProperty RepositoriesViewProperty =
            DependencyProperty.Register("RepositoriesView", typeof(ListCollectionView), typeof(BrowseRepositoriesTab));

        public ListCollectionView RepositoriesView
        {
            get { return (ListCollectionView)GetValue(RepositoriesViewProperty); }
            set { SetValue(RepositoriesViewProperty, value); }
        }

        /// <summary>
        /// Sorts by GroupName descending, then accounts with IsUser true before false, then login
        /// ascending ignoring case; so two users "bob" and "Alice" in the same group list as Alice,
        /// bob.
        /// </summary>
        static readonly IComparer<BrowseRepositoriesAccountViewModel> accountsComparer =
            OrderedComparer<BrowseRepositoriesAccountViewModel>
            .OrderByDescending(x => x.GroupName)
            .ThenByDescending(x => x.Account.IsUser)
            .ThenBy(x => x.Login, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Groups accounts by GroupName and matches group names with ordinal string equality.
        /// </summary>
        class AccountListGroupDescription : GroupDescription
        {
            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                return ((BrowseRepositoriesAccountViewModel)item).GroupName;
            }

            public override bool NamesMatch(object groupName, object itemName)
            {
                return string.Equals((string)groupName, (string)itemName);
            }
        }

        public BrowseRepositoriesTab()
        {
            InitializeComponent();

            // Keeps ViewModel following DataContext; a DataContext of any other type sets
            // ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IBrowseRepositoriesViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.ShowLoginView, v => v.loginView.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowBrowseView, v => v.browseView.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedAccount, v => v.repositoriesList.DataContext));
                // Each new Accounts collection gets a fresh view, and the generic comparer is
                // wrapped because CustomSort takes a non-generic IComparer.
                d(this.OneWayBind(ViewModel, vm => vm.Accounts, v => v.RepositoriesView,
                    x => new ListCollectionView(x)
                    {
                        CustomSort = FakeNonGenericComparer.From(accountsComparer)
                    }));
                d(this.WhenAny(x => x.RepositoriesView, x => x.Value)
                    .BindTo(this, x => x.accountList.ItemsSource));
                // Fires when either the view or ShowGroups changes, so a newly created view
                // receives the current grouping state.
                d(this.WhenAny(x => x.RepositoriesView, x => x.ViewModel.ShowGroups,
                    (x, y) => Tuple.Create(x, y))
                    .Subscribe(x => ToggleViewGrouping(x.Item1.Value, x.Item2.Value)));
                d(this.Bind(ViewModel, vm => vm.SelectedAccount, v => v.accountList.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedAccount, v => v.repositoriesList.DataContext));
                // Refresh re-applies the custom sort and grouping to the current items.
                d(this.WhenAnyObservable(x => x.ViewModel.RefreshAccountsSignal)
                    .Subscribe(x => RepositoriesView.Refresh()));
                d(this.BindCommand(ViewModel, vm => vm.OpenLogIn, v => v.logInButton));
            });
        }

        /// <summary>
        /// Adds at most one group description and clears all of them when grouping is off, so
        /// repeated calls with the same flag change nothing; a null view, before any accounts are
        /// bound, is ignored.
        /// </summary>
        static void ToggleViewGrouping(ICollectionView view, bool shouldShowGroups)
        {
            if (view == null)
                return;

            var isGrouped = view.GroupDescriptions.Count > 0;

            if (shouldShowGroups && !isGrouped)
            {
                view.GroupDescriptions.Add(new AccountListGroupDescription());
            }
            else if (!shouldShowGroups)
            {
                if (isGrouped)
                {
                    view.GroupDescriptions.Clear();
                }
            }
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IBrowseRepositoriesViewModel),
                typeof(BrowseRepositoriesTab), new PropertyMetadata(null));

        public IBrowseRepositoriesViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IBrowseRepositoriesViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic access for ReactiveUI; a value that does not implement
        /// IBrowseRepositoriesViewModel stores null.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IBrowseRepositoriesViewModel; }
        }
    }
}
