/*
 * Holds an image as the raw bytes of its file. The setter keeps any byte array, shows it zoomed in
 * the PictureBox and raises the value change. A double-click reads a chosen file and hands its
 * bytes to that same setter, so picking a file and loading a stored value take one path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// An image kept as the bytes of its file; a double-click picks the file. No image is NULL.
    /// </summary>
    public class FieldImage : FieldBase
    {
        private PictureBox picValue;
        private byte[] _bytes;

        public FieldImage()
        {
            this.picValue = new PictureBox();
            this.picValue.Dock = DockStyle.Fill;
            this.picValue.Name = "picValue";
            this.picValue.SizeMode = PictureBoxSizeMode.Zoom;
            this.picValue.BorderStyle = BorderStyle.FixedSingle;
            this.picValue.DoubleClick += new EventHandler(picValue_DoubleClick);
            this.Controls.Add(this.picValue);
            this.Size = new Size(526, 100);
        }

        public override object Value
        {
            // An empty array is kept and read back as an empty array, not DBNull, even though no
            // image is shown for it.
            get { return _bytes == null ? (object)DBNull.Value : _bytes; }
            set
            {
                // Anything that is not a byte array, DBNull included, becomes null here and clears
                // the picture.
                _bytes = value as byte[];
                picValue.Image = _bytes == null || _bytes.Length == 0 ? null : Image.FromStream(new MemoryStream(_bytes));
                DoValueChanged();
            }
        }

        private void picValue_DoubleClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp|All files|*.*";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    Value = File.ReadAllBytes(dlg.FileName);
                }
            }
        }
    }
}
