/*
 * Checks that IconBarManager.ToggleBreakpoint flips one line in a list of breakpoint lines parsed
 * from strings. It returns false when it removes a line and true when it adds one.
 */
using System;
using System.Collections.Generic;
using FlexiDesktop.Controls;
using Xunit;

namespace FlexiDesktop.Tests
{
    public class BreakpointTests
    {
        [Fact]
        public void MarginClickTogglesTheLineInTheBreakpointsTheDebuggerSends()
        {
            // DebuggerForm.parseData fills the list from the server's "breakpoints" strings;
            // Button_Click sorts it and sends it as "breakpoints".
            List<short> breakpointList = new List<short>();
            foreach (string breakpoint in new[] { "7", "2" })
            {
                breakpointList.Add(Convert.ToInt16(breakpoint));
            }
            IconBarManager manager = new IconBarManager();

            Assert.False(manager.ToggleBreakpoint(breakpointList, 7));
            Assert.True(manager.ToggleBreakpoint(breakpointList, 5));
            // The test does not check where ToggleBreakpoint puts the new line; sorting first, as
            // Button_Click does, makes {2, 5} hold either way.
            breakpointList.Sort();

            Assert.Equal(new short[] { 2, 5 }, breakpointList.ToArray());
        }
    }
}
