/*
 * Carries the name of a key to be added to an event's handlers.
 */
using System;

namespace Evnolio.SDK.UI
{
    public class AddKeyEventArgs : EventArgs
    {
        public string Name { get; private set; }

        public AddKeyEventArgs(string name)
        {
            Name = name;
        }
    }
}
