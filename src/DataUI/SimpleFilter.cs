/*
 * Hosts a row of filter items, combines their values into one bracketed Where clause, and saves or
 * restores them as Criteria XML. TableName must be set before Init, which loads table and view
 * metadata and then lets InitSimpleFilter rebuild one item per view filter field, routing each
 * item's list and Enter events back through this control. Where and Xml both walk panel.Controls,
 * which holds only items added by AddField, so every child casts to SimpleFilterItem. Because
 * AddField brings each new item to the front, that walk visits the newest item first.
 */
#pragma warning disable 1591

using System;
using System.Drawing;
using System.Data;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI {
	[ToolboxBitmap( @"P:\SYTAREX\Library\Data\UI\SimpleFilter\SimpleFilter.toolbox.png")]
	public class SimpleFilter : UserControl {
		protected MetadataCache _Metadata;
		private string _strTableName;
		private MetadataTable _tableMetadata;
		private MetadataTable _viewMetadata;

		/// <summary>
		/// Relays list requests from items whose pick list is "?!"; with no subscriber those items
		/// receive null and show no list.
		/// </summary>
		private GetListItemsHandler GetListItemsEvent;
		public event GetListItemsHandler GetListItems { add { GetListItemsEvent += value; } remove { GetListItemsEvent -= value; } }

		/// <summary>
		/// Raised when Enter is released in any item's text box.
		/// </summary>
		private BasicEventHandler EnterPressedEvent;
		public event BasicEventHandler EnterPressed { add { EnterPressedEvent += value; } remove { EnterPressedEvent -= value; } } 

		
		public SimpleFilter() {
			InitializeComponent();
		}

		/// <summary>
		/// Joins each valid item's clause with ") AND (" inside one outer pair of brackets, so with
		/// no valid item the result is "()". Values split on "&amp;&amp;", or on commas for
		/// Contains; Equals and Contains join the pieces with or, Does Not Equal with and. Example:
		/// City "=" "York&amp;&amp;Leeds" gives "([City] like '%York%' or [City] like '%Leeds%')".
		/// </summary>
		public string Where {
			get {
				string strOp;
				StringBuilder strWhere = new StringBuilder( "(" );
				string op = "";

				foreach ( SimpleFilterItem item in panel.Controls ) {
					if ( item.IsValid ) {
						if ( strWhere.Length > 1 ) {
							strWhere.Append( ") AND (" );
						}

						string[] strs = item.Text.Trim().Split( new string[] { "&&" },
															StringSplitOptions.RemoveEmptyEntries );

						if ( item.Operator == "{}" ) {
							strs = item.Text.Trim().Split( new string[] { "," },
																StringSplitOptions.RemoveEmptyEntries );
						}

						op = "";
						// Contains on a Boolean or Number field compares each listed value for equality.
						string cmp = item.Operator == "{}" ? "=" : item.Operator;

						foreach ( string sc in strs ) {
							if ( op.Length > 0 ) {
								if ( item.Operator == "=" || item.Operator == "{}" ) {
									op += " or ";       //Include ... or <my filter>
								}
								else {
									op += " and ";      //Exclude ... and <filter>
								}
							}

							op += string.Format( "[{0}]", item.FieldName );
							if ( item.IsBoolean ) {
								if ( string.Compare( item.Text,Boolean.TrueString, true ) == 0 ) {
									op += cmp + "1";
								}
								else {
									op += cmp + "0";
								}
							}
							else if ( item.IsNumeric ) {
								// "R" with the invariant culture writes a round-trippable number
								// that always uses a dot as decimal separator.
								op += cmp + Double.Parse( sc ).ToString( "R", System.Globalization.CultureInfo.InvariantCulture );
							}
							else {
								if ( item.Operator == "=" || item.Operator == "{}" ) {
									strOp = "like";
								}
								else {
									strOp = "not like";
								}

								// Text fields match as a substring; single quotes are doubled so a
								// value like O'Neil stays inside the literal.
								op += string.Format( " {0} '%{1}%'", strOp, sc.Replace( "'", "''" ) );
							}
						}

						strWhere.Append( op );
					}
				}

				strWhere.Append( ")" );
				return strWhere.ToString();
			}
		}
		
		/// <summary>
		/// Frames the row with a dark line along the bottom edge and a light one along the top.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e ) {
			base.OnPaint( e );
			e.Graphics.DrawLine( Pens.DimGray, 0, Height - 1, Width, Height - 1 );
			e.Graphics.DrawLine( Pens.Gainsboro, 0, 0, Width, 0 );
		}

		/// <summary>
		/// A null cache leaves the control untouched. The table is looked up by TableName; a table
		/// with a ViewName takes its filter fields and captions from that view, otherwise from
		/// itself.
		/// </summary>
		public void Init(MetadataCache Metadata) {
			if ( Metadata == null ) {
				return;
			}

			_Metadata = Metadata;
			_tableMetadata = Metadata.Table( _strTableName );

			// Check whether there is any view metadata
			if ( _tableMetadata.ViewName.Length > 0 ) {
				_viewMetadata = _Metadata.Table( _tableMetadata.ViewName );
			}
			else {
				_viewMetadata = _tableMetadata;
			}

			panel.BorderStyle = BorderStyle.None;

			InitSimpleFilter( _Metadata, _viewMetadata, _tableMetadata );
		}

		/// <summary>
		/// Clears the panel and adds one Text item per view filter field under suspended layout, so
		/// Where builds like clauses for them. A field whose setup throws is skipped and the loop
		/// moves on.
		/// </summary>
		public void InitSimpleFilter( MetadataCache Metadata, 
									MetadataTable ViewMetadata, 
									MetadataTable TableMetadata ) {
			SuspendLayout();
			Clear();

			SimpleFilterItem filterItem;
			MetadataField Field;

			foreach ( MetadataField ViewField in ViewMetadata.FilterFields() ) {
				try {
					Field = ViewField;
					// Without a view pick list, the matching table field supplies the pick-list
					// values instead.
					if ( ViewField.PickList.Length == 0 && TableMetadata.FieldExists( ViewField.Name ) ) {
						Field = TableMetadata.Field( ViewField.Name );
					}

					filterItem = AddField( ViewField.Name, SimpleFilterTypes.Text, ViewField.Caption );
					// "?!" defers the list: the item asks for values through GetListItems each
					// time its drop arrow is clicked.
					if ( ViewField.PickList == "?!" ) {
						filterItem.RaiseListEvent = true;
					}
					else {
						filterItem.ListItems = Metadata.Engine.PickListValues( Field, true );
					}

					filterItem.GetListItems += DoGetListItems;
				}
				catch ( Exception ) {
				}
			}

			ResumeLayout();
		}

		/// <summary>
		/// Forwards an item's list request to this control's subscribers, returning null when there
		/// are none.
		/// </summary>
		private string[] DoGetListItems( string Fieldname ) {
			if ( GetListItemsEvent != null ) {
				return GetListItemsEvent( Fieldname );
			}

			return null;
		}

		public void Clear() {
			panel.Controls.Clear();
		}

		/// <summary>
		/// Keeps the items and their operators, emptying only the values.
		/// </summary>
		public void ClearValues() {
			foreach ( SimpleFilterItem item in panel.Controls ) {
				item.Text = "";
			}
		}

		public SimpleFilterItem AddField( string FieldName, SimpleFilterTypes FieldType, string Caption ) {
			return AddField( FieldName, FieldType, Caption, null );
		}

		/// <summary>
		/// Docked left and brought to front, each new item lays out to the right of the earlier
		/// ones, then sizes itself to its caption.
		/// </summary>
		public SimpleFilterItem AddField( string FieldName, SimpleFilterTypes FieldType, 
											string Caption, string[] PickListValues ) {

			SimpleFilterItem item = new SimpleFilterItem( FieldName, FieldType, Caption );
			item.ListItems = PickListValues;
			item.Dock = DockStyle.Left;
			item.EnterPressed += OnEnterPressed;

			panel.Controls.Add( item );
			item.BringToFront();
			item.DoAutoSize();

			return item;
		}

		private void OnEnterPressed() {
			if ( EnterPressedEvent != null ) {
				EnterPressedEvent();
			}
		}

		/// <summary>
		/// Case-insensitive match on field name; returns the first match or null.
		/// </summary>
		public SimpleFilterItem FilterItem( string FieldName ) {
			foreach ( SimpleFilterItem item in panel.Controls ) {
				if ( string.Compare( item.FieldName, FieldName, true ) == 0 ) {
					return item;
				}
			}

			return null;
		}

		private void SimpleFilter_KeyUp( object sender, KeyEventArgs e ) {
			if ( e.KeyCode == Keys.Return ) {
				MessageBox.Show( "!" );
			}
		}

		public string TableName {
			get { return _strTableName; }
			set { _strTableName = value; }
		}
		
		public MetadataCache Metadata {
			get { return _Metadata; }
		}

		public virtual AdvancedDataEngine Engine {
			get { return _Metadata.Engine; }
		}

		/// <summary>
		/// Saves every item with non-empty trimmed text, valid or not, as a Field element with
		/// Name, Operator and Value attributes under a Criteria root.
		/// </summary>
		public string Xml {
			get {
				XmlDocument oDoc = new XmlDocument();
				XmlNode oRoot = oDoc.CreateElement( "Criteria" );
				oDoc.AppendChild( oRoot );

				XmlElement oField;

				foreach ( SimpleFilterItem item in panel.Controls ) {
					if ( item.Text.Length > 0 ) {
						oField = oDoc.CreateElement( "Field" );
						oField.SetAttribute( "Name", item.FieldName );
						oField.SetAttribute( "Operator", item.Operator );
						oField.SetAttribute( "Value", item.Text );
						oRoot.AppendChild( oField );
					}
				}

				return oDoc.InnerXml;
			}
			// Restoring clears all values first, so fields absent from the XML end up empty. Names
			// matching no item are ignored, and an unknown Operator is rejected by the item's
			// setter, which keeps its previous operator. A null XmlResolver stops LoadXml from
			// resolving external resources.
			set {
				panel.SuspendLayout();

				ClearValues();

				XmlDocument oDoc = new XmlDocument();
				oDoc.XmlResolver = null;
				oDoc.LoadXml( value );

				XmlNode oRoot = oDoc.SelectSingleNode( "//Criteria" );
				if ( oRoot == null ) {
					panel.ResumeLayout();
					return;
				}

				SimpleFilterItem item;
				foreach ( XmlElement oField in oRoot.SelectNodes( "Field" ) ) {
					item = FilterItem( oField.GetAttribute( "Name" ) );

					if ( item != null ) {
						item.Operator = oField.GetAttribute( "Operator" );
						item.Text = oField.GetAttribute( "Value" );
					}
				}

				panel.ResumeLayout();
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
			this.panel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.AutoSize = true;
			this.panel.Location = new System.Drawing.Point( 0, 1 );
			this.panel.MaximumSize = new System.Drawing.Size( 0, 35 );
			this.panel.MinimumSize = new System.Drawing.Size( 0, 35 );
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size( 828, 35 );
			this.panel.TabIndex = 0;
			// 
			// SimpleFilter
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add( this.panel );
			this.DoubleBuffered = true;
			this.MaximumSize = new System.Drawing.Size( 10000, 54 );
			this.MinimumSize = new System.Drawing.Size( 100, 54 );
			this.Name = "SimpleFilter";
			this.Padding = new System.Windows.Forms.Padding( 0, 1, 0, 0 );
			this.Size = new System.Drawing.Size( 828, 54 );
			this.KeyUp += new System.Windows.Forms.KeyEventHandler( this.SimpleFilter_KeyUp );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		#endregion

		/// <summary>
		/// Holds every filter item; the designer fixes its height at 35 pixels, the same as an
		/// item.
		/// </summary>
		private System.Windows.Forms.Panel panel;
	}
}
