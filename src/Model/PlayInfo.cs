/*
 * Track metadata; AlbumArt holds raw image bytes and stays null when none is set.
 */
namespace DalveVan.UI.Model
{
    public class PlayInfo
    {
        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Genre { get; set; }

        public string Year { get; set; }

        public byte[] AlbumArt { get; set; }
    }
}
