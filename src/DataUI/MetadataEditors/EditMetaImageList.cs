/*
 * Modal editor over the MDImageList table that shows each row as a MetaImageListItem tile in a
 * flow panel. The static ShowDialog assigns the metadata cache, loads the tiles, shows the form,
 * and refreshes the cache after the form closes. Selecting a tile makes it current and enables the
 * delete button; renaming and deleting run SQL against MDImageList keyed by ImageKey. Dropping
 * files on the panel inserts one row per file, while dropping a file on a tile replaces that row's
 * ImageValue. Both drop paths reload the whole list through FetchList, which disposes the old
 * tiles and clears the selection.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using SYTAREX.Data;
using SYTAREX.Services;
using SYTAREX.UI.Plastic;

namespace SYTAREX.DataUI.MetadataEditors
{
    public class EditMetaImageList : Form
    {
        private IContainer components;

        private SYTAREX.UI.Plastic.PlasticToolStrip toolbar;
        private System.Windows.Forms.ToolStripButton cmdDeleteImage;
        private System.Windows.Forms.ImageList imlImages;
        private System.Windows.Forms.FlowLayoutPanel flowPanel;
        /// <summary>
        /// Must be set before FetchList or any handler runs, since all of them use its Engine; in
        /// this class only the static ShowDialog assigns it.
        /// </summary>
        private MetadataCache _MetadataCache;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditMetaImageList));
            this.toolbar = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdDeleteImage = new System.Windows.Forms.ToolStripButton();
            this.imlImages = new System.Windows.Forms.ImageList(this.components);
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.toolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolbar
            // 
            this.toolbar.AutoSize = false;
            this.toolbar.ClickThrough = true;
            this.toolbar.Font = new System.Drawing.Font("Calibri", 10F);
            this.toolbar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdDeleteImage});
            this.toolbar.Location = new System.Drawing.Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Colorful;
            this.toolbar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolbar.ShowButtonAlways = false;
            this.toolbar.Size = new System.Drawing.Size(1113, 30);
            this.toolbar.SuppressHighlighting = false;
            this.toolbar.TabIndex = 0;
            this.toolbar.Text = "plasticToolStrip1";
            // 
            // cmdDeleteImage
            // 
            this.cmdDeleteImage.Image = global::SYTAREX.Data.Properties.Resources.RecordDelete;
            this.cmdDeleteImage.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdDeleteImage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdDeleteImage.Name = "cmdDeleteImage";
            this.cmdDeleteImage.Size = new System.Drawing.Size(105, 22);
            this.cmdDeleteImage.Text = "Delete Image";
            this.cmdDeleteImage.Click += new System.EventHandler(this.cmdDeleteImage_Click);
            // 
            // imlImages
            // 
            this.imlImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imlImages.ImageSize = new System.Drawing.Size(16, 16);
            this.imlImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // flowPanel
            // 
            this.flowPanel.AllowDrop = true;
            this.flowPanel.AutoScroll = true;
            this.flowPanel.BackColor = System.Drawing.Color.White;
            this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPanel.Location = new System.Drawing.Point(0, 30);
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Size = new System.Drawing.Size(1113, 525);
            this.flowPanel.TabIndex = 3;
            this.flowPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.flowPanel_DragDrop);
            this.flowPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.flowPanel_DragEnter);
            // 
            // EditMetaImageList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1113, 555);
            this.Controls.Add(this.flowPanel);
            this.Controls.Add(this.toolbar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EditMetaImageList";
            this.Text = "EditMetaImageList";
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.ResumeLayout(false);

        }

        public EditMetaImageList()
        {
            InitializeComponent();
        }
        /// <summary>
        /// RefreshCache runs only after the modal dialog has closed, so edits made in the editor
        /// are reloaded into the cache. The using block then disposes the form.
        /// </summary>
        public static void ShowDialog(MetadataCache metadataCache)
        {
            using (EditMetaImageList frm = new EditMetaImageList())
            {
                frm._MetadataCache = metadataCache;
                frm.FetchList();
                frm.ShowDialog();
                metadataCache.RefreshCache();
            }
        }
        public void FetchList()
        {
            // The selection is cleared first because the current tile is disposed below along with
            // all the others.
            _imageTableCurrent = null;
            // The controls are copied to an array before Clear so that each one can still be
            // disposed after it leaves the panel.
            Control[] items = new Control[this.flowPanel.Controls.Count];
            this.flowPanel.Controls.CopyTo(items, 0);
            this.flowPanel.Controls.Clear();
            foreach (Control item in items) item.Dispose();
            DataTable t = _MetadataCache.Engine.OpenTable("select * from MDImageList");
            for (int i = 0; i < t.Rows.Count; i++)
            {
                this.AddRecordToView(t.Rows[i]);
            }
            // Since the selection was just cleared, this leaves Delete disabled after every
            // reload.
            this.UpdateToolbarState();
        }

        private void UpdateToolbarState()
        {
            this.cmdDeleteImage.Enabled = (_imageTableCurrent != null);
        }
        private MetaImageListItem AddRecordToView(DataRow dr)
        {
            // A null row adds no tile and returns null.
            if (dr == null) return null;
            MetaImageListItem v = new MetaImageListItem(dr);
            this.flowPanel.Controls.Add(v);
            v.ImageSelected +=new SimpleEventHandler(ImageItemSelected);
            v.ImageRenamed += new MetaImageListItem.ImageRenamedHandler(ImageItemRenamed);
            v.ImageDropReplacement += new MetaImageListItem.ImageDropReplacementHandler(OnImageDropReplacement);
            return v;
        }

        private void ImageItemRenamed(object Sender, MetaImageListItem.ImageRenamedArgs Args)
        {
            try
            {
                // The values follow the order in which the parameters appear in the SQL: the new
                // name first, then the old one.
                _MetadataCache.Engine.ExecuteNonQuery(
                    "update MDImageList set ImageKey=@NewImageKey where ImageKey=@OldImageKey",
                    Args.NewName,
                    Args.OldName
                    );
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "Rename Image", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // On failure the error is shown and Args.Cancel is set, telling the tile that the
                // rename was refused.
                Args.Cancel = true;
            }
        }

        private MetaImageListItem _imageTableCurrent;
        /// <summary>
        /// Keeps at most one tile selected by deselecting the previous one first. The sender must
        /// be a MetaImageListItem, or the cast throws.
        /// </summary>
        private void ImageItemSelected(object sender)
        {
            if (_imageTableCurrent != null) 
                _imageTableCurrent.Selected = false;
            _imageTableCurrent = (MetaImageListItem)sender;
            _imageTableCurrent.Selected = true;
            this.UpdateToolbarState();
        }

        private void cmdDeleteImage_Click(object sender, EventArgs e)
        {
            if (_imageTableCurrent != null)
            {
                try
                {
                    // If the delete fails, the error is shown and the tile stays in place. Only
                    // after the delete succeeds is the tile removed, disposed and unselected.
                    _MetadataCache.Engine.ExecuteNonQuery(
                        "delete from MDImageList where ImageKey=@ImageKey",
                        this._imageTableCurrent.Key
                        );
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Delete MDImageList Item", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                this.flowPanel.Controls.Remove(_imageTableCurrent);
                _imageTableCurrent.Dispose();
                _imageTableCurrent = null;
                this.UpdateToolbarState();
            }
        }

        private void flowPanel_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted; any other data gets no drop effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void flowPanel_DragDrop(object sender, DragEventArgs e)
        {
            // Each dropped file becomes a new row keyed by the name sytarexFileSpec.ExtractName
            // gives; two files giving the same name yield two inserts with one key.
            foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop, false))
            {
                DataRow dr = _MetadataCache.Engine.NewDataRow("MDImageList");
                dr["ImageKey"] = sytarexFileSpec.ExtractName(path);
                // The memory stream is sized to the file length and filled in a single Read into
                // its buffer; ToArray then copies those bytes into ImageValue.
                FileStream fs = File.OpenRead(path);
                MemoryStream ms = new MemoryStream();
                ms.SetLength(fs.Length);
                fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
                dr["ImageValue"] = ms.ToArray();
                ms.Flush();
                fs.Close();
                // Each file is written as its own row update inside the loop.
                _MetadataCache.Engine.UpdateDataRow(dr);
            }
            // One reload after all files rebuilds every tile, including the new ones.
            FetchList();
        }
        private void OnImageDropReplacement(object Sender, DragEventArgs e)
        {
            // Only the first dropped file is used. The row is reread by the tile's key; if no row
            // matches, nothing is written, but the list is still reloaded.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            string path = files[0];
            MetaImageListItem mi = (MetaImageListItem)Sender;
            DataRow dr = _MetadataCache.Engine.ExecuteRowReader("select * from MDImageList where ImageKey=@ImageKey", 
                "MDImageList",
                mi.Key);
            if (dr != null)
            {
                FileStream fs = File.OpenRead(path);
                MemoryStream ms = new MemoryStream();
                ms.SetLength(fs.Length);
                fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
                dr["ImageValue"] = ms.ToArray();
                ms.Flush();
                fs.Close();
                _MetadataCache.Engine.UpdateDataRow(dr);
            }
            FetchList();
        }
    }
}
