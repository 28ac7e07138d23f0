/*
 * Builds the toolbar's Filters drop-down from two sources and lets the user save, delete and open
 * filters from it. System filters are rows of the iMDSavedQueries database table for this table
 * name. Personal filters are Filter elements in a per-table .myfilters XML file under
 * AppDataFolder. A saved filter is the SavedView string read from XMLCurrentView, which holds the
 * advanced filter builder state and the list's column state. Opening a filter writes that string
 * back through the same property and into the simple filter list, then requeries. The public
 * Add... methods let a host add custom add commands, action-menu items, toolbar buttons, labels,
 * drop-downs and report entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using SYTAREX.Data;

namespace SYTAREX.DataUI
{
    public partial class TableGrid
    {

        #region My Filters
        private void BuildFilterList()
        {
            if (cmdFilterSave.DropDownItems.Count > 3) return; // Build it once only, then clear when required such as after a save or delete

            // Clearing also removes the designer-created Save/Delete items, so the menu holds only
            // what the steps below add.
            this.cmdFilters.DropDownItems.Clear();

            // Get the table defined views for all to use
            string strSQL = "select * from iMDSavedQueries where TableName=@TableName order by FilterName";
            // The table name is passed as the value for @TableName. Rows arrive sorted by
            // FilterName, and the menu keeps that order.
            DataTable dt = _Metadata.Engine.ExecuteTableReader(strSQL, "iMDSavedQueries", _strTableName);
            ToolStripItem o;
            foreach (DataRow dr in dt.Rows)
            {
                // The Tag holds the saved view XML; cmdFilterOpen_Click reads it back from the
                // clicked item.
                o = this.cmdFilters.DropDownItems.Add(dr["FilterName"].ToString(), SYTAREX.Data.Properties.Resources.FilterSysOpen, new EventHandler(cmdFilterOpen_Click));
                o.Tag = dr["Xml"].ToString();
                tips.SetToolTip(o, BuildSummary(dr["Xml"].ToString()));
            }

            // Add commands
            if (_Metadata.Engine.IsRoleGranted("AdminSystemFilters"))
            {
                this.cmdFilters.DropDownItems.Add("Save System Filter...", SYTAREX.Data.Properties.Resources.FilterSave, new EventHandler(cmdFilterSave_Click));
                if (dt.Rows.Count > 0)
                {
                    this.cmdFilters.DropDownItems.Add("Delete System Filter...", SYTAREX.Data.Properties.Resources.FilterDelete, new EventHandler(cmdFilterDelete_Click));
                }
            }

            // The separator is added only when something sits above it, so a user without system
            // filters or the role sees no leading separator.
            if (this.cmdFilters.DropDownItems.Count > 0)
            {
                this.cmdFilters.DropDownItems.Add(new ToolStripSeparator());
            }

            ToolStripItem menuItem;

            // Get the individual user defined views
            XmlDocument myFilters = LoadMyFilters();
            // The filter elements are read from the first child of the loaded document, which
            // LoadMyFilters creates as the MyFilters root when no file exists.
            XmlElement root = (XmlElement)myFilters.FirstChild;
            XmlNodeList nodes = root.SelectNodes("Filter");
            bool blnHasRows = false;

            foreach (XmlElement node in nodes)
            {
                menuItem = this.cmdFilters.DropDownItems.Add(node.GetAttribute("FilterName"), SYTAREX.Data.Properties.Resources.FilterOpen, new EventHandler(cmdFilterOpen_Click));
                menuItem.Tag = node.GetAttribute("Xml");
                tips.SetToolTip(menuItem, BuildSummary(node.GetAttribute("Xml")));
                blnHasRows = true;
            }

            // Save Filter is always offered. Delete Filter is only added when at least one
            // personal filter was listed.
            this.cmdFilters.DropDownItems.Add("Save Filter...", SYTAREX.Data.Properties.Resources.FilterSave, new EventHandler(cmdMyFilterSave_Click));
            if (blnHasRows) this.cmdFilters.DropDownItems.Add("Delete Filter...", SYTAREX.Data.Properties.Resources.FilterDelete, new EventHandler(cmdMyFilterDelete_Click));
        }

        private void cmdFilterSave_Click(object sender, EventArgs e)
        {
            string strFilterName = frmFilterSave.GetFilterName(_Metadata.Engine, _strTableName);
            // An empty name means the dialog was cancelled, and nothing is written.
            if (strFilterName.Length == 0) return;

            // Deleting first and then inserting makes a save replace any filter with the same
            // name. The match ignores case because both sides are lowercased, while the insert
            // keeps the name as typed.
            string strSQL = "delete from iMDSavedQueries where TableName=@TableName and lower(FilterName)=@FilterName";
            _Metadata.Engine.ExecuteNonQuery(strSQL, _strTableName, strFilterName.ToLower());

            strSQL = "insert into iMDSavedQueries (TableName, FilterName, Xml) values (@TableName, @FilterName, @Xml)";
            _Metadata.Engine.ExecuteNonQuery(strSQL, _strTableName, strFilterName, XMLCurrentView);

            cmdFilters.DropDownItems.Clear(); // Rebuild on next opening
        }

        private void cmdFilterDelete_Click(object sender, EventArgs e)
        {
            string s = frmFilterDelete.GetFilterName(_Metadata.Engine, _strTableName);
            if (s.Length == 0) return;

            string strSQL = "delete from iMDSavedQueries where TableName=@TableName and lower(FilterName)=@FilterName";
            _Metadata.Engine.ExecuteNonQuery(strSQL, _strTableName, s.ToLower());

            cmdFilters.DropDownItems.Clear(); // Rebuild on next opening
        }
        
        private void cmdFilters_DropDownOpening(object sender, EventArgs e)
        {
            // These flags apply to the designer-built Save/Delete items before BuildFilterList
            // runs.
            this.cmdFilterDelete.Visible = _Metadata.Engine.UserIsAdmin;
            this.cmdFilterSave.Visible = _Metadata.Engine.UserIsAdmin;

            BuildFilterList();
        }

        private void cmdMyFilterDelete_Click(object sender, EventArgs e)
        {
            XmlDocument doc = LoadMyFilters();
            XmlElement root = (XmlElement)doc.FirstChild;

            // The dialog is given the personal filter document instead of the engine, so it offers
            // the names from the .myfilters file.
            string filterName = frmFilterDelete.GetFilterName(doc, _strTableName);
            if (filterName.Length == 0) return;

            XmlElement x = FindMyFilter(root, filterName);
            if (x != null)
            {
                root.RemoveChild(x);
            }

            // The file is rewritten even when no matching element was found.
            SaveMyFilters(doc);
            cmdFilters.DropDownItems.Clear(); // Rebuild on next opening
        }

        private void cmdMyFilterSave_Click(object sender, EventArgs e)
        {
            XmlDocument doc = LoadMyFilters();
            XmlElement root = (XmlElement)doc.FirstChild;
            // The dialog receives the current personal filter names, taken from the document in
            // file order.
            string filterName = frmFilterSave.GetFilterName(MyFiltersList(doc), _strTableName);

            if (filterName.Length == 0) return;

            // An existing filter with exactly this name is updated in place; otherwise a new
            // Filter element is appended. Either way its Xml attribute receives the current view.
            XmlElement x = FindMyFilter(root, filterName);
            if (x == null)
            {
                x = doc.CreateElement("Filter");
                x.SetAttribute("FilterName", filterName);
                root.AppendChild(x);
            }

            x.SetAttribute("Xml", XMLCurrentView);

            SaveMyFilters(doc);
        }

        /// <summary>
        /// Returns the first Filter child whose FilterName matches exactly, case included. Returns
        /// null if none matches.
        /// </summary>
        private XmlElement FindMyFilter(XmlElement root, string filterName)
        {
            foreach (XmlElement n in root.SelectNodes("Filter"))
            {
                if (n.GetAttribute("FilterName") == filterName) return n;
            }
            return null;
        }


        private string XMLCurrentView
        {
            get
            {

                // The SavedView element is never attached to the document; OuterXml still
                // serialises it with both child nodes.
                XmlDocument doc = new XmlDocument();
                XmlElement node = doc.CreateElement("SavedView");
                node.AppendChild(AdvancedFilterBuilder.XmlNodeSave(doc));
                node.AppendChild(lstTable.XMLStateSave(doc));

                return node.OuterXml;
            }

            set
            {
                XmlElement el;
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch any external resource that the XML
                // refers to.
                doc.XmlResolver = null;
                doc.LoadXml(value);

                // Each section is found by element name anywhere in the document and is optional.
                // A string with only column state leaves the filters untouched, and the reverse
                // also holds.
                el = (XmlElement)doc.SelectSingleNode("//ColumnStates");
                if (el != null)
                {
                    lstTable.XMLStateLoad(el);
                }

                el = (XmlElement)doc.SelectSingleNode("//FilterBuilderCriteria");
                if (el != null)
                {
                    AdvancedFilterBuilder.XmlNodeLoad(el);
                }
                
                // A Criteria element, the simple-filter format, is loaded into the advanced
                // builder through its simple-filter import.
                el = (XmlElement)doc.SelectSingleNode("//Criteria");
                if (el != null)
                {
                    AdvancedFilterBuilder.XmlNodeLoadSimpleFilter(el);
                } 
                
            }
        }


        /// <summary>
        /// Collects the FilterName attribute of each Filter element in document order; an empty
        /// MyFilters root gives an empty array.
        /// </summary>
        private string[] MyFiltersList(XmlDocument doc)
        {
            XmlElement root = (XmlElement)doc.FirstChild;
            List<string> strList = new List<string>();

            foreach (XmlElement n in root.SelectNodes("Filter"))
            {
                strList.Add(n.GetAttribute("FilterName"));
            }

            return strList.ToArray();
        }

        private XmlDocument LoadMyFilters()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The file name is the table name plus .myfilters, e.g. table Clinic gives
            // "<AppDataFolder>Clinic.myfilters". AppDataFolder always ends with a directory
            // separator, so plain concatenation is enough.
            string path = string.Format(@"{0}{1}.myfilters", AppDataFolder, _strTableName);
            if (File.Exists(path))
            {
                doc.Load(path);
                return doc;
            }

            // With no file yet, a new root carrying the table name is returned. Nothing is written
            // to disk until SaveMyFilters.
            XmlElement el = doc.CreateElement("MyFilters");
            el.SetAttribute("Table", _strTableName);
            doc.AppendChild(el);
            return doc;
        }

        private void SaveMyFilters(XmlDocument doc)
        {
            doc.Save(string.Format(@"{0}{1}.myfilters", AppDataFolder, _strTableName));
        }

        /// <summary>
        /// Turns the Field children of the first Criteria element into a tooltip, one line per
        /// field. Name="Status" Operator="=" Value="Open" gives "Status = Open". The "{}" operator
        /// gives "Status in {A;B}" for Value "A;B". Returns an empty string when there is no
        /// Criteria element. LoadXml throws on malformed XML.
        /// </summary>
        private string BuildSummary(string XML)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            StringBuilder sb = new StringBuilder("");
            doc.LoadXml(XML);
            XmlNode root = doc.SelectSingleNode("//Criteria");
            if (root == null) return "";

            XmlNodeList nodes = root.SelectNodes("Field");
            foreach (XmlElement el in nodes)
            {
                // A newline is placed before every line except the first, so no trailing line
                // break is produced.
                if (sb.Length > 0) sb.Append("\n");

                if (el.GetAttribute("Operator") == "{}")
                {
                    sb.Append(string.Format("{0} in {{{1}}}", el.GetAttribute("Name"), el.GetAttribute("Value")));

                }
                else
                {
                    sb.Append(string.Format("{0} {1} {2}", el.GetAttribute("Name"), el.GetAttribute("Operator"), el.GetAttribute("Value")));
                }


            }

            return sb.ToString();
        }

        private void cmdFilterOpen_Click(object sender, EventArgs e)
        {
            // The same XML goes to both filter modes before Requery runs, so the query built next
            // uses the restored criteria whichever mode is active.
            XMLCurrentView = ((ToolStripItem)sender).Tag.ToString();
            FilterList.Xml = ((ToolStripItem)sender).Tag.ToString();
            Requery();
        }
        #endregion


        #region Public Methods



        /// <summary>
        /// Adds the custom add command.
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="ToolTip">The tool tip.</param>
        /// <returns></returns>
        public ToolStripItem AddCustomAddCommand(string Text, System.Drawing.Image Image = null, string ToolTip = "")
        {
            // Each custom item routes to cmdCustomAddRecord, which passes the item's Text to
            // AddNewRecord as the custom add name. The text therefore also identifies the command
            // to RecordAdding handlers.
            ToolStripItem btn = cmdRecordAddCustom.DropDownItems.Add(Text, Image, new EventHandler(cmdCustomAddRecord));
            // The count is at least one after the add, so this shows the button. A later
            // UpdateToolbarState sets its visibility from ShowCustomAdd instead.
            cmdRecordAddCustom.Visible = cmdRecordAddCustom.DropDownItems.Count > 0;

            if (ToolTip.Length > 0) tips.SetToolTip(btn, ToolTip);

            return btn;
        }

        /// <summary>
        /// Adds the command to the DropDown Actions menu. e.g. Import
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="onClick">The on click.</param>
        /// <returns></returns>
        public ToolStripItem AddCommand(string Text, System.Drawing.Image Image = null, EventHandler onClick = null)
        {
            // An Actions item with no onClick handler is still added but does nothing when
            // clicked. UpdateToolbarState also shows the Actions button whenever it has any items.
            ToolStripItem result = cmdActions.DropDownItems.Add(Text, Image, onClick);
            cmdActions.Visible = cmdActions.DropDownItems.Count > 0;
            return result;
        }

        /// <summary>
        /// Adds the command to the DropDown Actions menu. e.g. Import
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="onClick">The on click.</param>
        /// <returns></returns>
        public ToolStripItem AddContextMenuItem(string Text, System.Drawing.Image Image = null, EventHandler onClick = null)
        {
            // Does the same as AddCommand: the item goes to the Actions drop-down, not to a
            // context menu.
            ToolStripItem result = cmdActions.DropDownItems.Add(Text, Image, onClick);
            cmdActions.Visible = cmdActions.DropDownItems.Count > 0;
            return result;
        }

        /// <summary>
        /// Adds the command button.
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="DisplayStyle">The display style.</param>
        /// <param name="onClick">The on click.</param>
        /// <param name="ToolTip">The tool tip.</param>
        /// <returns></returns>
        public ToolStripButton AddCommandButton(string Text, System.Drawing.Image Image = null, ToolStripItemDisplayStyle DisplayStyle = ToolStripItemDisplayStyle.ImageAndText, EventHandler onClick = null, string ToolTip = "")
        {
            // With no image, ImageAndText falls back to Text so the button does not reserve an
            // empty image slot. An explicitly chosen style is kept.
            if (DisplayStyle == ToolStripItemDisplayStyle.ImageAndText && Image == null)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text;
            }

            ToolStripButton o = new ToolStripButton(Text, Image, onClick);
            o.DisplayStyle = DisplayStyle;

            // Host buttons are appended after the built-in items, so they appear to the right of
            // the Reports separator.
            toolBar.Items.Add(o);

            if (ToolTip.Length > 0) tips.SetToolTip(o, ToolTip);
            
            return o;
        }

        /// <summary>
        /// Adds the command button seperator.
        /// </summary>
        /// <returns></returns>
        public ToolStripSeparator AddCommandButtonSeperator()
        {
            // The separator goes on the toolbar itself. AddSeperator below instead adds one to the
            // Actions menu.
            ToolStripSeparator o = new ToolStripSeparator();
            toolBar.Items.Add(o);
            return o;
        }

        /// <summary>
        /// Adds the label.
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <returns></returns>
        public ToolStripLabel AddLabel(string Text)
        {
            ToolStripLabel result = new ToolStripLabel(Text);
            toolBar.Items.Add(result);
            return result;
        }

        /// <summary>
        /// Adds the label.
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="DisplayStyle">The display style.</param>
        /// <returns></returns>
        public ToolStripLabel AddLabel(string Text, System.Drawing.Image Image, ToolStripItemDisplayStyle DisplayStyle)
        {
            ToolStripLabel result = new ToolStripLabel(Text, Image);
            result.DisplayStyle = DisplayStyle;
            toolBar.Items.Add(result);
            return result;
        }

        /// <summary>
        /// Adds the drop down button.
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="DisplayStyle">The display style.</param>
        /// <param name="ToolTip">The tool tip.</param>
        /// <returns></returns>
        public ToolStripDropDownButton AddDropDown(string Text, System.Drawing.Image Image = null, ToolStripItemDisplayStyle DisplayStyle = ToolStripItemDisplayStyle.ImageAndText, string ToolTip = "")
        {
            // Uses the same no-image fallback as AddCommandButton.
            if (DisplayStyle == ToolStripItemDisplayStyle.ImageAndText && Image == null)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text;
            }

            ToolStripDropDownButton o = new ToolStripDropDownButton(Text, Image);
            o.DisplayStyle = DisplayStyle;

            if (ToolTip.Length > 0) this.tips.SetToolTip(o, ToolTip);

            toolBar.Items.Add(o);
            return o;
        }

        /// <summary>
        /// Adds the drop down command.
        /// </summary>
        /// <param name="DropDown">The drop down.</param>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="onClick">The on click.</param>
        /// <param name="ToolTip">The tool tip.</param>
        /// <returns></returns>
        public ToolStripMenuItem AddDropDownCommand(ToolStripDropDownButton DropDown, string Text, System.Drawing.Image Image = null, EventHandler onClick = null, string ToolTip = "")
        {
            // AutoSize lets the button widen to fit when its items change.
            DropDown.AutoSize = true;
            ToolStripMenuItem o = new ToolStripMenuItem(Text, Image, onClick);
            DropDown.DropDownItems.Add(o);

            if (ToolTip.Length > 0) tips.SetToolTip(o, ToolTip);
            
            return o;
        }

        /// <summary>
        /// Adds the report command.
        /// </summary>
        /// <param name="Text">The text.</param>
        /// <param name="Image">The image.</param>
        /// <param name="onClick">The on click.</param>
        /// <param name="ToolTip">The tool tip.</param>
        /// <returns></returns>
        public ToolStripMenuItem AddReportCommand(string Text, System.Drawing.Image Image = null, EventHandler onClick= null, string ToolTip = "")
        {
            // Host reports are listed after the built-in Print Current Table item and the hidden
            // HTML report item.
            cmdReports.AutoSize = true;
            ToolStripMenuItem o = new ToolStripMenuItem(Text, Image, onClick);
            cmdReports.DropDownItems.Add(o);

            if (ToolTip.Length > 0) tips.SetToolTip(o, ToolTip);
            
            return o;
        }

        /// <summary>
        /// Adds the seperator.
        /// </summary>
        public void AddSeperator()
        {
            // Adding a separator does not change the Actions button's visibility; that depends on
            // the item count when UpdateToolbarState runs.
            cmdActions.DropDownItems.Add(new ToolStripSeparator());
        }
        #endregion

        private void cmdAutosizeColumns_Click(object sender, EventArgs e)
        {
            // Requery reads this Checked state to decide whether to size the columns to fit after
            // loading rows.
            cmdAutosizeColumns.Checked = !cmdAutosizeColumns.Checked;
        }

        private void cmdLockLayout_Click(object sender, EventArgs e)
        {
            cmdLockLayout.Checked = !cmdLockLayout.Checked;
        }

        private void cmdFilterClearCriteria_Click(object sender, EventArgs e)
        {
            // Unlike the main Clear button, this leaves the builder empty and does not re-add the
            // secondary key criterion.
            AdvancedFilterBuilder.ClearCriteria(false);
        }

        private void cmdFilterClearValues_Click(object sender, EventArgs e)
        {
            // Only the advanced builder's values are cleared, whichever filter mode is active.
            AdvancedFilterBuilder.ClearValues();
        }
    }
}
