using System;
using System.Collections.Generic;
using System.Linq;
using SPA.Pages;

namespace SPA.App_Code
{
    /// <summary>
    /// Keeps weak references to MasterPage instances so that listing a page never keeps it alive.
    /// Dead entries are dropped on each lookup and add.
    /// </summary>
    public class WeakReferenceJournal
    {
        private object _syncLock = new object();
        private List<WeakReference> _journalHistory = new List<WeakReference>();

        public MasterPage this[string pageID]
        {
            get
            {
                lock (_syncLock)
                {
                    // Pruned under the lock, as in Add, so a page added meanwhile is not lost.
                    PruneList();
                    return GetInternal(pageID);
                }
            }
        }

        public void Add(MasterPage page)
        {
            lock (_syncLock)
            {
                // Dead references are dropped before the duplicate check, so a collected page with
                // the same PageID does not block a new one.
                PruneList();
                if (!ContainsInternal(page))
                {
                    _journalHistory.Add(new WeakReference(page));
                }
            }
        }

        private bool ContainsInternal(MasterPage page)
        {
            // Duplicates are detected by ordinal PageID equality, not by reference identity. Target
            // is read once: a page collected since the prune reads as null and is no duplicate.
            return _journalHistory.Exists(p => p != null && p.Target is MasterPage target &&
                String.Equals(target.PageID, page.PageID, StringComparison.Ordinal));
        }

        private MasterPage GetInternal(string pageID)
        {
            return _journalHistory
                .Where(j => j != null && j.Target is MasterPage target &&
                    String.Equals(target.PageID, pageID, StringComparison.Ordinal))
                .Select(j => (MasterPage)j.Target)
                .SingleOrDefault();
        }

        private void PruneList()
        {
            List<WeakReference> alive = new List<WeakReference>();
            foreach (WeakReference reference in _journalHistory)
            {
                if (reference != null && reference.IsAlive)
                {
                    alive.Add(reference);
                }
            }
            // The list is swapped for a fresh one rather than edited in place while it is being
            // enumerated.
            _journalHistory = alive;
        }
    }
}
