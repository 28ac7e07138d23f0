using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace SYTAREX.DataUI.GanttChart
{
    /// <summary>
    /// One row of the chart: a resource of a group and its bookings.
    /// </summary>
    public class ResourceItem
    {
        public string UUID = "";
        public string Caption = "";
        public bool Locked = false;
        public bool Selected = false;
        /// <summary>
        /// The table of the resource's own record; empty when it has none.
        /// </summary>
        public string SourceTable = "";
        public Rectangle Bounds;
        public ResourceGroup ParentGroup;
        public List<ResourceEvent> Events = new List<ResourceEvent>();

        public ResourceItem(string UUID, string Caption, bool Locked, ResourceGroup ParentGroup)
        {
            this.UUID = UUID;
            this.Caption = Caption;
            this.Locked = Locked;
            this.ParentGroup = ParentGroup;
        }

        /// <summary>
        /// Adds a booking read from a row with the columns of Gantt.BlankEventsDataTable (a
        /// GanttEvents or ResourceAllocation row). A row that cannot be read throws and adds
        /// nothing.
        /// </summary>
        public ResourceEvent AddEvent(DataRow Row)
        {
            ResourceEvent evt = new ResourceEvent(this);
            evt.Load(Row);
            Events.Add(evt);
            return evt;
        }

        public void Clear()
        {
            Events.Clear();
        }
    }
}
