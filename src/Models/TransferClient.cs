/*
 * A plain holder for a total count and a transferred count.
 */
namespace Launcher.Models
{
    public class TransferClient
    {
        public int Count { get; set; } 
        public int CountTransfer { get; set; }
    }
}
