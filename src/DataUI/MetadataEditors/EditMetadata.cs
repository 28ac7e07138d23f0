/*
 * Lets the user browse and edit the table and field metadata stored in MDTables and MDFields.
 * InitTree queries MDTables and sorts each entry under a Tables, VTables or Views folder, giving
 * each table node a placeholder child; a table's fields are read from MDFields only when its node
 * is first expanded. Selecting a node loads a MetadataTable or MetadataField into the property
 * grid, and BeforeSelect and FormClosing both call SaveEdits, so whatever the grid holds is saved
 * before the selection moves or the form closes. Toolbar, menu and drag-and-drop commands reorder
 * fields by rewriting Ordinal, add or drop columns, clone tables into VTables, copy base fields
 * and refresh caption values. The static ShowDialog sets the cache and engine before InitTree
 * runs, because InitTree queries the engine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SYTAREX.UI.Plastic;
using SYTAREX.UI.Graphite;
using SYTAREX.Services;

namespace SYTAREX.DataUI.MetadataEditors
{
    public partial class EditMetadata : Form
    {
        private SYTAREX.Data.DataEngine _Engine;
        private SYTAREX.Data.MetadataCache _MetadataCache;
        /// <summary>
        /// Table last loaded into the grid by LoadTableMetadataProperties. It keeps its value when
        /// a field node is selected, which lets the VTable menu commands and the preview work from
        /// a field selection.
        /// </summary>
        private SYTAREX.Data.MetadataTable _objTable;
        /// <summary>
        /// Table the FormPage preview last drew. UpdateFormPagePreview compares it with _objTable
        /// to skip reloading the same table.
        /// </summary>
        private SYTAREX.Data.MetadataTable _objTableOld;
        private System.Windows.Forms.TreeNode nodeFolderTables;
        private System.Windows.Forms.TreeNode nodeFolderVTables;
        private System.Windows.Forms.TreeNode nodeFolderViews;
        private System.Windows.Forms.TreeNode nodeRoot;

        /// <summary>
        /// Image keys serve as node-type tags. Every type test in this form compares ImageKey with
        /// these constants, so a node's image is what decides how it is handled.
        /// </summary>
        const string IMG_FIELD  = "field";
        const string IMG_KEY    = "key";
        const string IMG_TABLE  = "table";
        const string IMG_VTABLE = "vtable";
        const string IMG_VIEW   = "view";

        /// <summary>
        /// Text of the placeholder child that marks a table node whose fields have not yet been
        /// read.
        /// </summary>
        const string WAIT       = "Wait...";

        public EditMetadata()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the selection to its table node. A table, VTable or view node returns itself, a
        /// field or key node returns its parent, and the root, a folder or no selection returns
        /// null.
        /// </summary>
        System.Windows.Forms.TreeNode SelectedTableNode
        {
            get 
            { 
                System.Windows.Forms.TreeNode oNode = treeMetadata.SelectedNode;
                if (oNode != null)
                {
                    if (oNode.ImageKey == IMG_TABLE || oNode.ImageKey == IMG_VTABLE || oNode.ImageKey == IMG_VIEW)
                        return oNode;
                    else if (oNode.ImageKey == IMG_FIELD || oNode.ImageKey == IMG_KEY)
                        return oNode.Parent;
                }

                return null;
            }
        }
        
        public static void ShowDialog(SYTAREX.Data.MetadataCache metadataCache)
        {

            using (EditMetadata frmEditMetadata = new EditMetadata())
            {
                // The cache must be set first, because the engine is taken from it and InitTree
                // queries that engine.
                frmEditMetadata._MetadataCache = metadataCache;
                frmEditMetadata._Engine  = frmEditMetadata._MetadataCache.Engine;
                frmEditMetadata.InitTree();
                frmEditMetadata.ShowDialog();

                //Metadata changes will be lost with this but a refresh is required for these
                //changes to be visible on the current forms and data sets.
                metadataCache.RefreshCache();
            }
        }

        private void InitTree()
        {
            // Clearing and rebuilding the whole tree drops any expanded fields and the current
            // selection. This runs on each change to the filter text.
            treeMetadata.Nodes.Clear();
            nodeRoot = treeMetadata.Nodes.Add("", "Database _Metadata", "database");
            nodeRoot.SelectedImageKey = nodeRoot.ImageKey;
            
            nodeFolderTables = nodeRoot.Nodes.Add("FolderTables", "Tables", "folder");
            nodeFolderTables.SelectedImageKey = nodeFolderTables.ImageKey;

            nodeFolderVTables = nodeRoot.Nodes.Add("FolderVTables", "VTables", "folder");
            nodeFolderVTables.SelectedImageKey =  nodeFolderTables.ImageKey;

            nodeFolderViews = nodeRoot.Nodes.Add("FolderViews", "Views", "folder");
            nodeFolderViews.SelectedImageKey = nodeFolderViews.ImageKey;

            // MDType holds the type_desc of one sys.all_objects entry with the same name as the
            // metadata table, and a null when there is none. It is used only to tell views apart.
            string s = "select TableName, PhysicalTableName, (select top 1 type_desc from sys.all_objects where name = MDTables.TableName) as MDType from MDTables";
            if (txtFilter.Text.Length > 0)
                s += string.Format(" where TableName like '%{0}%'", txtFilter.Text.Replace("'", "''"));
            DataTable dt = _Engine.OpenQuery(s, "", CommandBehavior.Default);

            TreeNode nodeChild;
            TreeNode nodeParent;
            string imageKey;
            
            foreach (DataRow dr in dt.Rows)
            {
                // Order matters here: a VIEW type wins first, then a non-empty PhysicalTableName
                // makes a VTable, and anything else is a table. A view row that also has a
                // PhysicalTableName therefore goes under Views.
                if (string.Compare(SafeDataCaster.ToString(dr["MDType"], ""), "VIEW", true) == 0)
                {
                    nodeParent = nodeFolderViews;
                    imageKey = IMG_VIEW;
                }
                else if (SafeDataCaster.ToString(dr["PhysicalTableName"], "").Length > 0)
                {
                    nodeParent = nodeFolderVTables;
                    imageKey = IMG_VTABLE;
                }
                else 
                {
                    nodeParent = nodeFolderTables;
                    imageKey = IMG_TABLE;
                }
      
                nodeChild = nodeParent.Nodes.Add((string)dr["TableName"], (string)dr["TableName"], imageKey);
                nodeChild.SelectedImageKey = nodeChild.ImageKey;
                // The placeholder gives the node an expand glyph, and BeforeExpand replaces it
                // with the real fields on first expansion.
                nodeChild.Nodes.Add(WAIT);
            }

            nodeRoot.Expand();
            nodeFolderViews.Expand();
            nodeFolderTables.Expand();
            nodeFolderVTables.Expand();
            txtFilter.Focus();
            // This keeps the Preview button's checked state in step with the preview panel after a
            // rebuild.
            UpdateToolbarState();
        }

        /// <summary>
        /// Field nodes appear in Ordinal order, so the tree mirrors the Ordinal column. Each node's
        /// key is Table.Field and its text is the bare field name. The existing children, including
        /// the placeholder, are removed before the fields are added.
        /// </summary>
        private void ExpandTableNode(TreeNode TableNode)
        {
            TreeNode nodeChild;
            string fieldName;
            string FindColumns = "select FieldName from MDFields where TableName=@TableName order by Ordinal";
            DataTable dt = _Engine.ExecuteTableReader(FindColumns, "MDFields", TableNode.Text);
            TableNode.Nodes.Clear();
            foreach (System.Data.DataRow fieldRow in dt.Rows)
            {
                fieldName = string.Format("{0}.{1}", TableNode.Text, fieldRow["FieldName"]);
                nodeChild = TableNode.Nodes.Add(fieldName, (string)fieldRow["FieldName"], IMG_FIELD);
                // A field named UUID in any letter case gets the key image. That keeps it out of
                // the move buttons and drag starts, and UpdateTableOrdinals gives it the value -1.
                if (nodeChild.Text.ToUpper() == "UUID")
                    nodeChild.ImageKey = IMG_KEY;
                nodeChild.SelectedImageKey = nodeChild.ImageKey;
            }
        }

        private void cmdSyncTable_Click(object sender, EventArgs e)
        {
            using (frmTableName fDialog = new frmTableName())
            {
                // The dialog opens prefilled with the selected table's name, or empty when nothing
                // table-related is selected. The tree is rebuilt only after an OK.
                fDialog.TableName = SelectedTableName();
                fDialog.ShowDialog();
                if (fDialog.DialogResult == DialogResult.OK)
                {
                    _MetadataCache.SyncTableMetadata(fDialog.TableName, true);
                    InitTree();
                }
            }
        }

        /// <summary>
        /// Returns the table name for a table, VTable or view node, the parent's name for a field
        /// or key node, and an empty string otherwise.
        /// </summary>
        private string SelectedTableName()
        {
            TreeNode oNode = treeMetadata.SelectedNode;
            if (oNode != null)
            {
                if (oNode.ImageKey == IMG_TABLE || oNode.ImageKey == IMG_VTABLE || oNode.ImageKey == IMG_VIEW)
                    return oNode.Text;
                else if (oNode.ImageKey == IMG_FIELD || oNode.ImageKey == IMG_KEY)
                    return oNode.Parent.Text;
            }
         
            return "";
        }

        /// <summary>
        /// Returns a name only for field and key nodes, and an empty string otherwise.
        /// </summary>
        private string SelectedColumnName()
        {
            TreeNode oNode = treeMetadata.SelectedNode;
            if (oNode != null)
            {
               if (oNode.ImageKey == IMG_FIELD || oNode.ImageKey == IMG_KEY)
                    return oNode.Text;
            }
         
            return "";
        }

        private void treeMetadata_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.ImageKey == IMG_TABLE || e.Node.ImageKey == IMG_VTABLE || e.Node.ImageKey == IMG_VIEW)
            {
                // Fields are loaded only while the placeholder is still the first child, so
                // expanding the node again does not query again.
                if (e.Node.FirstNode.Text == WAIT)
                    ExpandTableNode(e.Node);
            }
        }

        private void treeMetadata_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {

        }

        #region SelectedIs...

        /// <summary>
        /// These properties read SelectedNode directly, so they need a selection to exist.
        /// </summary>
        internal bool SelectedIsVTable
        {
            get { return (treeMetadata.SelectedNode.ImageKey == IMG_VTABLE); }
        }

        internal bool SelectedIsPhysicalTable
        {
            get { return (treeMetadata.SelectedNode.ImageKey == IMG_TABLE); }
        }

        internal bool SelectedIsView
        {
            get { return (treeMetadata.SelectedNode.ImageKey == IMG_VIEW); }
        }

        #endregion

        private void treeMetadata_AfterSelect(object sender, TreeViewEventArgs e)
        {
            cmdFieldMoveUp.Enabled = false;
            // Add Column is enabled only for a physical table or one of its plain fields. Delete
            // is enabled only for plain fields, so key nodes cannot be deleted from here.
            cmdColumnAdd.Enabled = (e.Node.ImageKey == IMG_TABLE || (e.Node.ImageKey == IMG_FIELD && e.Node.Parent.ImageKey == IMG_TABLE));
            cmdColumnDelete.Enabled = (e.Node.ImageKey == IMG_FIELD);


            // For root or folder nodes neither branch runs. The grid stays empty because
            // BeforeSelect already cleared it, and the VTable commands keep their previous enabled
            // state.
            if (e.Node.ImageKey == IMG_TABLE || e.Node.ImageKey == IMG_VTABLE || e.Node.ImageKey == IMG_VIEW)
            {
                LoadTableMetadataProperties(e.Node.Text);
                cmdCreateVTable.Enabled = (e.Node.ImageKey == IMG_TABLE);
                cmdVTableCopyBaseMetadata.Enabled = (e.Node.ImageKey == IMG_VTABLE);
                mnuVTableOptimizeForFormPage.Enabled = (e.Node.ImageKey == IMG_VTABLE);
            }
            else if (e.Node.ImageKey == IMG_FIELD || e.Node.ImageKey == IMG_KEY)
            {
                // The field is looked up by its parent table's text together with its own text.
                Properties.SelectedObject = SYTAREX.Data.MetadataField.MetadataLoad(_MetadataCache, e.Node.Parent.Text, e.Node.Text);
                Properties.Refresh();
                cmdCreateVTable.Enabled = false;
                cmdVTableCopyBaseMetadata.Enabled = false;
                mnuVTableOptimizeForFormPage.Enabled = false;
            }

            // Move Up and Move Down apply only to plain fields, not to the key node.
            cmdFieldMoveUp.Enabled = (e.Node.ImageKey == IMG_FIELD);
            cmdFieldMoveDown.Enabled = cmdFieldMoveUp.Enabled;
            UpdateFormPagePreview();
        }

        private void LoadTableMetadataProperties(string TableName)
        {
            // Replacing _objTable is what tells UpdateFormPagePreview that a different table is
            // now current.
            _objTable = SYTAREX.Data.MetadataTable.MetadataLoad(_Engine, TableName);
            _objTable.Metadata = _MetadataCache;
            Properties.SelectedObject = _objTable;
            Properties.Refresh();
        }

        private void treeMetadata_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // This runs before the selection changes, so the object in the grid is saved while it
            // still belongs to the old selection.
            SaveEdits();
        }

        /// <summary>
        /// Each save is followed by clearing the grid. A later call, for example on FormClosing
        /// right after a selection change, therefore finds nothing and does not save the same
        /// object twice.
        /// </summary>
        private void SaveEdits()
        {
            if (Properties.SelectedObject != null)
            {
                if (Properties.SelectedObject is SYTAREX.Data.MetadataTable)
                {
                    (Properties.SelectedObject as SYTAREX.Data.MetadataTable).MetadataSave(_MetadataCache);
                    Properties.SelectedObject = null;
                }
                else if (Properties.SelectedObject is SYTAREX.Data.MetadataField)
                {
                    (Properties.SelectedObject as SYTAREX.Data.MetadataField).MetadataSave(_MetadataCache);
                    Properties.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// The button that raises this handler is hidden at design time. The table is removed from
        /// the persistent cache before it is added again.
        /// </summary>
        private void cmdAddTableToPCache_Click(object sender, EventArgs e)
        {
            frmTableName f = new frmTableName();
            f.TableName = SelectedTableName();
            f.ShowDialog();
            if (f.DialogResult == DialogResult.OK)
            {
                SYTAREX.Data.PersistantCache.RemoveTableFromPCache(_Engine, f.TableName);
                SYTAREX.Data.PersistantCache.AddTableToPCache(_Engine, f.TableName);
            }
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke rebuilds the tree with a new filtered query.
            InitTree();
        }

        private void frmMetadataTables_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveEdits();
        }

        private void splitContainer1_Resize(object sender, EventArgs e)
        {
            // The filter box follows the split container's width and leaves 50 pixels for the
            // clear button and padding.
            txtFilter.Size = new Size(splitMain.Width - 50, txtFilter.Height);
            toolbarFilter.Refresh();
        }

        private void cmdFilterClear_Click(object sender, EventArgs e)
        {
            // Setting Text raises TextChanged, which rebuilds the tree without a filter.
            txtFilter.Text = "";
        }

        /// <summary>
        /// Swaps the field with the node above it, but only when both are plain fields, so nothing
        /// moves above the key node. For example, with [UUID, A, B] and B selected, B is inserted
        /// at A's index 1, giving [UUID, B, A]. With A selected the node above is UUID, so nothing
        /// happens.
        /// </summary>
        private void cmdFieldMoveUp_Click(object sender, EventArgs e)
        {
            TreeNode fieldNode = treeMetadata.SelectedNode;
            TreeNode tableNode = fieldNode.Parent;
            TreeNode prevNode = fieldNode.PrevNode;
            if (prevNode == null)
                return;

            if (fieldNode.ImageKey == IMG_FIELD && prevNode.ImageKey == IMG_FIELD)
            {
                tableNode.Nodes.Remove(fieldNode);
                // After fieldNode is removed, prevNode keeps its index because it sits earlier in
                // the list, so inserting at that index places the field just before it.
                tableNode.Nodes.Insert(prevNode.Index, fieldNode);
                treeMetadata.SelectedNode = fieldNode;
                UpdateTableOrdinals(tableNode);
            }
        }

        /// <summary>
        /// Writes the tree's current order back to MDFields. Plain fields are numbered 1 to n in
        /// tree order and key nodes get -1; for [UUID, B, A] this gives UUID -1, B 1 and A 2. All
        /// of the updates go to the server as one batch, with quotes in the names doubled.
        /// </summary>
        private void UpdateTableOrdinals(TreeNode nodeTable)
        {
            // The form is disabled and DoEvents runs so the window repaints in that state before
            // the database work starts.
            this.Enabled = false;
            System.Windows.Forms.Application.DoEvents();

            int iOrdinal = 0;
            int iFieldIndex;
            System.Text.StringBuilder SQL = new StringBuilder();
            foreach (TreeNode oField in nodeTable.Nodes)
            {
                if (oField.ImageKey == IMG_KEY)
                    iFieldIndex = -1;
                else
                {
                    iOrdinal += 1;
                    iFieldIndex = iOrdinal;
                }

                SQL.Append(string.Format("UPDATE MDFields SET Ordinal = {0} WHERE TableName = '{1}' AND FieldName = '{2}'; ", iFieldIndex, nodeTable.Text.Replace("'", "''"), oField.Text.Replace("'", "''")));
            }

            _Engine.ExecuteNonQuery(SQL.ToString(), null);
            // After renumbering, any field that has no FormFieldType, where neither ShowColumn nor
            // ShowFilter is 1, and that is not UUID, gets Ordinal 1000. This puts those fields
            // after every numbered field the next time the table is loaded.
            _Engine.ExecuteNonQuery("update MDFields set Ordinal=1000 where TableName=@TableName and (FormFieldType is null or len(FormFieldType) = 0) and ShowColumn!=1 and ShowFilter!=1 and FieldName not like 'UUID'", nodeTable.Text);
            this.Enabled = true;
            UpdateFormPagePreview(true);
        }

        /// <summary>
        /// Mirrors the move up, but only when the next node is also a plain field. For example,
        /// with [UUID, A, B, C] and A selected, removing A leaves B at index 1, and inserting at 2
        /// gives [UUID, B, A, C].
        /// </summary>
        private void cmdFieldMoveDown_Click(object sender, EventArgs e)
        {
            TreeNode fieldNode = treeMetadata.SelectedNode;
            TreeNode tableNode = fieldNode.Parent;
            TreeNode nextNode = fieldNode.NextNode;
            if (nextNode == null)
                return;

            if (fieldNode.ImageKey == IMG_FIELD && nextNode.ImageKey == IMG_FIELD)
            {
                tableNode.Nodes.Remove(fieldNode);
                tableNode.Nodes.Insert(nextNode.Index + 1, fieldNode);
                treeMetadata.SelectedNode = fieldNode;
                UpdateTableOrdinals(tableNode);
            }
        }

        private void treeMetadata_MouseDown(object sender, MouseEventArgs e)
        {
            TreeView tree = (TreeView)sender;
            TreeNode tn = tree.GetNodeAt(e.X, e.Y);
            if (tn == null)
                return;

            // Only plain fields start a drag. The node is selected first so the grid shows it, and
            // DoDragDrop does not return until the drag ends.
            if (tn.ImageKey == IMG_FIELD)
            {
                tree.SelectedNode = tn;
                if (tn != null)
                {
                    this.AllowDrop = true;
                    tree.DoDragDrop(tn, DragDropEffects.Move);
                }
            }
        }

        private void treeMetadata_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            TreeNode nodeDragged = (TreeNode)e.Data.GetData(typeof(TreeNode));
            if (nodeDragged != null)
            {
                Point pt = new Point(e.X, e.Y);
                pt = treeMetadata.PointToClient(pt);
                TreeNode nodeOver = treeMetadata.GetNodeAt(pt);
                // A drop onto the dragged node itself is refused. Only field or key nodes of the
                // dragged field's own table are valid targets.
                if (nodeOver != null && nodeOver != nodeDragged && nodeOver.Parent == nodeDragged.Parent)
                {
                    // The key node is an allowed target, and dropping onto it places the dragged
                    // field directly after the key.
                    if (nodeOver.ImageKey == IMG_FIELD || nodeOver.ImageKey == IMG_KEY)
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                }
            }
        }

        /// <summary>
        /// The dragged field is reinserted directly after the target, whichever direction it moves.
        /// With [UUID, A, B, C], dropping C onto A gives [UUID, A, C, B], and dropping A onto C
        /// gives [UUID, B, C, A]. The new order is then written to the database.
        /// </summary>
        private void treeMetadata_DragDrop(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            TreeNode nodeDragged = (TreeNode)e.Data.GetData(typeof(TreeNode));
            if (nodeDragged != null)
            {
                Point pt = new Point(e.X, e.Y);
                pt = treeMetadata.PointToClient(pt);
                TreeNode nodeOver = treeMetadata.GetNodeAt(pt);
                if (nodeOver != null && nodeOver != nodeDragged && nodeOver.Parent == nodeDragged.Parent)
                {
                    if (nodeOver.ImageKey == IMG_FIELD || nodeOver.ImageKey == IMG_KEY)
                    {
                        nodeDragged.Parent.Nodes.Remove(nodeDragged);
                        nodeOver.Parent.Nodes.Insert(nodeOver.Index + 1, nodeDragged);
                        UpdateTableOrdinals(nodeOver.Parent);
                    }
                }
            }
            // This resets the form-level drop flag that MouseDown set when the drag started.
            this.AllowDrop = false;

        }

        private void cmdPCacheRefresh_Click(object sender, EventArgs e)
        {
            // Sets Modified to the current server time on every MDPCache row. The button for this
            // is hidden at design time.
            _Engine.ExecuteNonQuery("update MDPCache set Modified = SYSDATETIME()");
        }

        private void cmdCreateVTable_Click(object sender, EventArgs e)
        {
            using (frmTableName fDialog = new frmTableName())
            {
                fDialog.TableName = SelectedTableName();
                fDialog.ShowDialog();
                if (fDialog.DialogResult == DialogResult.OK) 
                {
                    // The new name is compared only with the selected table's name, ignoring
                    // letter case.
                    if (string.Compare(SelectedTableName(), fDialog.TableName, true) == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Table name must be unique");
                        return;
                    }
                    // The MDTables row is cloned under the new name and points at the source table
                    // through PhysicalTableName, which later places it under VTables. Every
                    // MDFields row of the source is then cloned under the new name.
                    System.Data.DataRow tableRow = _MetadataCache.Engine.ExecuteRowReader("select * from MDTables where TableName=@TableName", "MDTables", SelectedTableName());
                    tableRow = _MetadataCache.Engine.CloneDataRow(tableRow);
                    tableRow["TableName"] = fDialog.TableName;
                    tableRow["PhysicalTableName"] = SelectedTableName();
                    SYTAREX.Data.DataEngine.DebugData(tableRow);
                    _MetadataCache.Engine.UpdateDataRow(tableRow);

                    System.Data.DataTable dt = _MetadataCache.Engine.ExecuteTableReader("select * from MDFields where TableName=@TableName", "MDFields", SelectedTableName());
                    foreach (System.Data.DataRow oField in dt.Rows)
                    {
                        System.Data.DataRow fieldRow = _MetadataCache.Engine.CloneDataRow(oField);
                        fieldRow["TableName"] = fDialog.TableName;
                        _MetadataCache.Engine.UpdateDataRow(fieldRow);
                    }

                    InitTree();
                }
            }
        }

        private void cmdColumnAdd_Click(object sender, EventArgs e)
        {
            if (frmColumnAdd.ShowDialog(_MetadataCache, SelectedTableName()) == DialogResult.OK)
            {
                // When a table node is still selected, only its fields are re-read. Otherwise the
                // whole tree is rebuilt.
                if (this.SelectedTableNode == null)
                    InitTree();
                else
                    ExpandTableNode(this.SelectedTableNode);
            }
        }

        private void cmdColumnDelete_Click(object sender, EventArgs e)
        {
            if (DeleteMessageBox.ShowDialog("Any data contained in the column will be permanently erased!\r\n\r\nAre you sure you want to delete this column?", "Delete Column") == DialogResult.OK)
            {
                // If deleting the metadata row fails, the error is shown and the handler carries
                // on to the physical column step.
                try
                {
                    _MetadataCache.Engine.ExecuteNonQuery("delete from MDFields where TableName=@TableName and FieldName=@FieldName", SelectedTableName(), SelectedColumnName());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Delete Column", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Only physical tables get the ALTER TABLE. For VTable and view fields only the
                // metadata row is removed. A closing bracket in a name is doubled, so a]b becomes
                // [a]]b].
                if (SelectedTableNode.ImageKey == IMG_TABLE)
                {
                    try
                    {
                        _MetadataCache.Engine.ExecuteNonQuery(string.Format("ALTER TABLE [{0}] DROP COLUMN [{1}]", SelectedTableName().Replace("]", "]]"), SelectedColumnName().Replace("]", "]]")));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Delete Column", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // When the drop fails, the tree node is left in place.
                        return;
                    }
                }

                treeMetadata.SelectedNode.Remove();
            }
        }

        private void EditMetadata_Activated(object sender, EventArgs e)
        {
            txtFilter.Focus();
        }

        private void cmdPreviewFormPage_Click(object sender, EventArgs e)
        {
            // The preview toggles only after a table has been loaded into the grid at least once.
            if (_objTable != null)
            {
                splitProperties.Panel1Collapsed = !splitProperties.Panel1Collapsed;
                UpdateFormPagePreview();
                UpdateToolbarState();
            }
        }

        private void UpdateFormPagePreview(bool ForceUpdate = false)
        {
            // Nothing is drawn while the panel is collapsed. After that, the preview reloads only
            // when forced or when the current table differs from the one last drawn, so reopening
            // it on the same table shows the earlier content.
            if (splitProperties.Panel1Collapsed == false)
            {
                if (ForceUpdate || _objTable != _objTableOld)
                {
                    _objTableOld = _objTable;
                    FormPagePreview.Clear();
                    FormPagePreview.LoadTableFields(_objTable);
                }
            }
        }

        private void UpdateToolbarState()
        {
            cmdPreviewFormPage.Checked = splitProperties.Panel1Collapsed == false;
        }

        private void Properties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Any grid edit forces a reload, so the preview reflects the change even though the
            // table object is the same one.
            UpdateFormPagePreview(true);
        }

        private void cmdToolsUpdateCaptions_Click(object sender, EventArgs e)
        {
            // Both CaptionFieldName and CaptionFormat must be set. Every missing one is listed in
            // a single message before the handler stops.
            if (!(Properties.SelectedObject is SYTAREX.Data.MetadataTable)) return;

            SYTAREX.Data.MetadataTable t = (SYTAREX.Data.MetadataTable)Properties.SelectedObject;
            
            string msg = "";
            if (t.CaptionFieldName.Trim().Length == 0)
            {
                msg += "CaptionFieldName not specified.\r\n";
            }

            if (t.CaptionFormat.Trim().Length == 0)
            {
                msg += "CaptionFormat not specified.\r\n";
            }

            if (msg.Length > 0)
            {
                MessageBox.Show(msg, "Update Captions", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }


            int iRow = 0;
            // Reads every row of the underlying table, narrowed by PhysicalTableFilter when it is
            // set. Each row's caption is recomputed and written back one row at a time.
            string qry = "select * from " + t.SchemaTableName;
            if (t.PhysicalTableFilter.Length > 0)
            {
                qry = qry + " where " + t.PhysicalTableFilter;
            }
            System.Data.DataTable dt = _Engine.ExecuteTableReader(qry, t.SchemaTableName);
            _Engine.SendStatusMessage("Updating caption fields on {0}...", t.Name);
            foreach (DataRow row in dt.Rows)
            {
                _MetadataCache.UpdateCaption(row, t);
                _Engine.UpdateDataRow(row);
                iRow += 1;
                // Progress is shown as a percentage truncated to an integer. With 200 rows, row 3
                // gives (100/200)*3 = 1.5, which reports 1. With no rows the loop body never runs,
                // so the division is not reached.
                _Engine.SendProgressMessage((int)(((float)100 / ((float)dt.Rows.Count)) * ((float)iRow)));
            }
            _Engine.SendStatusMessage("");
        }

        private void cmdVTableCopyBaseMetadata_Click(object sender, EventArgs e)
        {
            if (Properties.SelectedObject is SYTAREX.Data.MetadataTable)
            {
                SYTAREX.Data.MetadataTable t = (SYTAREX.Data.MetadataTable)Properties.SelectedObject;
                // This applies only to a table with a base table. The VTable's field rows are
                // deleted, the base table's rows are cloned under the VTable's name, and the grid
                // is reloaded; the tree's field nodes are not re-read here.
                if (t.PhysicalTableName.Length > 0)
                {
                    _Engine.ExecuteNonQuery("delete from MDFields where TableName=@TableName", t.Name);
                    System.Data.DataTable dtFields = _Engine.ExecuteTableReader("select * from MDFields where TableName=@TableName", "MDFields", t.PhysicalTableName);
                    foreach (System.Data.DataRow rowField in dtFields.Rows)
                    {
                        System.Data.DataRow row = _Engine.CloneDataRow(rowField);
                        row["TableName"] = t.Name;
                        _Engine.Update(row);
                    }
                    LoadTableMetadataProperties(t.Name);
                }
            }
        }

        private void mnuVTableAddBaseField_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The submenu is rebuilt each time it opens, listing only the base-table fields the VTable
        /// does not yet have, so fields already added drop off the list. Each item carries its
        /// MDFields row in Tag for DoAddBaseColumn.
        /// </summary>
        private void mnuVTableAddBaseField_DropDownOpening(object sender, EventArgs e)
        {
            System.Data.DataTable dt = _Engine.ExecuteTableReader("SELECT * FROM MDFields " +
                                                               " WHERE TableName=@BaseTableName " + 
                                                               " AND FieldName NOT IN (SELECT FieldName FROM MDFields WHERE TableName=@VTableName)", "MDFields", _objTable.PhysicalTableName, _objTable.Name);
            mnuVTableAddBaseField.DropDownItems.Clear();
            System.Windows.Forms.ToolStripItem oItem;
            foreach (System.Data.DataRow oField in dt.Rows)
            {
                oItem = mnuVTableAddBaseField.DropDownItems.Add((string) oField["FieldName"], null, DoAddBaseColumn);
                oItem.Tag = oField;
            }
        }

        /// <summary>
        /// Clones the base field row stored on the clicked item under the current VTable's name,
        /// saves it, then refreshes the tree.
        /// </summary>
        private void DoAddBaseColumn(object sender, EventArgs e)
        {
            System.Data.DataRow rowModel = (sender as System.Windows.Forms.ToolStripItem).Tag as System.Data.DataRow;
            System.Data.DataRow rowNew = _Engine.CloneDataRow(rowModel);
            rowNew["TableName"] = _objTable.Name;
            _Engine.UpdateDataRow(rowNew);
            RefreshTree();
        }

        /// <summary>
        /// Re-reads the selected table's fields, or rebuilds the whole tree when no table is
        /// selected.
        /// </summary>
        private void RefreshTree()
        {
            if (this.SelectedTableNode == null)
                InitTree();
            else
                ExpandTableNode(this.SelectedTableNode);
        }

        private void mnuVTableOptimizeForFormPage_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This will remove all fields from the VTable that are not displayed on a FormPage.\r\n\r\nProceed?", 
                                "Optimize for FormPage",
                                MessageBoxButtons.OKCancel, 
                                MessageBoxIcon.Warning) == DialogResult.OK)
            {
                // Removes every field row of the current table that has no FormFieldType, then
                // refreshes the tree.
                _Engine.ExecuteNonQuery("DELETE FROM MDFields WHERE TableName = @TableName AND (FormFieldType IS NULL OR LEN(FormFieldType) = 0)", _objTable.Name);
                RefreshTree();
            }
        }

        private void cmdVTable_Click(object sender, EventArgs e)
        {
        }
    }
}
