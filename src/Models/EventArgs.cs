/*
 * Event arguments that carry one value, set only through the constructor.
 */
using System;

namespace Launcher.Models
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T val)
        {
            Value = val;
        }
        public T Value { get; private set; }
    }
}
