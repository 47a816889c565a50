/*
 * Keeps tracking events in a first-in, first-out queue and persists it to a file as one serialized
 * event per line. Events older than StorageTime, which is seven days unless changed, are pruned
 * after loading and before every save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BribeRen.UsageTracking
{
    public class EventQueue
    {
        public TimeSpan StorageTime { get; set; }

        protected Queue<Event> queue = new Queue<Event>();

        public EventQueue() 
        {
            StorageTime = TimeSpan.FromDays(7);
        }

        public void Enqueue(Event e)
        {
            queue.Enqueue(e);
        }

        public Event Dequeue()
        {
            return queue.Dequeue();
        }

        /// <summary>
        /// An event expires once creationTime plus StorageTime lies before the current local time;
        /// with the default, an event created eight days ago is dropped. The queue is rebuilt from
        /// the filtered list, so the order of the remaining events is kept.
        /// </summary>
        protected void RemoveOldElements()
        {
            var newList = queue.ToList();
            newList.RemoveAll((e) =>
            {
                var expiryDate = e.creationTime.Add(StorageTime);
                var remove = expiryDate.CompareTo(DateTime.Now) < 0;
                return remove;
            });
            queue = new Queue<Event>(newList);
        }

        public int Count { get { return queue.Count; } }

        /// <summary>
        /// The queue is cleared even when the file does not exist, so loading always discards the
        /// events held in memory.
        /// </summary>
        public void Load(string fileName)
        {
            queue.Clear();
            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                using (var reader = new StreamReader(fileName))
                {
                    string serializedEvent = null;
                    do
                    {
                        serializedEvent = reader.ReadLine();
                        if (serializedEvent != null)
                        {
                            Event e = new Event(serializedEvent);
                            queue.Enqueue(e);
                        }
                    }
                    while (serializedEvent != null);
                }
                RemoveOldElements();
            }
        }

        public void Save(string fileName)
        {
            RemoveOldElements();
            // Passing false overwrites the file, so afterwards it holds exactly the pruned queue.
            using (var writer = new StreamWriter(fileName, false))
            {
                foreach (var e in queue)
                {
                    var serializedEvent = e.Serialize();
                    writer.WriteLine(serializedEvent);
                }
            }
        }
    }
}
