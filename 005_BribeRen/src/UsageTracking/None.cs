/*
 * Sends and queues nothing: Track only notifies EventQueued listeners, so they still see every
 * tracked event.
 */
using System.Collections.Generic;
using Util;

namespace BribeRen.UsageTracking
{
    public class None : UsageTracker
    {
        public override string ServiceShortNameForLog 
        {
            get { return "NONE"; }
        }

        public override void Track(string eventName, Dictionary<string, string> parameters = null)
        {
            if (eventQueued != null) eventQueued(this, eventName, parameters);
        }
    }
}
