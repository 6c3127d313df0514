/*
 * Fetches image URLs for Artist from the Last.fm artist.getimages web service, keeping the
 * original-size URL of each image. The XML is loaded synchronously, and any failure, whether
 * network or parsing, returns null instead of an enumerator.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace DalveVan.UI.Model
{
    class LastFM
    {
        public string Artist { get; set; }
        public string Title { get; set; }

        public IEnumerator<string> getImages()
        {
            try
            {
                // Artist is URL-encoded, so characters such as & + # / stay part of the name.
                var doc = new XPathDocument(string.Format("http://ws.audioscrobbler.com/2.0/?method=artist.getimages&artist={0}&api_key=YOUR_LASTFM_API_KEY", System.Net.WebUtility.UrlEncode(Artist)));
                var nav = doc.CreateNavigator();
                // Because of the status filter, an error reply gives an empty list, not null.
                var iter = nav.Select("lfm[@status='ok']/images/image/sizes/size[@name='original']");
                List<string> lst = new List<string>();
                while (iter.MoveNext())
                {
                    lst.Add(iter.Current.Value);
                }
                return lst.GetEnumerator();
            }
            catch
            {
                return null;
            }
           
        }
    }
}
