using ELREVEX.DebugTools.SerialPortMonitor;
using Xunit;

namespace ELREVEX.Tests.DebugTools
{
    /// <summary>
    /// The terminal's history of entered lines (J21), walked as the terminal's input box walks it:
    /// Up and Down keys, the mouse wheel.
    /// </summary>
    public class StringHistoryTests
    {
        private static StringHistory Entered(params string[] lines)
        {
            var history = new StringHistory();
            foreach (var line in lines)
                history.Put(line);
            return history;
        }

        [Fact]
        public void UpWalksBackToTheOldestLineAndDownForwardToAnEmptyLine()
        {
            var history = Entered("S", "t", "F");

            Assert.Equal("F", history.GetPrevious());
            Assert.Equal("t", history.GetPrevious());
            Assert.Equal("S", history.GetPrevious());
            Assert.Equal("S", history.GetPrevious());
            Assert.Equal("t", history.GetNext());
            Assert.Equal("F", history.GetNext());
            Assert.Equal("", history.GetNext());
            Assert.Equal("", history.GetNext());
        }

        [Theory]
        // Blank lines and a repeat of the newest line are not kept twice.
        [InlineData(new[] { "S", "", "S", "t" }, 1, "t")]
        [InlineData(new[] { "S", "", "S", "t" }, 2, "S")]
        [InlineData(new[] { "S", "", "S", "t" }, 3, "S")]
        // A wheel turn towards the user (negative) from the newest line goes past it to the empty line.
        [InlineData(new[] { "S", "t" }, -1, "")]
        public void WheelStepsMoveThroughTheKeptLines(string[] lines, int steps, string expected)
        {
            var history = Entered(lines);

            history.GoBack(steps);

            Assert.Equal(expected, history.GetCurrent());
        }

        [Fact]
        public void PuttingALineReturnsToTheEmptyLineAfterTheNewest()
        {
            var history = Entered("S", "t");
            history.GetPrevious();
            history.GetPrevious();

            history.Put("t");

            Assert.Equal("", history.GetCurrent());
            Assert.Equal("t", history.GetPrevious());
        }
    }
}
