/*
 * Draws a scrollable Gantt chart: a list of resources grouped under collapsible headers on the
 * left, and coloured day-scaled booking bars on the right below a month row and a day row.
 * LoadResources builds the groups and items from a table sorted by Type, and LoadEvents then
 * attaches bars and sets the horizontal date range. Layout rectangles are shared state:
 * RefreshLayout places group and item rows using the vertical scroll offset, PaintEvents
 * recomputes bar bounds on every paint, and mouse hit-testing reads those stored bounds. Bookings
 * are created and edited through a detail form supplied by a ResourceAllocationOpening handler, or
 * through the stock frmEditEvent, so Init must supply metadata first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Services;
using SYTAREX.UI.Popups;
using SYTAREX.Data.Properties;
using SYTAREX.DataUI.Base;

namespace SYTAREX.DataUI.GanttChart
{
	#region Gantt

	public class Gantt : UserControl
	{
		/// <summary>
		/// Every resource row, group header and header band is this many pixels tall.
		/// </summary>
		const int ROW_HEIGHT = 20;
		/// <summary>
		/// The chart body starts below two header bands, the month bar and the day-number row,
		/// which together are ROW_HEIGHT * 2 high.
		/// </summary>
		const int ROW_TOP = 40;
		
		List<Date> _colHolidays = new List<Date>();
		List<ResourceGroup> _colResourceGroups = new List<ResourceGroup>();
		public SYTAREX.Data.MetadataCache _Metadata;
		
		/// <summary>
		/// _dateMin and _dateMax span every loaded bar and define the horizontal scroll range,
		/// while _dateStart is the day painted in the first chart column.
		/// </summary>
		Date _dateMax = Date.Today;
		Date _dateMin = Date.Today;
		Date _dateStart = Date.Today;
		bool _blnDebug;
		/// <summary>
		/// Pixels per day: ZoomIn and ZoomOut change it in steps of 5, and ZoomOut never takes it
		/// below 20.
		/// </summary>
		int _intScale = 20;
		/// <summary>
		/// Set by LoadResources to the widest measured resource caption, with ROW_HEIGHT as the
		/// floor.
		/// </summary>
		int _intWidthResourceList = 20;
		
		bool _blnShowFilter;

		IContainer components;
		HScrollBar HScroll;
		VScrollBar VScroll;
		SuperTooltip superTip;
		Timer timerHoverDelay;
		ContextMenuStrip mnuSelect;
		SimpleFilterItem FilterBox;
		
		#region Gantt Events
		
		/// <summary>
		/// Raised when Enter is pressed in the filter box; the handler is expected to read Filter
		/// and reload the chart.
		/// </summary>
		public event SimpleEventHandler FilterChanged;
		/// <summary>
		/// Raised before a booking form opens, so the host can supply its own detail form for the
		/// resource's group.
		/// </summary>
		public event ResourceAllocationOpeningDelegate ResourceAllocationOpening;
		public delegate void ResourceAllocationOpeningDelegate(Gantt sender, ResourceAllocationOpeningArgs args);
		/// <summary>
		/// A handler fills in AllocationDetailForm; if it stays null, the stock frmEditEvent is
		/// used. That form must contain a GanttColorPicker named "CboColor", because the bar colour
		/// is read from that control after OK.
		/// </summary>
		public class ResourceAllocationOpeningArgs
		{
			public baseRecordDetailForm AllocationDetailForm;
			public string GroupName = "";
			public ResourceAllocationOpeningArgs(string GroupName)
			{
				this.GroupName = GroupName;
			}
		}

		/// <summary>
		/// AddEvent and EditEvent pass this metadata to each form's DataBinder, and double-click
		/// does nothing while it is null, so call this before any editing.
		/// </summary>
		public void Init(SYTAREX.Data.MetadataCache Metadata)
		{
			_Metadata = Metadata;
		}
		#endregion

		public Gantt()
		{
			InitializeComponent();
		}

		#region Public Interface
		
		public string Filter
		{
			get
			{
				return FilterBox.Where;
			}
		}

		/// <summary>
		/// Returns the live list, so dates added by callers are painted light yellow in the day
		/// columns on the next repaint.
		/// </summary>
		public List<Date> Holidays
		{
			get
			{
				return _colHolidays;
			}
		}
		
		public bool ShowFilter
		{
			get
			{
				return _blnShowFilter;
			}
			set
			{
				_blnShowFilter = value;
				FilterBox.Visible = _blnShowFilter;
			}
		}

		/// <summary>
		/// Empties every group before dropping the list, so no items or bars remain reachable. It
		/// also reapplies the filter box visibility.
		/// </summary>
		public void Clear()
		{
			foreach (ResourceGroup Group in _colResourceGroups)
			{
				Group.Clear();
			}
			_colResourceGroups.Clear();
			FilterBox.Visible = _blnShowFilter;
		}

		/// <summary>
		/// Does nothing unless a resource row is selected. A new allocation row is pre-filled with
		/// the resource UUID and today's date as both start and end, then shown modally. The bar is
		/// added only after OK and a successful DataBinder.Update.
		/// </summary>
		public void AddEvent()
		{
			if (_itemCurrent == null)
				return;

			DataRow drNew;
			if (ResourceAllocationOpening != null)
			{
				ResourceAllocationOpeningArgs Args = new ResourceAllocationOpeningArgs(_itemCurrent.ParentGroup.Name);
				ResourceAllocationOpening(this, Args);
				
				// When a handler supplies a form, the stock path below is skipped entirely. That
				// form is not disposed here, because it belongs to the handler.
				if (Args.AllocationDetailForm != null)
				{
					Args.AllocationDetailForm.DataBinder.Init(_Metadata);

					drNew = Args.AllocationDetailForm.DataBinder.AddNew();
					drNew["UUIDResource"] = _itemCurrent.UUID;
					drNew["DateStart"] = DateTime.Today;
					drNew["DateEnd"] = DateTime.Today;
					Args.AllocationDetailForm.DataBinder.Select(drNew);

					// The hover tooltip would otherwise stay on screen over the modal dialog.
					HideToolTip();
					
					if (Args.AllocationDetailForm.ShowDialog() != DialogResult.OK)
						return;
					
					Args.AllocationDetailForm.DataBinder.Update();
					_itemCurrent.AddEvent(drNew).Color = ((GanttColorPicker)Args.AllocationDetailForm.Controls["CboColor"]).Color;
					Invalidate();
					return;
					
				}
			}

			// The stock resource allocator
			using (frmEditEvent frmStock = new frmEditEvent())
			{
				frmStock.DataBinder.Init(_Metadata);
				
				drNew = frmStock.DataBinder.AddNew();
				drNew["UUIDResource"] = _itemCurrent.UUID;
				drNew["DateStart"] = DateTime.Today;
				drNew["DateEnd"] = DateTime.Today;
				frmStock.DataBinder.Select(drNew);
				
				if (frmStock.ShowDialog() != DialogResult.OK)
					return;
				
				frmStock.DataBinder.Update();
				_itemCurrent.AddEvent(drNew).Color = frmStock.CboColor.Color;
				Invalidate();
			}
		}

		/// <summary>
		/// Deletes the record through the engine first, then removes the first bar with that UUID.
		/// Returning right after Remove keeps the foreach from continuing over the modified list.
		/// </summary>
		void DeleteEvent(string UUID)
		{
			_Metadata.Engine.DeleteRecord("ResourceAllocation", UUID);

			foreach (ResourceGroup Group in _colResourceGroups)
			{
				foreach (ResourceItem Item in Group.Items)
				{
					foreach (ResourceEvent EventX in Item.Events)
					{
						if (EventX.UUID == UUID)
						{
							Item.Events.Remove(EventX);
							return;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// This schema is what LoadResources reads: rows must be sorted by Type, and each run of
		/// equal Type values becomes one group. Locked falls back to false when it cannot be
		/// parsed.
		/// </summary>
		public DataTable BlankResourcesDataTable()
		{
			DataTable dt = new DataTable("GanttResources");
			dt.Columns.Add("Type", typeof(string));
			dt.Columns.Add("UUID", typeof(string));
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("Locked", typeof(string));
			dt.Columns.Add("SourceTable", typeof(string));
			return dt;
		}

		/// <summary>
		/// Empty table in the shape expected by LoadEvents; rows must be sorted by UUIDResource.
		/// </summary>
		public DataTable BlankEventsDataTable()
		{
			DataTable dt = new DataTable("GanttEvents");
			dt.Columns.Add("UUID", typeof(string));
			dt.Columns.Add("UUIDResource", typeof(string));
			dt.Columns.Add("Summary", typeof(string));
			dt.Columns.Add("DateStart", typeof(DateTime));
			dt.Columns.Add("DateEnd", typeof(DateTime));
			dt.Columns.Add("Color", typeof(Color));
			dt.Columns.Add("Tentative", typeof(bool));
			dt.Columns.Add("Description", typeof(string));
			return dt;
		}

		// The table is sorted by 'Type'
		public void LoadResources(DataTable value)
		{
			// Runs in a try/finally so the Graphics object taken from the window handle is
			// disposed even if a row fails to load.
			SYTAREX.Data.DataEngine.DebugData(value);

			Clear();

			// Create Groups
			ResourceGroup group = new ResourceGroup("");
			ResourceItem item;
			
			// The width is needed for the '_intWidthResourceList'
			Graphics g = Graphics.FromHwnd(Handle);

			try
			{
				foreach (DataRow row in value.Rows)
				{
					// A new group starts only when Type changes from the previous row. With rows
					// ordered A, B, A, three groups are created and the two A groups stay
					// separate.
					if (group.Name != row["Type"].ToString())
					{
						group = new ResourceGroup(row["Type"].ToString());
						_colResourceGroups.Add(group);
					}

					item = new ResourceItem(row["UUID"].ToString(), row["Name"].ToString(), SafeDataCaster.ToBool(row["Locked"], false), group);
					
					if (row.Table.Columns.Contains("SourceTable"))
						item.SourceTable = SafeDataCaster.ToString(row["SourceTable"], "");
					
					group.Items.Add(item);
				}

				// Calculate '_intWidthResourceList'
				_intWidthResourceList = ROW_HEIGHT;
				SizeF textSize;
				foreach (ResourceGroup origGroup in _colResourceGroups)
				{
					foreach (ResourceItem resource in origGroup.Items)
					{
						textSize = g.MeasureString(resource.Caption, this.Font);
						if (textSize.Width > _intWidthResourceList)
							_intWidthResourceList = (int)textSize.Width;
					}
				}

				// Re-map the item's boundaries
				int y = ROW_TOP;
				foreach (ResourceGroup resGroup in _colResourceGroups)
				{
					resGroup.Bounds = new Rectangle(0, y, VScroll.Left, ROW_HEIGHT);
					y += ROW_HEIGHT;

					foreach (ResourceItem resource in resGroup.Items)
					{
						resource.Bounds = new Rectangle(0, y, VScroll.Left, ROW_HEIGHT);
						y += ROW_HEIGHT;
					}
				}
			}
			finally
			{
				if (g != null)
					g.Dispose();
			}
		}

		/// <summary>
		/// Every load resets the view to start at today, and the range starts as just today before
		/// it widens to cover the loaded bars. Each resource is looked up only when UUIDResource
		/// changes, which is why the rows must be ordered by it.
		/// </summary>
		public void LoadEvents(DataTable value)
		{
			string UUIDResource = "";
			ResourceItem resource = null;
			
			_dateStart = _dateMin = _dateMax = Date.Today;
			
			// Clear all the events
			foreach (ResourceGroup group in _colResourceGroups)
			{
				group.ClearEvents();
			}

			// table is ordered by UUIDResource
			ResourceEvent evt;
			foreach (DataRow row in value.Rows)
			{
				if (UUIDResource != row["UUIDResource"].ToString())
				{
					UUIDResource = row["UUIDResource"].ToString();
					resource = GetResource(UUIDResource);
				}

				// Rows whose resource is unknown are skipped, and a row that fails inside AddEvent
				// is dropped without stopping the load.
				if (resource != null)
				{
					try
					{
						evt = resource.AddEvent(row);
						
						// Reset the scrollbar's bounds
						if ((int)evt.dateStart < (int)_dateMin)
							_dateMin = evt.dateStart;

						if ((int)evt.dateEnd > (int)_dateMax)
							_dateMax = evt.dateEnd;
					}
					catch (Exception) { }
				}
			}
			
			// The scroll position counts days from _dateMin. Example: bars from 10 days ago to 30
			// days ahead give Maximum 40 and Value 10, so scrolling back to 0 shows the earliest
			// bar at the left edge.
			HScroll.Maximum = _dateMin.DiffDays(_dateMax);
			HScroll.Value = _dateMin.DiffDays(_dateStart);

			UpdateScrollBounds();
			RefreshLayout();
		}
		
		/// <summary>
		/// DataView.ToTable copies the rows in the view's sort order and filter, so the sort that
		/// LoadResources needs can come from the view.
		/// </summary>
		public void LoadResources(DataView value)
		{
			LoadResources(value.ToTable());
		}

		public void LoadEvents(DataView value)
		{
			LoadEvents(value.ToTable());
		}
		
		/// <summary>
		/// Linear search across all groups; returns the first match, or null when no resource has
		/// that UUID.
		/// </summary>
		public ResourceItem GetResource(string UUID)
		{
			foreach (ResourceGroup group in _colResourceGroups)
			{
				foreach (ResourceItem resource in group.Items)
				{
					if (resource.UUID == UUID)
						return resource;
				}
			}
			return null;
		}
		
		public void RefreshChart()
		{
			Invalidate();
		}
		
		public void ZoomIn()
		{
			_intScale += 5;
			UpdateScrollBounds();
			Invalidate();
		}

		public void ZoomOut()
		{
			// Example: at 25 pixels per day one step gives 20; at 20 or 24 the zoom stays
			// unchanged.
			if (_intScale < 25)
				return;
			
			_intScale -= 5;
			UpdateScrollBounds();
			Invalidate();
		}
		
		#endregion

		#region Window & Gantt Events

		void HScroll_Scroll(object sender, ScrollEventArgs e)
		{
			// Moves the first visible day to the scroll position, counted in days from _dateMin.
			_dateStart = _dateMin.AddDays(HScroll.Value);
			Invalidate();
		}

		void HScroll_Resize(object sender, EventArgs e)
		{
			UpdateScrollBounds();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Clicks on the resource list toggle a group header or select a resource row.
			// Right-clicks on the chart area list the bars under the pointer. Clicks on the
			// vertical scrollbar strip itself fall through both branches.
			if (e.X < VScroll.Left)
			{
				// ResourceGroups
				foreach (ResourceGroup group in _colResourceGroups)
				{
					if (group.Bounds.Contains(e.X, e.Y))
					{
						// After the toggle, UpdateScrollBounds recomputes the row count and calls
						// RefreshLayout, so rows below the header move up or down.
						group.Colapsed = !group.Colapsed;
						UpdateScrollBounds();
						return;
					}
					else if (!group.Colapsed)
					{
						foreach (ResourceItem resource in group.Items)
						{
							if (resource.Bounds.Contains(e.X, e.Y))
							{
								UnselectResource();
								resource.Selected = true;
								_itemCurrent = resource;
								Invalidate();
								return;
							}
						}
					}
				}
			}
			else if (e.X > VScroll.Right)
			{
				// Chart
				if (e.Button == MouseButtons.Right)
				{
					// Show popup menu
					mnuSelect.Items.Clear();
					// Overlapping bars can share a point, so the menu gets one entry per bar under
					// the pointer. Bars of collapsed groups and of locked resources are left out,
					// and nothing is shown when no bar matches.
					foreach (ResourceGroup group in _colResourceGroups)
					{
						if (!group.Colapsed)
						{
							foreach (ResourceItem resource in group.Items)
							{
								if (!resource.Locked)
								{
									foreach (ResourceEvent evt in resource.Events)
									{
										if (evt.Bounds.Contains(e.X, e.Y))
										{
											ToolStripItem oMenu = mnuSelect.Items.Add(evt.Caption, Resources.FileOpen, EditBarEvent);
											oMenu.Tag = evt;
										}
									}
								}
							}
						}
					}
					if (mnuSelect.Items.Count > 0)
						mnuSelect.Show(PointToScreen(e.Location));
				}
			}
		}

		/// <summary>
		/// Records the chosen bar as _eventCurrent before editing, because EditEvent writes its
		/// results back to _eventCurrent.
		/// </summary>
		void EditBarEvent(object sender, EventArgs e)
		{
			ResourceEvent evt = (sender as ToolStripItem).Tag as ResourceEvent;
			_eventCurrent = evt;
			EditEvent(evt.UUID, evt.ParentItem.ParentGroup.Name);
		}

		void UnselectResource()
		{
			foreach (ResourceGroup Group in _colResourceGroups)
			{
				foreach (ResourceItem Item in Group.Items)
				{
					Item.Selected = false;
				}
			}
			_itemCurrent = null;
		}

		// Mouse hover (over events)
		ResourceEvent _eventCurrent;
		/// <summary>
		/// The selected resource row: AddEvent attaches new bookings to it, and double-click falls
		/// back to it when no bar is hovered.
		/// </summary>
		ResourceItem _itemCurrent;

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Cleared on every move, so _eventCurrent names a bar only while the pointer is over
			// one. Double-click and the hover tooltip both depend on that.
			_eventCurrent = null;
			if (e.X > VScroll.Right)
			{
				foreach (ResourceGroup group in _colResourceGroups)
				{
					// Bookings of collapsed groups keep stale bounds and are not hovered.
					if (group.Colapsed)
						continue;
					foreach (ResourceItem resource in group.Items)
					{
						foreach (ResourceEvent evt in resource.Events)
						{							
							if (evt.Bounds.Contains(e.X, e.Y))
							{
								_eventCurrent = evt;
								timerHoverDelay.Enabled = true;
								return;
							}
						}
					}
				}
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			timerHoverDelay.Enabled = false;
			superTip.HideTooltip();
		}
		
		/// <summary>
		/// Fires after the 1000 ms interval and stops itself, so the tooltip is shown once per
		/// hover.
		/// </summary>
		void timerHoverDelay_Tick(object sender, EventArgs e)
		{
			timerHoverDelay.Enabled = false;
			if (_eventCurrent != null)
			{
				Point pt = new Point(_eventCurrent.Bounds.X, _eventCurrent.Bounds.Bottom);
				
				// A bar that starts off-screen to the left would place the tooltip over the
				// resource list, so X is clamped to the chart edge.
				if (pt.X < VScroll.Right)
					pt.X = VScroll.Right;
				
				superTip.ShowTip(PointToScreen(pt), _eventCurrent.Caption, _eventCurrent.DateSummary, null, 200);
			}
		}

		public void HideToolTip()
		{
			timerHoverDelay.Enabled = false;
			superTip.HideTooltip();
		}

		void Gantt_DoubleClick(object sender, EventArgs e)
		{
			// The hovered bar takes priority over the selected resource. Locked bars cannot be
			// opened. A resource opens its SourceTable record when that is non-empty; otherwise a
			// quick find by its UUID is requested.
			if (_eventCurrent != null && _Metadata != null)
			{
				if (!_eventCurrent.Locked)
					EditEvent(_eventCurrent.UUID, _eventCurrent.ParentItem.ParentGroup.Name);
			}
			else if (_itemCurrent != null && _Metadata != null)
			{
				if (_itemCurrent.SourceTable.Length > 0)
					_Metadata.Engine.SendComponentMessage(this, "OpenRecord", new SYTAREX.Data.OpenRecordEventArgs(_itemCurrent.SourceTable, _itemCurrent.UUID));
				else
					_Metadata.Engine.SendComponentMessage(this, "DoQuickFind", new SYTAREX.Data.SecondaryKeyEventArgs(_itemCurrent.UUID));
			}
		}

		/// <summary>
		/// Uses the handler's form when one is supplied; otherwise it creates a stock form. OK
		/// reloads _eventCurrent from the row and takes the colour from the form's CboColor. Abort
		/// deletes the booking. Cancel and any other result change nothing.
		/// </summary>
		void EditEvent(string UUID, string GroupName)
		{
			baseRecordDetailForm frmDetail = null, frmStock = null;

			if (ResourceAllocationOpening != null)
			{
				ResourceAllocationOpeningArgs Args = new ResourceAllocationOpeningArgs(GroupName);
				ResourceAllocationOpening(this, Args);
				
				if (Args.AllocationDetailForm != null)
					frmDetail = Args.AllocationDetailForm;
			}
			
			if (frmDetail == null)
				frmDetail = frmStock = new frmEditEvent();
			
			frmDetail.DataBinder.Init(_Metadata);
			frmDetail.DataBinder.Select(UUID);
			// SaveRecord lets go of the record once it is saved; the bar is loaded from it after OK.
			DataRow drEvent = frmDetail.DataBinder.Record;
			
			HideToolTip();
			switch (frmDetail.ShowDialog())
			{
				case DialogResult.OK:
					_eventCurrent.Load(drEvent);
					_eventCurrent.Color = ((GanttColorPicker)frmDetail.Controls["CboColor"]).Color;
					Invalidate();
					break;

				case DialogResult.Abort:
					DeleteEvent(UUID);
					Invalidate();
					break;

				case DialogResult.Cancel:
					break;
			}
			// Only the stock form is the chart's own; a handler's form stays the handler's.
			if (frmStock != null)
				frmStock.Dispose();
		}

		/// <summary>
		/// LargeChange is the number of whole days visible. Example: width 807 minus a scrollbar
		/// right edge of 268 leaves 539 pixels, and 539 / 20 gives 26 days per page. Any exception
		/// is swallowed, but RefreshLayout still runs.
		/// </summary>
		void UpdateScrollBounds()
		{
			try
			{
				HScroll.LargeChange = (this.Width - VScroll.Right) / _intScale;

				int row = ResourceRows;
				// Example: 25 visible rows are 500 pixels against a 415 pixel scrollbar, so
				// scrolling turns on with Maximum 500 and a page of 415. With 20 rows (400 pixels)
				// it turns off and resets to the top.
				int overflow = (row * ROW_HEIGHT) - VScroll.Height;
				
				if (overflow > 0)
				{
					VScroll.Enabled = true;
					VScroll.Maximum = (row * ROW_HEIGHT);
					VScroll.SmallChange = ROW_HEIGHT;
					VScroll.LargeChange = VScroll.Height;
				}
				else
				{
					VScroll.Enabled = false;
					VScroll.Value = 0;
				}
			}
			catch { }

			RefreshLayout();
		}

		void Gantt_Leave(object sender, EventArgs e)
		{
			HideToolTip();
		}

		void VScroll_Scroll(object sender, ScrollEventArgs e)
		{
			RefreshLayout();
		}

		void Filter_EnterPressed()
		{
			if (FilterChanged != null)
				FilterChanged(this);
		}

		public void ClearFilter()
		{
			FilterBox.ResetText();
		}

		#endregion
	
		#region Properties
		
		/// <summary>
		/// Group headers always count, but items count only in expanded groups. Example: two groups
		/// of three items with one collapsed gives 2 + 3 = 5 rows.
		/// </summary>
		int ResourceRows
		{
			get
			{
				int iRow = 0;
				foreach (ResourceGroup Group in _colResourceGroups)
				{
					iRow++;
					if (!Group.Colapsed)
					{
						foreach (ResourceItem Item in Group.Items)
						{
							iRow++;
						}
					}
				}
				return iRow;
			}
		}
		
		#endregion
		
		#region Painting Methods

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			UpdateScrollBounds();
		}

		/// <summary>
		/// The header paints each day column down the full height. The resource list then covers
		/// the left side in white, and the bars are drawn last on top of both.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			//Painting order is important. Gray boxes must be drawn before the events.
			try
			{
				PaintHeader(e);
				PaintResourceList(e);
				PaintEvents(e);
			}
			catch
			{
				// Sometimes the window is dragged too fast for the Gantt chart to repaint,
				// So the canvas inside it end's up null.
			}
		}
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollBounds();
		}
		
		/// <summary>
		/// Clipped to the chart below the header, so bars scrolled left or up do not paint over the
		/// list or the date rows. Bounds are rebuilt on every paint from the current start date,
		/// scale and row position, and hit-testing then uses those stored bounds.
		/// </summary>
		void PaintEvents(PaintEventArgs e)
		{
			e.Graphics.SetClip(new RectangleF(VScroll.Right, ROW_TOP, this.Width, this.Height));
			Brush oBrush;
			using (StringFormat oString = new StringFormat())
			{
				oString.Alignment = StringAlignment.Center;
				oString.LineAlignment = StringAlignment.Center;
				oString.FormatFlags = StringFormatFlags.NoWrap;
				
				foreach (ResourceGroup resourceGroup in _colResourceGroups)
				{
					if (!resourceGroup.Colapsed)
					{
						foreach (ResourceItem item in resourceGroup.Items)
						{
							foreach (ResourceEvent evt in item.Events)
							{
								evt.Bounds = new Rectangle(DateX(evt.dateStart), item.Bounds.Top, evt.Days * _intScale, item.Bounds.Height);
								// Shrinking by 2 pixels on each side leaves a gap between adjacent
								// bars and rows.
								evt.Bounds.Inflate(-2, -2);
								// Tentative bars use alpha 120, so the day columns show through
								// them.
								if (evt.Tentative)
									oBrush = new SolidBrush(Color.FromArgb(120, evt.Color));
								else
									oBrush = new SolidBrush(evt.Color);
								
								e.Graphics.FillRectangle(oBrush, evt.Bounds);
								RectangleF rctText = evt.Bounds;
								
								// The caption is centred within the visible part of the bar.
								// Example: a bar from x=200 to 400 with the chart edge at 268 gets
								// a text rectangle from 268 that is 132 wide.
								if (rctText.Left < VScroll.Right && rctText.Right > VScroll.Right)
								{
									rctText.Width -= VScroll.Right - rctText.Left;
									rctText.X = VScroll.Right;
								}
								else if (rctText.Right > this.Width && rctText.Left < this.Width)
									rctText.Width -= rctText.Right - this.Width;
								
								if (evt.Tentative)
									e.Graphics.DrawString(evt.Caption, this.Font, new SolidBrush(Color.FromArgb(120, Color.Black)), rctText, oString);
								else
									e.Graphics.DrawString(evt.Caption, this.Font, Brushes.Black, rctText, oString);

								e.Graphics.DrawRectangle(Pens.Gray, evt.Bounds);
								
								oBrush.Dispose();
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Walks day by day from _dateStart, one _intScale-wide column at a time, until one column
		/// past the right edge. Each month bar is drawn when the month changes, from where that
		/// month began to the current X, and the last partial month is drawn after the loop.
		/// </summary>
		void PaintHeader(PaintEventArgs e)
		{
			int iMonth1 = VScroll.Right;
			int X = VScroll.Right;
			Date dateCurrent = _dateStart;
			int iMonth = dateCurrent.Month;
			
			Brush oBrush;
			using (StringFormat oString = new StringFormat())
			{
				oString.Alignment = StringAlignment.Center;
				oString.LineAlignment = StringAlignment.Center;
				
				while (X < this.Width + _intScale)
				{
					Rectangle rctCell = new Rectangle(X, ROW_HEIGHT, _intScale, ROW_HEIGHT);

					e.Graphics.FillRectangle(Brushes.WhiteSmoke, rctCell);
					// Colour priority is holiday, then today, then weekend, then weekday; a
					// holiday that falls on today stays yellow.
					if (_colHolidays.Contains(dateCurrent))
						oBrush = Brushes.LightYellow;
					else if (dateCurrent == Date.Today)
						oBrush = Brushes.LightSkyBlue;
					else if (dateCurrent.DayOfWeek == DayOfWeek.Saturday || dateCurrent.DayOfWeek == DayOfWeek.Sunday)
						oBrush = Brushes.WhiteSmoke;
					else
						oBrush = Brushes.White;
					
					e.Graphics.FillRectangle(oBrush, X, ROW_HEIGHT, _intScale, this.Height);
					e.Graphics.DrawRectangle(Pens.Gray, X, ROW_TOP, _intScale, this.Height);

					e.Graphics.DrawString(dateCurrent.Day.ToString(), this.Font, Brushes.Black, rctCell, oString);
					e.Graphics.DrawRectangle(Pens.Gray, rctCell);

					X += _intScale;
					dateCurrent++;
					
					if (iMonth != dateCurrent.Month)
					{
						DrawMonth(e.Graphics, Date.MonthString(iMonth), iMonth1, X);
						iMonth1 = X;
						iMonth = dateCurrent.Month;
						// A 3-pixel dark line marks each month boundary through the full height of
						// the chart.
						e.Graphics.FillRectangle(Brushes.DarkGray, X - 1, 0, 3, this.Height);
					}
				}
				
				DrawMonth(e.Graphics, Date.MonthString(iMonth), iMonth1, X);
			}
		}

		void DrawMonth(Graphics g, string Month, int X1, int X2)
		{
			// Paint Month Bar
			using (StringFormat oString = new StringFormat())
			{
				oString.Alignment = StringAlignment.Center;
				oString.LineAlignment = StringAlignment.Center;
				
				// Starts at y = -1 and is 21 high, so the top border line is drawn just outside
				// the control and the bar meets the day row at ROW_HEIGHT.
				Rectangle rctHead = new Rectangle(X1, -1, X2 - X1, 21);
				g.FillRectangle(Brushes.WhiteSmoke, rctHead);
				using (Font oFontBold = new Font(this.Font, FontStyle.Bold))
				{
					g.DrawString(Month, oFontBold, Brushes.DimGray, rctHead, oString);
					g.DrawRectangle(Pens.Gray, rctHead);
				}
			}
		}

		/// <summary>
		/// Stacks rows from ROW_TOP shifted up by the vertical scroll value. Items of collapsed
		/// groups are not repositioned and keep their previous bounds.
		/// </summary>
		void RefreshLayout()
		{
			Rectangle rctBound = new Rectangle(0, ROW_TOP - VScroll.Value, VScroll.Left + 1, ROW_HEIGHT);
			foreach (ResourceGroup group in _colResourceGroups)
			{
				group.Bounds = rctBound;
				rctBound.Y += ROW_HEIGHT;
				if (!group.Colapsed)
				{
					foreach (ResourceItem item in group.Items)
					{
						item.Bounds = rctBound;
						rctBound.Y += ROW_HEIGHT;
					}
				}
			}
			Invalidate();
		}
		
		void PaintResourceList(PaintEventArgs e)
		{
			// The clip keeps list rows that are scrolled above ROW_TOP from painting over the
			// header bands.
			e.Graphics.SetClip(new RectangleF(0, ROW_TOP, this.Width, this.Height));
			
			e.Graphics.FillRectangle(Brushes.White, 0, ROW_TOP, VScroll.Left, this.Height);
			
			using (Font oFontBold = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold))
			{
				using (StringFormat oString = new StringFormat(StringFormatFlags.NoWrap))
				{
					oString.Alignment = StringAlignment.Near;
					oString.LineAlignment = StringAlignment.Center;
					
					foreach (ResourceGroup Group in _colResourceGroups)
					{
						e.Graphics.FillRectangle(Brushes.GhostWhite, Group.Bounds);
						e.Graphics.DrawImage(Resources.ResourceGroupBG, Group.Bounds, 0, 0, 1, ROW_HEIGHT, GraphicsUnit.Pixel);
						if (Group.Colapsed)
							e.Graphics.DrawImage(Resources.NodeCollapsed, Group.Bounds.X + 4, Group.Bounds.Y + 5);
						else
							e.Graphics.DrawImage(Resources.NodeExpanded, Group.Bounds.X + 4, Group.Bounds.Y + 5);
						
						Rectangle rctString = Group.Bounds;
						// Insetting by 15 pixels leaves room for the expand/collapse icon drawn at
						// X+4.
						rctString.Inflate(-15, 0);
						e.Graphics.DrawString(Group.Name, oFontBold, Brushes.Black, rctString, oString);
						
						if (!Group.Colapsed)
						{
							foreach (ResourceItem Item in Group.Items)
							{
								if (Item.Selected)
								{
									// The selection highlight spans the whole control width, so it
									// also tints the chart row; the bars painted afterwards sit on
									// top of it.
									Rectangle rctBack = new Rectangle(0, Item.Bounds.Y, this.Width, Item.Bounds.Height + 1);
									
									using (Brush oBrush = new SolidBrush(Color.FromArgb(100, Color.Navy)))
									{
										e.Graphics.FillRectangle(oBrush, rctBack);
									}
									
									e.Graphics.DrawString(Item.Caption, oFontBold, Brushes.White, Item.Bounds, oString);
								}
								else
									e.Graphics.DrawString(Item.Caption, this.Font, Brushes.Black, Item.Bounds, oString);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Example: with _dateStart today, a bar starting 3 days later at 20 pixels per day and the
		/// chart edge at 268 starts at x = 268 + 60 = 328. Dates before _dateStart give x values
		/// left of the chart edge.
		/// </summary>
		int DateX(Date Value)
		{
			return VScroll.Right + _dateStart.DiffDays(Value) * _intScale;
		}
		
		#endregion

		#region Window Managment Code
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		///   Required method for Designer support - do not modify
		///   the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Gantt));
			this.HScroll = new System.Windows.Forms.HScrollBar();
			this.VScroll = new System.Windows.Forms.VScrollBar();
			this.superTip = new SYTAREX.UI.Popups.SuperTooltip(components);
			this.mnuSelect = new System.Windows.Forms.ContextMenuStrip(components);
			this.timerHoverDelay = new System.Windows.Forms.Timer(components);
			this.FilterBox = new SYTAREX.DataUI.SimpleFilterItem();
			this.SuspendLayout();
			// 
			// HScroll
			// 
			this.HScroll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.HScroll.Location = new System.Drawing.Point(251, 455);
			this.HScroll.Name = "HScroll";
			this.HScroll.Size = new System.Drawing.Size(556, 17);
			this.HScroll.TabIndex = 0;
			this.superTip.SetToolTipImage(this.HScroll, null);
			this.HScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.HScroll_Scroll);
			this.HScroll.Resize += new System.EventHandler(this.HScroll_Resize);
			// 
			// VScroll
			// 
			this.VScroll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			            | System.Windows.Forms.AnchorStyles.Left)));
			this.VScroll.Enabled = false;
			this.VScroll.Location = new System.Drawing.Point(251, 40);
			this.VScroll.Name = "VScroll";
			this.VScroll.Size = new System.Drawing.Size(17, 415);
			this.VScroll.TabIndex = 1;
			this.superTip.SetToolTipImage(this.VScroll, null);
			this.VScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.VScroll_Scroll);
			// 
			// superTip
			// 
			this.superTip.InitialDelay = 1000;
			this.superTip.ShowDelay = 10000;
			// 
			// mnuSelect
			// 
			this.mnuSelect.Name = "mnuSelect";
			this.mnuSelect.Size = new System.Drawing.Size(61, 4);
			this.superTip.SetToolTipImage(this.mnuSelect, null);
			// 
			// timerHoverDelay
			// 
			this.timerHoverDelay.Interval = 1000;
			this.timerHoverDelay.Tick += new System.EventHandler(this.timerHoverDelay_Tick);
			// 
			// FilterBox
			// 
			this.FilterBox.Caption = "Filter";
			this.FilterBox.FieldName = "Name";
			this.FilterBox.FieldType = SYTAREX.DataUI.SimpleFilterTypes.Text;
			this.FilterBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FilterBox.Location = new System.Drawing.Point(0, 2);
			this.FilterBox.MaximumSize = new System.Drawing.Size(2333, 35);
			this.FilterBox.MinimumSize = new System.Drawing.Size(41, 35);
			this.FilterBox.Name = "FilterBox";
			this.FilterBox.Operator = "=";
			this.FilterBox.Size = new System.Drawing.Size(268, 35);
			this.FilterBox.TabIndex = 2;
			this.superTip.SetToolTipImage(this.FilterBox, null);
			this.FilterBox.EnterPressed += new BasicEventHandler(this.Filter_EnterPressed);
			// 
			// Gantt
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.FilterBox);
			this.Controls.Add(this.VScroll);
			this.Controls.Add(this.HScroll);
			this.DoubleBuffered = true;
			this.Name = "Gantt";
			this.Size = new System.Drawing.Size(807, 472);
			this.superTip.SetToolTipImage(this, null);
			this.DoubleClick += new System.EventHandler(this.Gantt_DoubleClick);
			this.Leave += new System.EventHandler(this.Gantt_Leave);
			this.ResumeLayout(false);
		}

		#endregion
	}
	#endregion
}
