/*
 * Tracks how fast a backup copies data. Callers push byte increments through the write-only
 * CopiedBytes property, which keeps a list of timestamped running totals trimmed to about the last
 * three seconds. Transferrate reads the oldest and newest totals from that list to get a recent
 * rate. AverageRate divides the newest total by the time since construction. One lock on the list
 * covers the writer and both readers.
 */
using System;
using System.Collections.Generic;

namespace PribeZa.Tools
{
    public class BackupSpeed
    {
        /// <summary>
        /// A snapshot of the running byte total at one moment; rates come from the difference
        /// between two snapshots.
        /// </summary>
        private struct CopyEntry
        {
            public CopyEntry(DateTime entryFrom, long totalCopiedBytes)
            {
                this.EntryFrom = entryFrom;
                this.TotalCopiedBytes = totalCopiedBytes;
            }

            public DateTime EntryFrom;
            public long TotalCopiedBytes;
        }

        private DateTime _firstCopy;
        private List<CopyEntry> _calculationBase;

        public BackupSpeed()
        {
            // The start time for AverageRate, plus a zero-byte baseline entry, so the first real
            // write already gives a pair to measure between.
            _firstCopy = DateTime.Now;
            _calculationBase = new List<CopyEntry>();
            _calculationBase.Add(new CopyEntry(DateTime.Now, 0));
        }

        public long CopiedBytes
        {
            // The value is an increment since the last call, not a total; it is added to the
            // running total.
            set
            {
                lock (_calculationBase)
                {
                    // keep copy size in current check batch
                    CopyEntry entry = _calculationBase[_calculationBase.Count - 1];
                    // A tick is 100 ns, so writes within 1000 ticks (0.1 ms) of the last entry are
                    // merged into it rather than adding a new entry.
                    if (entry.EntryFrom.Ticks + 1000 > DateTime.Now.Ticks)
                    {
                        entry.TotalCopiedBytes += value;
                        // CopyEntry is a struct, so entry is a copy and must be stored back or the
                        // addition is lost.
                        _calculationBase[_calculationBase.Count - 1] = entry;
                    }
                    else
                    {
                        var newEntry = new CopyEntry(DateTime.Now, entry.TotalCopiedBytes + value);
                        _calculationBase.Add(newEntry);

                        // remove entries older than 3 seconds
                        if (_calculationBase.Count > 2)
                        {
                            // Drops entries from the front while they are more than 3 seconds
                            // older than the new one, stopping at the first recent entry and never
                            // going below two entries, so Transferrate still has a pair.
                            do
                            {
                                var firstEntry = _calculationBase[0];
                                if (firstEntry.EntryFrom.AddSeconds(3) < newEntry.EntryFrom)
                                {
                                    _calculationBase.Remove(firstEntry);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            while (_calculationBase.Count > 2);
                        }
                    }
                }
            }
        }

        public long Transferrate
        {
            get
            {
                lock (_calculationBase)
                {
                    if (_calculationBase.Count < 2)
                    {
                        return 0;
                    }

                    var lastEntry = _calculationBase[_calculationBase.Count - 1];
                    var firstEntry = _calculationBase[0];
                    var diff = lastEntry.EntryFrom.Subtract(firstEntry.EntryFrom);
                    var bytes = lastEntry.TotalCopiedBytes - firstEntry.TotalCopiedBytes;
                    // Gives KB per second, truncated, e.g. totals 0 and 3,145,728 bytes three
                    // seconds apart give 1,048,576 bytes/s, then 1024.
                    var rate = (long)(bytes / diff.TotalSeconds) / 1024;

                    return rate;
                }
            }
        }

        public long AverageRate
        {
            get
            {
                lock (_calculationBase)
                {
                    if (_calculationBase.Count < 2)
                    {
                        return 0;
                    }

                    var lastEntry = _calculationBase[_calculationBase.Count - 1].EntryFrom;
                    var diff = lastEntry.Subtract(_firstCopy);
                    // Uses the whole running total since construction, not just the trimmed
                    // window.
                    var rate = (long)(_calculationBase[_calculationBase.Count - 1].TotalCopiedBytes / diff.TotalSeconds) / 1024;

                    return rate;
                }
            }
        }
    }
}
