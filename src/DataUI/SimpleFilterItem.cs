/*
 * One filter cell that paints its own caption, operator glyph, drop arrow and clear button around
 * a borderless text box, and turns the typed value into a criterion for a single field. MouseDown
 * hit-tests the painted areas to open the operator menu, open the value list or clear the text.
 * The operator is limited to "=", "!=" or "{}" and is read by Where, painting and the menus alike.
 * Text changes resize the cell when AutoSize is on, and Enter raises EnterPressed to the host.
 */
#pragma warning disable 1591

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;

using SYTAREX.Data;
using SYTAREX.Data.Properties;
using SYTAREX.Services;

namespace SYTAREX.DataUI {
	public class SimpleFilterItem : UserControl {
		

		private BasicEventHandler EnterPressedEvent;
		public event BasicEventHandler EnterPressed { add { EnterPressedEvent += value; } remove { EnterPressedEvent -= value; } } 

		/// <summary>
		/// Answers a field name with list values when RaiseListEvent is set; its result replaces
		/// ListItems.
		/// </summary>
		private GetListItemsHandler GetListItemsEventHandler;
		public event GetListItemsHandler GetListItems { add { GetListItemsEventHandler += value; } remove { GetListItemsEventHandler -= value; } }

		private string _strCaption = "StrCaption";
		private SimpleFilterTypes _FieldType;
		/// <summary>
		/// Values offered in the drop-down; null or empty hides the drop arrow unless
		/// RaiseListEvent is set.
		/// </summary>
		private string[] _ListItems;
		private string _strOperator = "=";
		private bool _blnRaiseListEvent;
		private string _strFieldName;

		/// <summary>
		/// Leaves AutoSize off, so DoAutoSize does nothing for items built this way.
		/// </summary>
		public SimpleFilterItem() {
			InitializeComponent();

			SetStyle( ControlStyles.DoubleBuffer, true );
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( ControlStyles.UserPaint, true );
			SetStyle( ControlStyles.ResizeRedraw, true );
			SetStyle( ControlStyles.Selectable, true );
		}

		public SimpleFilterItem( string FieldName, SimpleFilterTypes FieldType, string Caption ) {
			InitializeComponent();

			_strFieldName = FieldName;
			_FieldType = FieldType;
			_strCaption = Caption;

			AutoSize = true;

			SetStyle( ControlStyles.DoubleBuffer, true );
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( ControlStyles.UserPaint, true );
			SetStyle( ControlStyles.ResizeRedraw, true );
			SetStyle( ControlStyles.Selectable, true );
		}


		public string Operator {
			get { return _strOperator; }
			// Any other value is ignored and the current operator stays.
			set {
				if ( value == "=" || value == @"!=" || value == "{}" ) {
					_strOperator = value;
					Invalidate();
				}
			}
		}

		public string[] ListItems {
			get { return _ListItems; }
			set { _ListItems = value; }
		}

		public override string Text {
			// Reads trim surrounding spaces; writes store the value as given.
			get { return txtValue.Text.Trim(); }
			set { txtValue.Text = value; }
		}

		public string FieldName {
			get { return _strFieldName; }
			set { _strFieldName = value; }
		}

		public string Caption {
			get { return _strCaption; }
			set { _strCaption = value; }
		}

		/// <summary>
		/// Builds this item's clause alone, without surrounding brackets, and returns an empty
		/// string for empty text or an unparsable number. Pieces join as in the host's Where: "!="
		/// with "Smith" gives "[Name] not like '%Smith%'".
		/// </summary>
		public string Where {
			get {
				// Whitespace-only text passes this check but splits into no pieces, so it still
				// yields an empty string.
				if ( txtValue.Text.Length == 0 ) {
					return "";
				}

				if ( IsNumeric && !IsValid ) {
					return "";
				}

				string[] strs = txtValue.Text.Trim().Split( new string[] { "&&" },
															StringSplitOptions.RemoveEmptyEntries );

				if ( _strOperator == "{}" ) {
					strs = txtValue.Text.Trim().Split( new string[] { "," },
														StringSplitOptions.RemoveEmptyEntries );
				}

				string strWhere = "";
				string op = "";
				// Contains on a Boolean or Number field compares each listed value for equality.
				string cmp = _strOperator == "{}" ? "=" : _strOperator;

				foreach ( string sc in strs ) {
					if ( strWhere.Length > 0 ) {
						if ( _strOperator == "=" || _strOperator == "{}" ) {
							strWhere += " or ";       //Include ... or <my filter>
						}
						else {
							strWhere += " and ";      //Exclude ... and <filter>
						}
					}

					strWhere += string.Format( "[{0}]", _strFieldName );
					if ( IsBoolean ) {
						// The whole text, not each piece, decides between 1 and 0.
						if ( SafeDataCaster.ToBool( txtValue.Text, false ) ) {
							strWhere += cmp + "1";
						}
						else {
							strWhere += cmp + "0";
						}
					}
					else if ( IsNumeric ) {
						strWhere += cmp + Double.Parse( sc ).ToString( "R", CultureInfo.InvariantCulture );
					}
					else {
						if ( _strOperator == "=" || _strOperator == "{}" ) {
							op = "like";
						}
						else {
							op = "not like";
						}

						strWhere += string.Format( " {0} '%{1}%'", op, sc.Replace( "'", "''" ) );
					}
				}

				return strWhere;
			}
		}

		public SimpleFilterTypes FieldType {
			get { return _FieldType; }
			set { _FieldType = value; }
		}

		public bool IsBoolean {
			get {
				return _FieldType == SimpleFilterTypes.Boolean;
			}
		}

		public bool IsNumeric {
			get {
				return _FieldType == SimpleFilterTypes.Number;
			}
		}

		/// <summary>
		/// Empty text is invalid; a Boolean needs "True" or "False" in any case; a Number needs the
		/// whole text to parse as one double in the current culture; any other type only needs some
		/// text.
		/// </summary>
		public bool IsValid {
			get {
				string strText = Text;

				if ( strText.Length == 0 ) {
					return false;
				}
				if ( _FieldType == SimpleFilterTypes.Boolean ) {
					return string.Compare( strText, Boolean.TrueString, true ) == 0 ||
							string.Compare( strText, Boolean.FalseString, true ) == 0;
				}
				else if ( _FieldType == SimpleFilterTypes.Number ) {
					try {
						Double.Parse( strText );
					}
					catch {
						return false;
					}
				}

				return true;
			}
		}

		public bool RaiseListEvent {
			get { return _blnRaiseListEvent; }
			set { _blnRaiseListEvent = value; }
		}

		/// <summary>
		/// Draws the background image as a 6-pixel left cap, a 4-pixel right cap and a 2-pixel
		/// middle slice stretched to Width - 13, so the frame fits any width.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e ) {
			// Top
			e.Graphics.DrawImage( Resources.SimpleFilterItemBG,
									new Rectangle( 0, 0, 6, 35 ),
									new Rectangle( 0, 0, 6, 35 ), GraphicsUnit.Pixel );
			e.Graphics.DrawImage( Resources.SimpleFilterItemBG,
									new Rectangle( Width - 7, 0, 4, 35 ),
									new Rectangle( 11, 0, 4, 35 ), GraphicsUnit.Pixel );
			e.Graphics.DrawImage( Resources.SimpleFilterItemBG,
									new Rectangle( 6, 0, Width - 13, 35 ),
									new Rectangle( 7, 0, 2, 35 ), GraphicsUnit.Pixel );

			// Caption
			e.Graphics.DrawString( _strCaption, Font, Brushes.Black, 12, 1 );


			// Each operator draws a different 10 by 15 slice of the Operators image, at rows 0, 13
			// and 30 for "=", "!=" and "{}".
			if ( _strOperator == "!=" ) {
				// Operator
				e.Graphics.DrawImage( Resources.Operators,
										7, 19,
										new Rectangle( 0, 13, 10, 15 ), GraphicsUnit.Pixel );
			}
			else if ( _strOperator == "{}" ) {
				e.Graphics.DrawImage( Resources.Operators,
										7, 19,
										new Rectangle( 0, 30, 10, 15 ), GraphicsUnit.Pixel );
			}
			else {
				e.Graphics.DrawImage( Resources.Operators,
										7, 19,
										new Rectangle( 0, 0, 10, 15 ), GraphicsUnit.Pixel );
			}

			// Value
			if ( ( _ListItems != null && _ListItems.Length > 0 ) || _blnRaiseListEvent ) {
				e.Graphics.DrawImage( Resources.DropArrow, Width - 14, 24 );
			}

			// Clear
			e.Graphics.DrawImage( Resources.FilterItemClear, 3, 4 );
		}

		/// <summary>
		/// Menu handlers set the field directly; their fixed values are among the three the
		/// Operator setter allows.
		/// </summary>
		private void cmdOptEquale_Click( object sender, EventArgs e ) {
			_strOperator = "=";
			Invalidate();
		}

		private void cmdOptNotEquals_Click( object sender, EventArgs e ) {
			_strOperator = "!=";
			Invalidate();
		}

		private void cmdOptContains_Click( object sender, EventArgs e ) {
			_strOperator = "{}";
			Invalidate();
		}


		/// <summary>
		/// Tests three hit zones in turn: around the operator glyph drawn at (7,19), a 16-pixel
		/// square just right of the text box where the arrow sits, and the 9-pixel clear icon at
		/// (3,4). Menus open near the item's bottom edge, converted from parent to screen
		/// coordinates.
		/// </summary>
		private void SimpleFilterItem_MouseDown( object sender, MouseEventArgs e ) {
			// The operator
			Rectangle rect = new Rectangle( 4, 17, 16, 16 );

			if ( rect.Contains( e.Location ) ) {
				Point ptScreen = Parent.PointToScreen( new Point( Left, Bottom - 19 ) );
				mnuOperator.Show( ptScreen );
			}

			// The Value
			rect = new Rectangle( txtValue.Right, txtValue.Top, 16, 16 );
			if ( rect.Contains( e.Location ) ) {
				Point ptScreen = Parent.PointToScreen( new Point( Left + 6, Bottom - 19 ) );

				// The value menu is rebuilt on every click so a deferred list is fetched fresh,
				// and the entry equal to the current text is checked.
				mnuValue.Items.Clear();

				// Raise event to populate list?
				if ( _blnRaiseListEvent && GetListItemsEventHandler != null ) {
					_ListItems = GetListItemsEventHandler( _strFieldName );
				}

				if ( _ListItems == null ) {
					return;
				}

				ToolStripItem mnuItem;
				foreach ( string value in _ListItems ) {
					mnuItem = mnuValue.Items.Add( value, null,
												new EventHandler( ValueMenuItemClicked ) );
					if ( mnuItem is ToolStripMenuItem ) {
						( mnuItem as ToolStripMenuItem ).Checked = ( value == txtValue.Text );
					}
				}

				mnuValue.Show( ptScreen );
			}

			// The clear
			rect = new Rectangle( 3, 4, 9, 9 );
			if ( rect.Contains( e.Location ) ) {
				txtValue.Text = "";
			}
		}

		/// <summary>
		/// Copies the chosen value and selects it so typing replaces it.
		/// </summary>
		private void ValueMenuItemClicked( object sender, EventArgs e ) {
			txtValue.Text = ( sender as ToolStripMenuItem ).Text;
			txtValue.SelectAll();
		}

		private void txtValue_TextChanged( object sender, EventArgs e ) {
			DoAutoSize();
		}

		/// <summary>
		/// Width is the largest of 50, caption width + 12 and value width + 26, plus 12. Example:
		/// caption 70 and value 30 give max(50, 82, 56) = 82, so Width becomes 94, still clamped by
		/// MinimumSize and MaximumSize. Measuring through Handle creates the window handle if
		/// needed.
		/// </summary>
		public void DoAutoSize() {
			if ( !AutoSize ) {
				return;
			}

			// Min Width
			int intWidth = 50;

			// Measure Caption
			using ( Graphics g = Graphics.FromHwnd( Handle ) ) {
				SizeF sz = g.MeasureString( _strCaption, Font );

				sz.Width += 12;

				if ( sz.Width > intWidth ) {
					intWidth = (int)sz.Width;
				}

				if ( txtValue != null ) {
					sz = g.MeasureString( txtValue.Text, txtValue.Font );
					sz.Width += 18;

					// The listbox Cash
					sz.Width += 8;

					if ( sz.Width > intWidth ) {
						intWidth = (int)sz.Width;
					}
				}
			}

			Width = intWidth + 12;

			Invalidate();
		}

		/// <summary>
		/// Hides Control.Focus, so only calls made through a SimpleFilterItem reference reach the
		/// text box.
		/// </summary>
		public new bool Focus() {
			return txtValue.Focus();
		}

		/// <summary>
		/// Releasing Enter notifies the host, which raises its own EnterPressed in turn.
		/// </summary>
		private void txtValue_KeyUp( object sender, KeyEventArgs e ) {
			if ( e.KeyCode == Keys.Return ) {
				if ( EnterPressedEvent != null ) {
					EnterPressedEvent();
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Marking the Enter character handled keeps the single-line text box from processing it.
		/// </summary>
		private void txtValue_KeyPress( object sender, KeyPressEventArgs e ) {
			if ( e.KeyChar == '\r' ) {
				e.Handled = true;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.mnuOperator = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.cmdOptEquale = new System.Windows.Forms.ToolStripMenuItem();
			this.cmdOptNotEquals = new System.Windows.Forms.ToolStripMenuItem();
			this.cmdOptContains = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuValue = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.mnuOperator.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtValue
			// 
			this.txtValue.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) 
            | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtValue.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtValue.Font = new System.Drawing.Font( "Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtValue.Location = new System.Drawing.Point( 17, 18 );
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size( 392, 15 );
			this.txtValue.TabIndex = 0;
			this.txtValue.TextChanged += new System.EventHandler( this.txtValue_TextChanged );
			this.txtValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler( this.txtValue_KeyPress );
			this.txtValue.KeyUp += new System.Windows.Forms.KeyEventHandler( this.txtValue_KeyUp );
			// 
			// mnuOperator
			// 
			this.mnuOperator.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.cmdOptEquale,
            this.cmdOptNotEquals,
            this.cmdOptContains} );
			this.mnuOperator.Name = "mnuOperator";
			this.mnuOperator.Size = new System.Drawing.Size( 156, 70 );
			// 
			// cmdOptEquale
			// 
			this.cmdOptEquale.Image = global::SYTAREX.Data.Properties.Resources.OpEquals;
			this.cmdOptEquale.Name = "cmdOptEquale";
			this.cmdOptEquale.Size = new System.Drawing.Size( 155, 22 );
			this.cmdOptEquale.Text = "Equals";
			this.cmdOptEquale.Click += new System.EventHandler( this.cmdOptEquale_Click );
			// 
			// cmdOptNotEquals
			// 
			this.cmdOptNotEquals.Image = global::SYTAREX.Data.Properties.Resources.OpNotEquals;
			this.cmdOptNotEquals.Name = "cmdOptNotEquals";
			this.cmdOptNotEquals.Size = new System.Drawing.Size( 155, 22 );
			this.cmdOptNotEquals.Text = "Does Not Equal";
			this.cmdOptNotEquals.Click += new System.EventHandler( this.cmdOptNotEquals_Click );
			// 
			// cmdOptContains
			// 
			this.cmdOptContains.Image = global::SYTAREX.Data.Properties.Resources.OpContains;
			this.cmdOptContains.Name = "cmdOptContains";
			this.cmdOptContains.Size = new System.Drawing.Size( 155, 22 );
			this.cmdOptContains.Text = "Contains";
			this.cmdOptContains.Click += new System.EventHandler( this.cmdOptContains_Click );
			// 
			// mnuValue
			// 
			this.mnuValue.Name = "mnuValue";
			this.mnuValue.Size = new System.Drawing.Size( 61, 4 );
			// 
			// SimpleFilterItem
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add( this.txtValue );
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font( "Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.MaximumSize = new System.Drawing.Size( 2333, 35 );
			this.MinimumSize = new System.Drawing.Size( 41, 35 );
			this.Name = "SimpleFilterItem";
			this.Size = new System.Drawing.Size( 423, 35 );
			this.MouseDown += new System.Windows.Forms.MouseEventHandler( this.SimpleFilterItem_MouseDown );
			this.mnuOperator.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		#endregion

		private System.Windows.Forms.TextBox txtValue;
		private System.Windows.Forms.ContextMenuStrip mnuOperator;
		private System.Windows.Forms.ToolStripMenuItem cmdOptEquale;
		private System.Windows.Forms.ToolStripMenuItem cmdOptNotEquals;
		private System.Windows.Forms.ToolStripMenuItem cmdOptContains;
		private System.Windows.Forms.ContextMenuStrip mnuValue;
	}
}
