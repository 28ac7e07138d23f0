/*
 * Draws a combo-style button showing a color swatch and the selected category name, and lets the
 * user pick a resource allocation category from a popup menu. Init loads the REFResourceAllocation
 * rows from the engine's cache into a view sorted by Category. It then adds one menu item per row,
 * with a bordered swatch icon and the color in its Tag. Choosing an item sets the color and text.
 * Setting Value looks the text up in the same view to find its color, so Init must run first. The
 * mouse handlers only track hover and press state for OnPaint.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using SYTAREX.Data;
using SYTAREX.Data.Properties;
using SYTAREX.Services;

#endregion

namespace SYTAREX.DataUI.GanttChart
{
	/// <summary>
	/// Provides a dropdown for picking a resource allocation category and its color.
	/// </summary>
	public class GanttColorPicker:UserControl,IDataBinderColumn
	{
		private bool _blnMouseOverButton = false;
		private bool _blnMouseDown;
        private ContextMenuStrip mnuColors;
        private System.ComponentModel.IContainer components;
        private Color _color = Color.White;
        private DataView dv;
		
		public GanttColorPicker()
		{
			this.InitializeComponent();
		}

        protected override void Dispose(bool disposing) {
            if(disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.mnuColors = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // mnuColors
            // 
            this.mnuColors.Name = "mnuColors";
            this.mnuColors.Size = new System.Drawing.Size(61, 4);
            // 
            // GanttColorPicker
            // 
            this.DoubleBuffered = true;
            this.MaximumSize = new System.Drawing.Size(2000, 21);
            this.MinimumSize = new System.Drawing.Size(21, 21);
            this.Name = "GanttColorPicker";
            this.Size = new System.Drawing.Size(150, 21);
            this.MouseLeave += new System.EventHandler(this.GanttColorPicker_MouseLeave);
            this.Click += new System.EventHandler(this.GanttColorPicker_Click);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GanttColorPicker_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.GanttColorPicker_MouseUp);
            this.MouseEnter += new System.EventHandler(this.GanttColorPicker_MouseEnter);
            this.ResumeLayout(false);

        }

        public Color Color {
            get { return _color; }
        }

		#region IDataBinderColumn Members

		/// <summary>
		/// Indicates whether or not the data binder should consider the column to contain valid data.  Always true.
		/// </summary>
		public bool DataIsValid
		{
			get { return true; }
			set { ; }
		}

		public void Init(DataBinder Binder,MetadataField fieldMetadata=null)
		{
            using(Bitmap icon = new Bitmap(16, 16))
            using(Graphics g = Graphics.FromImage(icon)) {
                // The view is kept in dv because the Value setter uses it for its color lookup.
                dv = Binder.Engine.PCache.Select("REFResourceAllocation", "", "Category", false);
                foreach(DataRowView dr in dv) {
                    Color c = SYTAREX.Services.SafeDataCaster.ToColor(dr["Color"]);
                    // Every icon is drawn on the same shared bitmap: a black square first, then
                    // the color inset by one pixel, which leaves a 1-pixel border. Each menu item
                    // gets a clone, so drawing the next row does not repaint earlier icons.
                    g.FillRectangle(Brushes.Black,0,0,16,16);
                    using(Brush b = new SolidBrush(c))
                        g.FillRectangle(b, 1, 1,14,14);
                    ToolStripItem item = mnuColors.Items.Add(dr["Category"].ToString(),(Bitmap)icon.Clone(),MenuColorSelected);
                    item.Tag = c;
                }
                
            }
		}

		/// <summary>
		/// Indicates whether or not the data in the underlying control is considered valid.
		/// </summary>
		/// <param name="e"></param>
		public void IsValid(DataBinderIsValidArgs e)
		{
			e.Message = "cannot be empty";
			// Valid only when a category text is set; an empty Text fails with the message above.
			e.Valid = Text.Length > 0;
		}

        public String DisplayValue() {
            return SYTAREX.Services.SafeDataCaster.ToString(this.Value, "");
        }

        public object Value {
			get
			{
				return Text;
			}
			set
			{
                // Before Init there is no view, so the assignment is ignored and Text stays
                // unchanged.
                if(dv == null) {
                    return;
                }
				// Text is set before the search. If no row's Category matches it, the previous
				// color stays.
				Text = (string)value;
                foreach(DataRowView dr in dv) {
                    if(dr["Category"].ToString() == this.Text) {
                        _color = SYTAREX.Services.SafeDataCaster.ToColor(dr["Color"]);
                        return;
                    }
                }
                
			}
		}

    
        private void MenuColorSelected(object sender, EventArgs e) {
            // The Tag holds the Color that Init stored for this item.
            _color = (Color)(sender as ToolStripItem).Tag;
            Text = (sender as ToolStripItem).Text;
            Invalidate();
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			// Picks the vertical offset of the strip in the background image: 0 for normal, 21 for
			// hovered, 42 for hovered and pressed, and 63 for disabled. Each strip is 21 pixels
			// tall, the control's fixed height.
			int intBackgroundOffset=0;
			if(Enabled==true)
			{
				if(_blnMouseOverButton==true)
				{
					intBackgroundOffset=21;
					if(_blnMouseDown==true)
						intBackgroundOffset=42;
				}
			}
			else
				intBackgroundOffset=63;

			// The background is drawn in three slices: a 3-pixel left edge, a 16-pixel button at
			// the right edge, and a 2-pixel middle strip stretched across the width between them.
			e.Graphics.DrawImage(Resources.ComboButtonBackground
				,0
				,0
				,new Rectangle(0,intBackgroundOffset,3,21)
				,GraphicsUnit.Pixel);

			e.Graphics.DrawImage(Resources.ComboButtonBackground
				,((this.Width-13))
				,0
				,new Rectangle(5,intBackgroundOffset,16,21)
				,GraphicsUnit.Pixel);

			e.Graphics.DrawImage(Resources.ComboButtonBackground
				,new Rectangle(3,0,this.Width-16,21)
				,new Rectangle(3,intBackgroundOffset,2,21)
				,GraphicsUnit.Pixel);

			Rectangle r = ClientRectangle;
			r.Inflate(-2, -4);
			r.Width -= 10;
            
            // Draws the current color as a swatch with a 1-pixel black border, then the text to
            // its right at x=20.
            e.Graphics.FillRectangle(Brushes.Black, 3, 3, 15, 15);
            using(Brush b = new SolidBrush(_color))
                e.Graphics.FillRectangle(b, 4, 4, 13, 13);

            e.Graphics.DrawString(this.Text, this.Font, Brushes.Black, 20.0f, 3.0f);
		}

		private Rectangle RectButton()
		{
			return new Rectangle(Width-17,2,15,17);
		}

		private Point PointButton()
		{
			return new Point(Width-17,2);
		}

		private void GanttColorPicker_MouseEnter(object sender, EventArgs e)
		{
			_blnMouseOverButton=true;
			Invalidate();
		}

		private void GanttColorPicker_MouseLeave(object sender, EventArgs e)
		{
			_blnMouseOverButton=false;
			Invalidate();
		}

		private void GanttColorPicker_MouseDown(object sender, MouseEventArgs e)
		{
			_blnMouseDown=true;
			Invalidate();
		}

		private void GanttColorPicker_MouseUp(object sender, MouseEventArgs e)
		{
			_blnMouseDown=false;
			Invalidate();
		}

        /// <summary>
        /// Opens the menu just below the control's lower-left corner.
        /// </summary>
        private void GanttColorPicker_Click(object sender,EventArgs e) {
            mnuColors.Show(PointToScreen(new Point(0,Height)));
        }

        #endregion

    }
}
