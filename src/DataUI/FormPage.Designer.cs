using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.UI.Popups;

namespace SYTAREX.DataUI
{
	public partial class FormPage
	{
		/// <summary>
		/// Shows each field's caption and description as a tooltip; LoadTableFields fills it.
		/// </summary>
		private SuperTooltip Tips;
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._Binder = new DataBinder(this.components);
			this.Tips = new SuperTooltip(this.components);
			this.SuspendLayout();
			// 
			// _Binder
			// 
			this._Binder.AdditionalSelectFields = "";
			this._Binder.ParentControl = null;
			this._Binder.Record = null;
			this._Binder.SelectBoundColumnsOnly = true;
			this._Binder.TableName = null;
			this._Binder.TipProvider = null;
			this._Binder.UpdateCaptionField = false;
			this._Binder.UUID = null;
			// 
			// Tips
			// 
			this.Tips.InitialDelay = 1000;
			this.Tips.ShowDelay = 10000;
			// 
			// FormPage
			// 
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this._Binder.SetDataLabel(this, null);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Size = new System.Drawing.Size(795, 169);
			this.Tips.SetToolTipImage(this, (Bitmap)null);
			this.ResumeLayout(false);
		}
	}
}
