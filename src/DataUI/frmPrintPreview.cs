/*
 * Builds an HTML report in memory and shows it in an embedded WebBrowser, whose toolbar Print
 * button opens the browser's print dialog. The form creates one HtmlReport that keeps a reference
 * back to it. Callers get it through HTML, call HTMLStart to reset the buffer and set the title,
 * call AddTable for each table, then call Render to load the text into the browser. Text adds the
 * closing body and html tags on every read, so the buffer itself stays open for more tables.
 */
using System.Data;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Shows an HTML report (built with HTML) in a browser, with a Print button.
    /// </summary>
    public class frmPrintPreview : Form
    {
        /// <summary>
        /// Builds the report's HTML: HTMLStart, then AddTable for each table, then Render.
        /// </summary>
        public class HtmlReport
        {
            private frmPrintPreview _Form;
            private StringBuilder _sb = new StringBuilder();

            internal HtmlReport(frmPrintPreview Form)
            {
                _Form = Form;
            }

            public void HTMLStart(string Title)
            {
                // Emptying the buffer lets the same report be rebuilt under a new title without
                // leftovers from an earlier build.
                _sb.Length = 0;
                // The doubled braces come out as literal CSS braces under AppendFormat, and the
                // encoded Title fills both placeholders.
                _sb.AppendFormat("<html><head><title>{0}</title><style>table{{border-collapse:collapse}} td,th{{border:1px solid #999;padding:2px 4px;font:9pt Tahoma}}</style></head><body><h2>{0}</h2>", WebUtility.HtmlEncode(Title));
                _Form.Text = Title;
            }

            /// <summary>
            /// Adds the table's columns and rows, with a caption above and a note below when given.
            /// </summary>
            public void AddTable(DataTable dt, string Caption, string Note)
            {
                if (Caption.Length > 0) _sb.AppendFormat("<h3>{0}</h3>", WebUtility.HtmlEncode(Caption));
                _sb.Append("<table><tr>");
                foreach (DataColumn c in dt.Columns)
                {
                    _sb.AppendFormat("<th>{0}</th>", WebUtility.HtmlEncode(c.ColumnName));
                }
                _sb.Append("</tr>");
                foreach (DataRow dr in dt.Rows)
                {
                    _sb.Append("<tr>");
                    foreach (object o in dr.ItemArray)
                    {
                        // Every cell is its value's text, encoded, so a DBNull cell comes out as
                        // an empty cell.
                        _sb.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(o.ToString()));
                    }
                    _sb.Append("</tr>");
                }
                _sb.Append("</table>");
                if (Note.Length > 0) _sb.AppendFormat("<p>{0}</p>", WebUtility.HtmlEncode(Note));
            }

            public string Text
            {
                // The closing tags are added on each read rather than stored, so AddTable can
                // still append after Text has been read.
                get { return _sb.ToString() + "</body></html>"; }
            }

            public void Render()
            {
                // Render must come after the tables are added, because setting DocumentText loads
                // whatever the buffer holds at that moment.
                _Form.browser.DocumentText = Text;
            }
        }

        private WebBrowser browser = new WebBrowser();
        private HtmlReport _HTML;

        public frmPrintPreview()
        {
            _HTML = new HtmlReport(this);
            ToolStrip bar = new ToolStrip();
            bar.Items.Add("Print", SYTAREX.Data.Properties.Resources.FilePreview, delegate { browser.ShowPrintDialog(); });
            browser.Dock = DockStyle.Fill;
            Controls.Add(browser);
            // The Fill browser is added before the toolbar, so the toolbar takes its strip at the
            // top first and the browser fills what is left.
            Controls.Add(bar);
            ClientSize = new System.Drawing.Size(800, 600);
            StartPosition = FormStartPosition.CenterParent;
        }

        public HtmlReport HTML
        {
            get { return _HTML; }
        }
    }
}
