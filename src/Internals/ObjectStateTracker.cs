/*
 * Holds per-object lifecycle data: a state that starts at Closed, an entry count, an in-use flag
 * and a name. Parameter classes lock on the tracker instance and tag their exceptions with its
 * Name.
 */
#pragma warning disable 1591

using System;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Properties;


namespace Basler.Pylon.Internals
{
    internal class ObjectStateTracker
    {
        public State ObjectState { get; set; }

        public int EntryCount { get; set; }

        public bool FlagInUse { get; set; }

        public String? Name { get; set; }      // Name of the object this state tracker belongs to.

        internal ObjectStateTracker(object master)
        {
            _master = master;
            this.ObjectState = State.Closed;
            EntryCount = 0;
            FlagInUse = false;
            Name = null;
        }

        private object _master;
    }
}
