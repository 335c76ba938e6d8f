/*
 * Keeps only the latest lines, up to capacity, dropping the oldest first; with capacity 10, the
 * eleventh WriteLine removes the first line.
 */
using System.Collections.Generic;

namespace Updater
{
    public class Top10Listener
    {
        private int capacity;
        private Queue<string> lines = new Queue<string>();

        public Top10Listener(int capacity)
        {
            this.capacity = capacity;
        }

        public void WriteLine(string line)
        {
            lines.Enqueue(line);
            if (lines.Count > capacity)
            {
                lines.Dequeue();
            }
        }
    }
}
