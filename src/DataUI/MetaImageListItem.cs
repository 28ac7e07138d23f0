/*
 * A double-buffered tile that shows one image row as a fixed-size thumbnail with a caption, drawn
 * on a rounded background that turns blue when selected. The constructor decodes the row's bytes,
 * shrinks oversized images with BuildThumbnail and builds the rounded outline once for OnPaint to
 * reuse. A mouse press raises ImageSelected, and moving out of the tile with the left button held
 * raises StartDrag once. Double-clicking the caption shows a text box: Enter raises ImageRenamed
 * and adopts the new name unless a handler cancels, while Escape or losing focus only hides the
 * box. Dropped files ask for confirmation before ImageDropReplacement is raised.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.IO;

namespace SYTAREX.DataUI
{                
    internal class MetaImageListItem : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Images larger than this box in either dimension are scaled into it. Smaller images are
        /// centred inside it when painted.
        /// </summary>
        public const int THUMB_WIDTH = 100;
        public const int THUMB_HEIGHT = 100;
        /// <summary>
        /// Together with TEXT_HEIGHT, this margin sets the tile size: 100 + 2*3 + 32 = 138 pixels
        /// high and 100 + 2*3 + 1 = 107 pixels wide.
        /// </summary>
        public const int PAD = 3;
        public const int TEXT_HEIGHT = 32;

        /// <summary>
        /// These are plain delegate fields rather than events. They are called with this as the
        /// only argument after a null check.
        /// </summary>
        public SimpleEventHandler DoCopy;
        public SimpleEventHandler ImageSelected;
        public SimpleEventHandler StartDrag;

        public delegate void ImageRenamedHandler(object Sender, ImageRenamedArgs args);
        public event ImageRenamedHandler ImageRenamed;

        /// <summary>
        /// Handlers can set Cancel to keep the old key. They can also change NewName to alter the
        /// key that gets adopted.
        /// </summary>
        public class ImageRenamedArgs
        {
            public string OldName = "";
            public string NewName = "";
            public bool Cancel;
            public ImageRenamedArgs(string OldName, string NewName)
            {
                this.OldName = OldName;
                this.NewName = NewName;
            }

        }

        public delegate void ImageDropReplacementHandler(object Sender, DragEventArgs e);
        public event ImageDropReplacementHandler ImageDropReplacement;

        /// <summary>
        /// Set when a button is pressed. It is cleared on release or when a drag starts, so
        /// StartDrag fires at most once per press.
        /// </summary>
        private bool _blnMouseDown = false;
        /// <summary>
        /// Holds the last pointer position. The double-click handler tests it against the caption
        /// area, and it is reset to Empty when the pointer leaves.
        /// </summary>
        private Point _ptMouse = Point.Empty;
        private bool _blnSelected = false;

        private Bitmap _bmpImage = null;
        private string _strKey = "";

        /// <summary>
        /// Built once in the constructor and filled and stroked on every paint. Dispose releases
        /// it.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath rect;
        /// <summary>
        /// The client rectangle shrunk by one pixel in width and height, so the outline's right and
        /// bottom edges stay inside the drawable area.
        /// </summary>
        RectangleF rectClient;
        
        private System.Windows.Forms.TextBox txtRename;

        /// <summary>
        /// Expects an ImageKey column and an ImageValue byte-array column. A key that is not a
        /// string becomes null through the as cast.
        /// </summary>
        public MetaImageListItem(DataRow dr)
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.InitializeComponent();
            this._strKey = dr["ImageKey"] as string;
            this._bmpImage = (Bitmap)Image.FromStream(new System.IO.MemoryStream((byte[])dr["ImageValue"]));
            // A 400x300 image is replaced by a 100x100 thumbnail. The using block disposes the
            // full-size bitmap once the thumbnail has been drawn from it.
            if (this._bmpImage.Width > THUMB_WIDTH || this._bmpImage.Height > THUMB_HEIGHT)
            {
                using (Bitmap source = this._bmpImage)
                    this._bmpImage = BuildThumbnail(source, THUMB_WIDTH, THUMB_HEIGHT);
            }
            this.Height = THUMB_HEIGHT + 2 * PAD + TEXT_HEIGHT;
            this.Width = THUMB_WIDTH + 2 * PAD + 1;

            rectClient = this.ClientRectangle;
            rectClient.Width -= 1;
            rectClient.Height -= 1;

            // The radius of 5 is far below half of the shorter side (137 / 2), so a rounded
            // rectangle is produced rather than a capsule.
            rect = GetRoundedRect(rectClient, 5);
        }

        private void InitializeComponent()
        {
            this.txtRename = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtRename
            // 
            this.txtRename.Location = new System.Drawing.Point(45, 87);
            this.txtRename.Multiline = true;
            this.txtRename.Name = "txtRename";
            this.txtRename.Size = new System.Drawing.Size(100, 20);
            this.txtRename.TabIndex = 0;
            this.txtRename.Visible = false;
            this.txtRename.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRename_KeyPress);
            this.txtRename.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtRename_KeyUp);
            this.txtRename.Leave += new System.EventHandler(this.txtRename_Leave);
            // 
            // MetaImageListItem
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.txtRename);
            this.Name = "MetaImageListItem";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Releases the bitmap and outline path this control owns, but only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bmpImage.Dispose();
                rect.Dispose();
            }
            base.Dispose(disposing);
        }

        public string Key
        {
            get { return _strKey; }
        }

        public bool Selected
        {
            get { return _blnSelected; }
            // Invalidating makes the background and caption colours switch on the next paint.
            set
            {
                _blnSelected = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Reports the stored bitmap, so an image that was shrunk reports 100x100 rather than its
        /// original size.
        /// </summary>
        public string ImageDims
        {
            get
            {
                if (_bmpImage == null) return "0x0";
                return string.Format("{0}x{1}", _bmpImage.Width, _bmpImage.Height);
            }
        }

        /// <summary>
        /// Paints the canvas white, then scales the source to fit while keeping its aspect ratio,
        /// and centres it along the axis with spare room. For 400x200, the zoom is 0.25 and the
        /// height becomes 50, so the image is drawn at (0, 25) with size 100x50. For 200x400, the
        /// zoom of 0.5 would give a height of 200, so the zoom is redone as 0.25 and the image is
        /// drawn at (25, 0) with size 50x100.
        /// </summary>
        private Bitmap BuildThumbnail(Bitmap Source, int Width, int Height)
        {
            // This bitmap constructor supplies a canvas of the target size. Its stretched content
            // is covered straight away by the white fill.
            Bitmap thumb = new Bitmap(Source, Width, Height);
            using (Graphics g = Graphics.FromImage(thumb))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.FillRectangle(Brushes.White, 0, 0, thumb.Width, thumb.Height);

                float zoom = (float)Width / Source.Width;
                if ((Source.Height * zoom) > Height)
                {
                    zoom = (float)Height / Source.Height;
                    g.DrawImage(Source, new Rectangle((int)(Width / 2 - (Source.Width * zoom / 2)), 0, (int)(Source.Width * zoom), (int)(Source.Height * zoom)), new Rectangle(0, 0, Source.Width, Source.Height), GraphicsUnit.Pixel);
                }
                else
                {
                    g.DrawImage(Source, new Rectangle(0, (int)(Height / 2 - (Source.Height * zoom / 2)), (int)(Source.Width * zoom), (int)(Source.Height * zoom)), new Rectangle(0, 0, Source.Width, Source.Height), GraphicsUnit.Pixel);
                }
            }
            return thumb;
        }

        /// <summary>
        /// Resetting the point to Empty means a later double click cannot hit the caption until the
        /// pointer moves inside the tile again.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _ptMouse = Point.Empty;
        }

        /// <summary>
        /// Selection is reported for any mouse button. Only the left button can start a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (ImageSelected != null) ImageSelected(this);
            _blnMouseDown = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _blnMouseDown = false;
        }

        /// <summary>
        /// A drag is detected only once the pointer leaves the client rectangle while the left
        /// button is held. Mouse capture from the press keeps move events arriving after the
        /// pointer has left the control.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _ptMouse = e.Location;
            if (e.Button == System.Windows.Forms.MouseButtons.Left && _blnMouseDown)
            {
                //if the drag is outside the control
                if (!ClientRectangle.Contains(e.Location))
                {
                    // The flag is cleared before raising StartDrag, so further moves during the
                    // same press do not raise it again.
                    _blnMouseDown = false;
                    if (StartDrag != null) StartDrag(this);
                }
            }
        }

        /// <summary>
        /// Only a double click inside the caption area opens the editor. The editor is sized to
        /// that area and preloaded with the current key.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            RectangleF rTextRect = TextRectangle;
            if (rTextRect.Contains(_ptMouse))
            {
                txtRename.Location = new Point((int)rTextRect.X, (int)rTextRect.Y);
                txtRename.Width = (int)rTextRect.Width;
                txtRename.Height = (int)rTextRect.Height;
                txtRename.Visible = true;
                txtRename.Text = _strKey;
                txtRename.Focus();
            }
        }

        private void CancelRename()
        {
            txtRename.Visible = false;
        }

        private void txtRename_Leave(object sender, System.EventArgs e)
        {
            CancelRename();
        }

        /// <summary>
        /// Escape hides the editor without raising any event. Return or Enter raises ImageRenamed,
        /// updates the key, repaints and then hides the editor.
        /// </summary>
        private void txtRename_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                CancelRename();
                return;
            }
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
            {
                ImageRenamedArgs args = new ImageRenamedArgs(_strKey, txtRename.Text);
                if (ImageRenamed != null) ImageRenamed(this, args);
                // When not cancelled, the key takes args.NewName, which may differ from the typed
                // text if a handler changed it.
                if (!args.Cancel) _strKey = args.NewName;
                Invalidate();
                CancelRename();
            }
        }

        /// <summary>
        /// Swallowing the Enter character stops the multiline box from inserting a line break. The
        /// commit itself happens in KeyUp.
        /// </summary>
        private void txtRename_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter) e.Handled = true;
        }

        /// <summary>
        /// Only file-drop data is accepted. Anything else shows the no-drop effect, so OnDragDrop
        /// is not reached for it.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// The confirmation box appears only when a handler is attached. On Yes, the handler
        /// receives the original drag arguments so it can read the dropped files.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            //if the user decides to replace the image then use this event:
            if (ImageDropReplacement != null)
            {
                if (MessageBox.Show("Do you want to replace this image?", "Replace Image", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    ImageDropReplacement(this, e);
                }
            }
        }

        /// <summary>
        /// The caption area below the thumbnail: x = 2, y = 100 + 3 + 1.5 = 104.5, 100 wide and 32
        /// high. Painting and the rename hit test share it.
        /// </summary>
        private RectangleF TextRectangle
        {
            get { return new RectangleF(PAD - 1, THUMB_HEIGHT + PAD + 1.5f, THUMB_WIDTH, TEXT_HEIGHT); }
        }

        /// <summary>
        /// Draws in layers, back to front: the rounded background, its border, the white thumbnail
        /// box, the image, the box border, and finally the caption. Exceptions are caught, so a
        /// failing draw ends the paint early without propagating.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                //draw the background
                if (_blnSelected)
                {
                    e.Graphics.FillPath(Brushes.RoyalBlue, rect);
                }
                else
                {
                    e.Graphics.FillPath(Brushes.WhiteSmoke, rect);
                }

                e.Graphics.DrawPath(Pens.Gainsboro, rect);

                //draw the image
                if (_bmpImage != null)
                {
                    e.Graphics.FillRectangle(Brushes.White, PAD, PAD, THUMB_WIDTH, THUMB_HEIGHT);

                    int iImageX = 0;
                    int iImageY = 0;
                    // For a 60x40 image, the offsets are 50 - 30 = 20 and 50 - 20 = 30, so it is
                    // drawn at (23, 33). Thumbnails of exactly 100x100 get no offset.
                    if (_bmpImage.Width < THUMB_WIDTH) iImageX = THUMB_WIDTH / 2 - _bmpImage.Width / 2;
                    if (_bmpImage.Height < THUMB_HEIGHT) iImageY = THUMB_HEIGHT / 2 - _bmpImage.Height / 2;
                    e.Graphics.DrawImage(_bmpImage, PAD + iImageX, PAD + iImageY);
                    // The border is drawn after the image so it sits on top of the image's edges.
                    e.Graphics.DrawRectangle(Pens.DarkGray, PAD, PAD, THUMB_WIDTH, THUMB_HEIGHT);
                }

                //draw the text
                RectangleF rTextRect = TextRectangle;
                using (StringFormat sfText = new StringFormat())
                {
                    sfText.Alignment = StringAlignment.Center;
                    if (_blnSelected)
                    {
                        e.Graphics.DrawString(_strKey, this.Font, Brushes.White, rTextRect, sfText);
                    }
                    else
                    {
                        e.Graphics.DrawString(_strKey, this.Font, Brushes.Black, rTextRect, sfText);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// For the 106x137 outline with radius 5, the diameter is 10. A 10x10 arc box is moved to
        /// each corner in turn, and the path joins consecutive arcs with straight edges.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF baseRect, float radius)
        {
            // If corner radius is less than or equal to zero, 
            // return the original rectangle 
            if (radius <= 0.0F)
            {
                GraphicsPath mPath = new GraphicsPath();
                mPath.AddRectangle(baseRect);
                mPath.CloseFigure();
                return mPath;
            }

            // If the corner radius is greater than or equal to 
            // half the width, or height (whichever is shorter) 
            // then return a capsule instead of a lozenge 
            if (radius >= (System.Math.Min(baseRect.Width, baseRect.Height)) / 2.0)
                return GetCapsule(baseRect);

            // Create the arc for the rectangle sides and declare 
            // a graphics path object for the drawing 
            float diameter = radius * 2.0F;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(baseRect.Location, sizeF);
            GraphicsPath path = new GraphicsPath();

            // Top left arc 
            path.AddArc(arc, 180, 90);

            // Top right arc 
            arc.X = baseRect.Right - diameter;
            path.AddArc(arc, 270, 90);

            // Bottom right arc 
            arc.Y = baseRect.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // Bottom left arc
            arc.X = baseRect.Left;
            path.AddArc(arc, 90, 90);

            // Closing the figure adds the left edge, from the end of the bottom-left arc back to
            // the start of the top-left arc.
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Builds semicircular ends across the shorter side, or a circle when the sides are equal.
        /// If adding the arcs throws, an ellipse is added instead. The figure is closed in the
        /// finally block whichever branch runs.
        /// </summary>
        private GraphicsPath GetCapsule(RectangleF baseRect)
        {
            float diameter;
            RectangleF arc;
            GraphicsPath path = new GraphicsPath();
            try
            {
                if (baseRect.Width > baseRect.Height)
                {
                    // Horizontal capsule 
                    diameter = baseRect.Height;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    // GDI+ angles run clockwise from the positive x axis. Sweeping from 90 to 270
                    // traces the left semicircle, and the second arc traces the right one.
                    path.AddArc(arc, 90, 180);
                    arc.X = baseRect.Right - diameter;
                    path.AddArc(arc, 270, 180);
                }
                else if (baseRect.Width < baseRect.Height)
                {
                    // Vertical capsule 
                    diameter = baseRect.Width;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    // Sweeping from 180 to 360 traces the top semicircle, and the arc moved to the
                    // bottom traces the lower one.
                    path.AddArc(arc, 180, 180);
                    arc.Y = (baseRect.Bottom - diameter);
                    path.AddArc(arc, 0, 180);
                }
                else
                {
                    // Circle 
                    path.AddEllipse(baseRect);
                }
            }
            catch (Exception)
            {
                path.AddEllipse(baseRect);
            }
            finally
            {
                path.CloseFigure();
            }
            return path;
        }
    }
}
