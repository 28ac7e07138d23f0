using System;
using System.Data;
using System.Drawing;
using SYTAREX.Services;

namespace SYTAREX.DataUI.GanttChart
{
    /// <summary>
    /// One booking of a resource: a bar from its start day to its end day, both included.
    /// </summary>
    public class ResourceEvent
    {
        public string UUID = "";
        public string Caption = "";
        public string Description = "";
        public Date dateStart;
        public Date dateEnd;
        public Color Color = Color.LightSteelBlue;
        public bool Tentative = false;
        /// <summary>
        /// Where the bar was last painted; the chart's hit tests read it.
        /// </summary>
        public Rectangle Bounds;
        public ResourceItem ParentItem;

        public ResourceEvent(ResourceItem ParentItem)
        {
            this.ParentItem = ParentItem;
        }

        /// <summary>
        /// A booking of a locked resource is locked.
        /// </summary>
        public bool Locked
        {
            get { return ParentItem.Locked; }
        }

        /// <summary>
        /// The number of days the bar spans: 1 when it starts and ends on the same day.
        /// </summary>
        public int Days
        {
            get { return dateStart.DiffDays(dateEnd) + 1; }
        }

        public string DateSummary
        {
            get
            {
                string s = string.Format("{0} - {1}", dateStart, dateEnd);
                return Description.Length > 0 ? s + "\r\n" + Description : s;
            }
        }

        /// <summary>
        /// Reads UUID, Summary, DateStart, DateEnd, Tentative and Description, and Color when the
        /// row holds a colour (a ResourceAllocation row holds the category's name instead, whose
        /// colour the caller sets).
        /// </summary>
        public void Load(DataRow Row)
        {
            UUID = (string)Row["UUID"];
            Caption = SafeDataCaster.ToString(Row["Summary"], "");
            dateStart = new Date((DateTime)Row["DateStart"]);
            dateEnd = new Date((DateTime)Row["DateEnd"]);
            Tentative = SafeDataCaster.ToBool(Row["Tentative"], false);
            Description = SafeDataCaster.ToString(Row["Description"], "");
            if (Row["Color"] is Color)
                Color = (Color)Row["Color"];
        }
    }
}
