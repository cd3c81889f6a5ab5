/*
 * Checks that a ReactiveScreen subclass validates its DataAnnotations attributes. An empty
 * required Name fails with the attribute's message, and setting it revalidates the form so IsValid
 * turns true and Error clears.
 */
using System;
using System.ComponentModel.DataAnnotations;
using GitHub.Extensions;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Dialogs validate their fields: validation of a ReactiveScreen.
    public class ScreenTests
    {
        [Fact]
        public void ScreenValidatesAChangedPropertyAndReportsIsValid()
        {
            var form = new Form();
            bool? valid = null;
            // valid follows every IsValid value the form reports after this subscription.
            form.WhenAny(x => x.IsValid, x => x.Value).Subscribe(x => valid = x);

            Assert.False(form.Validate());
            Assert.Equal("Please enter a name", form["Name"]);
            Assert.False(valid);

            form.Name = "monalisa";
            Assert.True(valid);
            Assert.Null(form.Error);
        }

        class Form : ReactiveScreen
        {
            string name;

            [Required(ErrorMessage = "Please enter a name")]
            public string Name
            {
                get { return name; }
                // RaiseAndSetIfChanged raises the change notification. The Assert.True(valid)
                // right after the assignment shows the screen revalidates on it.
                set { this.RaiseAndSetIfChanged(ref name, value); }
            }
        }
    }
}
