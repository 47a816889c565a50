/*
 * Base for trackers that send events one at a time from a persisted queue. Track appends the event
 * and starts processing. Processing waits until the asynchronous fingerprint callback in
 * Initialize has set DeviceId, then sends the head of the queue and continues from each send's
 * callback. The processing flag keeps at most one send chain running.
 */
using System;
using System.Collections.Generic;
using Util;

namespace BribeRen.UsageTracking
{
    public abstract class QueuedUsageTracker : UsageTracker
    {
        /// <summary>
        /// Subclass constructors call this after setting their own fields, because the fingerprint
        /// callback may start sending. A fingerprint that hashes to null still yields DeviceId "-",
        /// so a missing fingerprint does not hold the queue back for good.
        /// </summary>
        public void Initialize()
        {
            DLog.WriteLine(ServiceShortNameForLog + " loading queued tracking events...");
            eventQueue.Load(FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.TrackingEventQueueFilePath));
            DLog.WriteLine(ServiceShortNameForLog + " generating device id...");

            Device.GenerateFingerPrintAsync((deviceFingerPrint) =>
            {
                DeviceId = EncryptedHash(deviceFingerPrint) ?? "-";
                DLog.WriteLine(ServiceShortNameForLog + " device id: " + DeviceId);
                if (!processing)
                {
                    ProcessEventQueue();
                }
            });
        }

        public override void Track(string eventName, Dictionary<string,string> parameters = null)
        {
            eventQueue.Enqueue(new Event(eventName, parameters, DateTime.Now));
            if (eventQueued != null) eventQueued(this, eventName, parameters);
            if (!processing)
            {
                ProcessEventQueue();
            }
        }

        /// <summary>
        /// True from the first dequeue until the chain stops, either because the queue is empty or
        /// because a send failed.
        /// </summary>
        protected bool processing = false;

        private void ProcessEventQueue()
        {
            // Events tracked before the device id exists stay queued; the fingerprint callback
            // starts processing them later.
            if (DeviceId == null)
            {
                return;
            }

            if (eventQueue.Count > 0)
            {
                processing = true;

                var trackingEvent = eventQueue.Dequeue();

                SendEvent(trackingEvent, (result) =>
                {
                    DLog.WriteLine(string.Format(ServiceShortNameForLog + " Tracking result: {0}, Event name: {1}", result.ToString(), trackingEvent.name));

                    // Ignored counts like success: the event is dropped and the next one is sent.
                    if ((result == SendEventResult.Successful) || (result == SendEventResult.Ignored))
                    {
                        if (eventQueue.Count > 0)
                        {
                            ProcessEventQueue();
                        }
                        else
                        {
                            processing = false;
                        }
                    }
                    else
                    {
                        // A failed event goes back to the end of the queue and processing stops.
                        // It resumes only on the next Track call or Initialize callback, so a
                        // failing service is not retried in a tight loop.
                        eventQueue.Enqueue(trackingEvent);
                        processing = false;
                    }
                });
            }
        }

        protected abstract void SendEvent(Event trackingEvent, Action<SendEventResult> resultCallback);

        protected enum SendEventResult
        {
            CouldNotSend = 0,
            Successful = 1,
            Ignored = 2
        }
    }
}
