using System.Collections.Generic;
using MelbeRel.Mobile.DB;

namespace MelbeRel.Mobile.Model
{
    /// <summary>
    /// BufferSongs is null until something assigns it.
    /// </summary>
    public static class StaticData
    {
        /// <summary>Songs of the last search answer (Songs_Relative, SearchSong).</summary>
        public static List<Song> BufferSongs { get; set; }
    }
}
