using System.Drawing;
using System.Windows.Forms;

namespace LannoBex.Console.Common.Forms
{
    /// <summary>
    /// Modal viewer of a title and a read-only text (details JSON, HTML source). Laid out in code
    /// like UIHelper.ShowInput; Esc or Close ends it.
    /// </summary>
    public class frmInfo : Form
    {
        /// <summary>
        /// Holds the text passed in; it can be selected and copied but not edited.
        /// </summary>
        private TextBox txtInfo;

        /// <summary>
        /// title becomes the window caption and text the content.
        /// </summary>
        public frmInfo(string title, string text)
        {
            this.Font = new Font("Consolas", 10, FontStyle.Regular);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = title;
            this.ClientSize = new Size(800, 500);

            txtInfo = new TextBox();
            txtInfo.Multiline = true;
            txtInfo.ReadOnly = true;
            // A read-only box turns grey by default; this keeps it white.
            txtInfo.BackColor = Color.White;
            txtInfo.ScrollBars = ScrollBars.Both;
            txtInfo.WordWrap = false;
            txtInfo.Dock = DockStyle.Fill;
            txtInfo.Text = text;
            // Added before the button: docking lays out the last-added control first, so the
            // button takes the bottom strip and the box fills what is left.
            this.Controls.Add(txtInfo);

            Button closeButton = new Button();
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 30);
            closeButton.Text = "&Close";
            closeButton.Dock = DockStyle.Bottom;
            this.Controls.Add(closeButton);

            // Esc clicks this button, and its Cancel result closes the modal form.
            this.CancelButton = closeButton;
        }
    }
}
