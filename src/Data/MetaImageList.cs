using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;

namespace SYTAREX.Data
{
    /// <summary>
    /// The images of MDImageList by key, each read once and kept until the engine's cache is
    /// refreshed.
    /// </summary>
    public class MetaImageList
    {
        private DataEngine _Engine;
        private Dictionary<string, Image> _colImages = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        public MetaImageList(DataEngine Engine)
        {
            _Engine = Engine;
        }

        /// <summary>
        /// The image stored under Key, or null when there is none.
        /// </summary>
        public Image Image(string Key)
        {
            Image img;
            if (_colImages.TryGetValue(Key, out img))
                return img;

            DataRow dr = _Engine.ExecuteRowReader("select ImageValue from MDImageList where ImageKey=@ImageKey", "MDImageList", Key);
            // The stream stays open for as long as the image lives, as Image.FromStream needs.
            if (dr != null && dr["ImageValue"] is byte[])
                img = System.Drawing.Image.FromStream(new MemoryStream((byte[])dr["ImageValue"]));
            _colImages[Key] = img;
            return img;
        }

        public void Refresh()
        {
            _colImages.Clear();
        }
    }
}
