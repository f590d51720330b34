using System;

namespace Contracts
{
    /// <summary>
    /// Shell menu item structure
    /// </summary>
    public class ShellMenuItem
    {
        /// <summary>
        /// Menu item caption(header)
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Viewmodel attached to menu item, or null.
        /// </summary>
        public Object ScreenViewModel { get; set; }
    }
}
