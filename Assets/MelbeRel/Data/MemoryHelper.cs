using System;
using System.Collections.Generic;

namespace MelbeRel.Mobile.Utilities
{
    public static class MemoryHelper
    {
        /// <summary>Clears the list and tells the GC its items need no finalizing.</summary>
        public static void ClearListWithFinalize<T>(List<T> list)
        {
            if (list == null) return;
            foreach (T item in list)
            {
                // Null items are skipped because GC.SuppressFinalize throws ArgumentNullException
                // on null. A null list is a no-op.
                if (item != null) GC.SuppressFinalize(item);
            }
            list.Clear();
        }
    }
}
