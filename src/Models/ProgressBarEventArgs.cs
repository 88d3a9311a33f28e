/*
 * Event arguments that carry a single integer named Global.
 */
namespace Launcher.Models
{
    using System;
    using System.Windows;
    public class ProgressBarEventArgs : EventArgs
    {
        public int Global { get; set; }
    }
}
