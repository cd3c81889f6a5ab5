using GitHub.Extensions;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Creating or publishing a repository offers the signed-in accounts as owners
    // through SelectableCollectionView: local items are left out, the first account is selected,
    // accounts added later appear, and the selection moves through the list (null past the end
    // unless the selection is to be kept).
    public class OwnerSelectionTests
    {
        class Owner : ReactiveObject, ISelectable
        {
            public bool IsLocal { get; set; }
            public bool IsSelected { get; set; }
        }

        [Fact]
        public void FirstRemoteOwnerIsSelectedAndTheSelectionMovesThroughTheList()
        {
            var local = new Owner { IsLocal = true };
            var me = new Owner();
            var org = new Owner();
            var accounts = new ReactiveList<Owner> { local, me, org };

            var owners = new SelectableCollectionView<Owner>(accounts, x => !x.IsLocal);

            Assert.Equal(new[] { me, org }, owners.Items);
            Assert.Same(me, owners.SelectedItem);
            Assert.True(owners.IsItemSelected);

            var team = new Owner();
            accounts.Add(team);
            Assert.Equal(new[] { me, org, team }, owners.Items);

            Assert.Same(org, owners.SelectNext());
            Assert.Same(me, owners.SelectPrevious());
            Assert.Same(me, owners.SelectPrevious());
            owners.SelectedItem = team;
            Assert.Same(team, owners.SelectNext(false));
            Assert.Null(owners.SelectNext());
            Assert.False(owners.IsItemSelected);
        }
    }
}
