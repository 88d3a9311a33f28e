/*
 * A plain holder for three strings named Public, System and Action.
 */
using System;

namespace Launcher.Models
{
    public class Communication
    {
        public string Public { get; set; }
        public string System { get; set; }
        public string Action { get; set; }
    }
}
