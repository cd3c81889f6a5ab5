/*
 * CommitMessage is expected to split raw text into a summary and details. Carriage returns and the
 * blank lines between the parts are dropped, and detail lines are rejoined with the platform
 * newline. Details that hold only whitespace become null and play no part in equality.
 */
using GitHub.Models;
using Xunit;

namespace GitHub.Tests
{
    // The commit form and "undo most recent commit" split a message into summary and details.
    public class CommitMessageTests
    {
        [Fact]
        public void SplitsSummaryFromDetailsAcrossBlankLinesAndCrLf()
        {
            var message = new CommitMessage("Fix the build\r\n\r\n\r\nFirst line\r\nSecond line\r\n");

            Assert.Equal("Fix the build", message.Summary);
            Assert.Equal("First line" + System.Environment.NewLine + "Second line", message.Details);
        }

        [Fact]
        public void WhitespaceOnlyDetailsAreNullAndEqualityIgnoresThem()
        {
            var message = new CommitMessage("Summary\n\n   \n");

            Assert.Null(message.Details);
            // Equal to a message built from the summary alone because the whitespace-only details
            // became null, while real details make the next pair unequal.
            Assert.Equal(new CommitMessage("Summary"), message);
            Assert.NotEqual(new CommitMessage("Summary\n\nbody"), message);
        }
    }
}
