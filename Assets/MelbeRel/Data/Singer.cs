/*
 * Singer's two names; LocalName returns the user's language, else the other.
 */
namespace MelbeRel.Mobile.DB
{
    public class Singer
    {
        public string Name { get; set; }
        public string NameEn { get; set; }

        public string LocalName
        {
            get { return Song.LocalText(Name, NameEn); }
        }
    }
}
