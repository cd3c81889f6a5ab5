using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using GitHub.Extensions;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Screens (the dashboard conducts its screens; dialogs validate their fields): activation,
    // deactivation and the close guard through a ReactiveConductor, and validation of a ReactiveScreen.
    public class ScreenTests
    {
        [Fact]
        public void ConductorActivatesDeactivatesAndAsksBeforeClosingItsScreen()
        {
            var conductor = new ReactiveConductor<IScreen>();
            var changes = new List<string>();
            conductor.Changed.Subscribe(x => changes.Add(x.PropertyName));
            ((IActivate)conductor).Activate();
            var first = new Page();
            var second = new Page();

            conductor.ActivateItem(first);
            Assert.True(first.IsActive);
            Assert.Same(conductor, first.Parent);
            Assert.Contains("ActiveItem", changes);

            first.MayClose = false;
            conductor.ActivateItem(second);
            Assert.Same(first, conductor.ActiveItem);
            Assert.False(second.IsActive);

            first.MayClose = true;
            conductor.ActivateItem(second);
            Assert.Equal(new[] { "activate", "close" }, first.Events);
            Assert.True(second.IsActive);

            ((IDeactivate)conductor).Deactivate(false);
            second.TryClose();
            Assert.Equal(new[] { "activate", "deactivate", "close" }, second.Events);
            Assert.Null(conductor.ActiveItem);
        }

        [Fact]
        public void ScreenValidatesAChangedPropertyAndReportsIsValid()
        {
            var form = new Form();
            bool? valid = null;
            form.WhenAny(x => x.IsValid, x => x.Value).Subscribe(x => valid = x);

            Assert.False(form.Validate());
            Assert.Equal("Please enter a name", form["Name"]);
            Assert.False(valid);

            form.Name = "monalisa";
            Assert.True(valid);
            Assert.Null(form.Error);
        }

        class Page : ReactiveScreen
        {
            public Page()
            {
                MayClose = true;
                Events = new List<string>();
            }

            public bool MayClose { get; set; }
            public List<string> Events { get; private set; }

            public override void CanClose(Action<bool> callback)
            {
                callback(MayClose);
            }

            protected override void OnActivate()
            {
                Events.Add("activate");
            }

            protected override void OnDeactivate(bool close)
            {
                Events.Add(close ? "close" : "deactivate");
            }
        }

        class Form : ReactiveScreen
        {
            string name;

            [Required(ErrorMessage = "Please enter a name")]
            public string Name
            {
                get { return name; }
                set { this.RaiseAndSetIfChanged(ref name, value); }
            }
        }
    }
}
