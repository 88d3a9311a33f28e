/*
 * Progress snapshot: Value out of MaxValue, a message, and the related DownloadState.
 */
using System.Windows;

namespace Launcher.Models
{
    public class ActionState
    {
        public long MaxValue { get; set; }
        public long Value { get; set; }
        public string Message { get; set; }

        public DownloadState DownloadState { get; set; }
    }
}
