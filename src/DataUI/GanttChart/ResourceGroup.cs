/*
 * Groups resource items under a name, with a bounds rectangle and a Colapsed flag. Clear calls
 * each item's Clear, sets its ParentGroup to null and then empties the list. ClearEvents keeps the
 * items but empties each item's Events list.
 */
namespace SYTAREX.DataUI.GanttChart
{
    public class ResourceGroup
    {
        public string Name = "";
        public System.Drawing.Rectangle Bounds;
        public System.Collections.Generic.List<ResourceItem> Items = new System.Collections.Generic.List<ResourceItem>();
        public bool Colapsed = false;

        public ResourceGroup(string Name)
        {
            this.Name = Name;
        }

        public void Clear()
        {
            foreach (ResourceItem item in Items)
            {
                item.Clear();
                item.ParentGroup = null;
            }
            Items.Clear();
        }

        public void ClearEvents()
        {
            foreach (ResourceItem item in Items)
            {
                item.Events.Clear();                
            }            
        }
    }
}
