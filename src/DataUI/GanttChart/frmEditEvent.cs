using System;
using System.Windows.Forms;
using SYTAREX.Data.Properties;
using SYTAREX.DataUI.Base;

namespace SYTAREX.DataUI.GanttChart
{
	/// <summary>
	/// The Gantt chart's stock booking form: a ResourceAllocation record with its summary,
	/// category (CboColor, which gives the bar its colour), days, tentative flag and description.
	/// Save closes it with OK, upon which the chart reads the saved booking; Delete closes it
	/// with Abort, upon which the chart deletes the booking.
	/// </summary>
	public class frmEditEvent : baseRecordDetailForm
	{
		public GanttColorPicker CboColor;
		TextBox txtSummary;
		TextBox txtDescription;
		NullableDatePicker dtpStart;
		NullableDatePicker dtpEnd;
		CheckBox chkTentative;

		public frmEditEvent()
		{
			InitializeComponent();
			AddCommand("Delete", Resources.RecordDelete, cmdDelete_Click, ToolStripItemDisplayStyle.ImageAndText);
		}

		void cmdDelete_Click(object sender, EventArgs e)
		{
			// No record is left for closing to ask about; the chart deletes the booking on Abort.
			DataBinder.Record = null;
			DialogResult = DialogResult.Abort;
		}

		void AddField(Control Field, string Name, string DataField, string Caption, int Top)
		{
			Label lbl = new Label();
			lbl.Text = Caption;
			lbl.Location = new System.Drawing.Point(12, Top + 3);
			lbl.AutoSize = true;
			Field.Name = Name;
			Field.Location = new System.Drawing.Point(100, Top);
			Field.Width = 300;
			Controls.Add(lbl);
			Controls.Add(Field);
			DataBinder.SetDataField(Field, DataField);
			DataBinder.SetDataLabel(Field, lbl);
		}

		private void InitializeComponent()
		{
			this.txtSummary = new TextBox();
			this.CboColor = new GanttColorPicker();
			this.dtpStart = new NullableDatePicker();
			this.dtpEnd = new NullableDatePicker();
			this.chkTentative = new CheckBox();
			this.txtDescription = new TextBox();
			this.SuspendLayout();
			AddField(this.txtSummary, "txtSummary", "Summary", "Summary:", 42);
			AddField(this.CboColor, "CboColor", "Color", "Category:", 69);
			AddField(this.dtpStart, "dtpStart", "DateStart", "Start:", 96);
			AddField(this.dtpEnd, "dtpEnd", "DateEnd", "End:", 123);
			AddField(this.chkTentative, "chkTentative", "Tentative", "Tentative:", 150);
			AddField(this.txtDescription, "txtDescription", "Description", "Description:", 177);
			this.txtDescription.Multiline = true;
			this.txtDescription.Height = 60;
			this.DataBinder.TableName = "ResourceAllocation";
			this.ClientSize = new System.Drawing.Size(414, 250);
			this.Name = "frmEditEvent";
			this.Text = "Booking";
			this.ResumeLayout(false);
		}
	}
}
