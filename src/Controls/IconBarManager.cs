using System.Collections.Generic;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Decides what a click in the icon bar does to the breakpoints: the clicked line is added
    /// when it has none and removed when it has one.
    /// </summary>
    public class IconBarManager
    {
        /// <summary>
        /// Toggles the 1-based line number in breakpointList; returns true when the line now has a
        /// breakpoint.
        /// </summary>
        public bool ToggleBreakpoint(List<short> breakpointList, short lineNumber)
        {
            if (breakpointList.Remove(lineNumber))
            {
                return false;
            }

            breakpointList.Add(lineNumber);
            return true;
        }
    }
}
