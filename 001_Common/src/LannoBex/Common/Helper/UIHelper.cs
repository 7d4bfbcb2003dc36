/*
 * Windows Forms helpers reached through the UIHelper singleton: making controls drag their
 * top-level window, Yes/No confirmation, small modal text-input dialogs, a custom caret for every
 * control under a container, and standard message boxes. Each dialog is built, shown modally and
 * disposed within one call. The ref input carries the text box contents back to the caller.
 */
using LannoBex.Common.Contants;
using System.Drawing;
using System.Windows.Forms;

namespace LannoBex.Common.Helper
{
    public class UIHelper : Singleton<UIHelper>
    {
        private const Keys AltShift = Keys.Shift | Keys.Alt;
        private Keys lastModifiers = Keys.None;
        private bool controlK;
        private bool handledChar;
        /// <summary>
        /// Each call adds a new MouseMove handler, so registering a control twice makes it send the
        /// message twice per move.
        /// </summary>
        public void DragControls(params Control[] ctrl)
        {
            foreach (var control in ctrl)
            {
                Control octrl = control.Parent;
                // Climbs to the outermost ancestor, normally the form, whose window is the one
                // that gets moved.
                while (octrl?.Parent != null) { octrl = octrl.Parent; }
                // A control with no parent, such as the form, drags itself.
                if (octrl == null) { octrl = control; }
                control.MouseMove += (object ss, MouseEventArgs ee) =>
                {
                    if (ee.Button == MouseButtons.Left)
                    {
                        // Releasing mouse capture and then sending WM_NCLBUTTONDOWN with HTCAPTION
                        // makes Windows treat the press as one on the title bar and start moving
                        // the window.
                        KernelHelper.ReleaseCapture();
                        KernelHelper.SendMessage(octrl.Handle,
                            KernelHelper.WM_NCLBUTTONDOWN, KernelHelper.HTCAPTION, 0);
                    }
                };
            }
        }

        public bool Confirm(string msg)
        {
            return MessageBox.Show(msg, "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public DialogResult ShowInput(ref string input, string caption)
        {
            // The layout is fixed to a 300 by 70 client area: the text box spans 290 pixels at (5,
            // 5), OK sits at x 220 and Cancel at x 140, both at y 39.
            var size = new Size(300, 70);
            Form inputBox = new Form() { Font = new Font("Consolas", 10, FontStyle.Regular), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedToolWindow, Text = caption, ClientSize = size };

            TextBox textBox = new TextBox();
            textBox.Size = new Size(size.Width - 10, 23);
            textBox.Location = new Point(5, 5);
            textBox.Text = input;
            inputBox.Controls.Add(textBox);

            Button okButton = new Button();
            okButton.DialogResult = DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new Point(size.Width - 80, 39);
            inputBox.Controls.Add(okButton);

            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new Point(size.Width - 80 - 80, 39);
            inputBox.Controls.Add(cancelButton);

            // Enter presses OK and Escape presses Cancel.
            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;

            inputBox.TopMost = true;

            DialogResult result = inputBox.ShowDialog();
            // input is overwritten with the text box contents whatever the result, even on Cancel,
            // so callers must check the returned DialogResult.
            input = textBox.Text;
            inputBox.Dispose();
            // The Font created for the form is disposed separately, after the form itself.
            inputBox.Font.Dispose();
            return result;
        }

        public DialogResult ShowInputYesNoCancel(ref string input, string caption)
        {
            var size = new Size(300, 70);
            Form inputBox = new Form() { Font = new Font("Consolas", 10, FontStyle.Regular), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedToolWindow, Text = caption, ClientSize = size };

            TextBox textBox = new TextBox();
            textBox.Size = new Size(size.Width - 10, 23);
            textBox.Location = new Point(5, 5);
            textBox.Text = input;
            inputBox.Controls.Add(textBox);

            Button okButton = new Button();
            okButton.DialogResult = DialogResult.Yes;
            okButton.Name = "YesButton";
            okButton.Size = new Size(75, 23);
            okButton.Text = "&Yes";
            okButton.Location = new Point(size.Width - 80, 39);
            inputBox.Controls.Add(okButton);

            Button noButton = new Button();
            noButton.DialogResult = DialogResult.No;
            noButton.Name = "NoButton";
            noButton.Size = new Size(75, 23);
            noButton.Text = "&No";
            noButton.Location = new Point(size.Width - 80 - 80, 39);
            inputBox.Controls.Add(noButton);

            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.Text = "&Cancel";
            // Buttons step 80 pixels leftward from x 220: Yes at 220, No at 140, Cancel at 60.
            cancelButton.Location = new Point(size.Width - 80 - 80 - 80, 39);
            inputBox.Controls.Add(cancelButton);

            // Enter gives Yes and Escape gives Cancel; No is reached only by clicking it or
            // through its mnemonic.
            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;

            inputBox.TopMost = true;

            DialogResult result = inputBox.ShowDialog();
            input = textBox.Text;
            inputBox.Dispose();
            inputBox.Font.Dispose();
            return result;
        }

        /// <summary>
        /// Walks depth first, handling a control's children before the control itself. ctrl itself
        /// gets no caret, only its descendants.
        /// </summary>
        public void ShowCaretRecursive(Control ctrl)
        {
            foreach (Control control in ctrl.Controls)
            {
                if (control.HasChildren)
                {
                    ShowCaretRecursive(control);
                }
                ShowCaret(control);
            }
        }
        private void ShowCaret(Control ctrl)
        {
            // Disposed controls are skipped, because CreateGraphics and the handle calls below
            // need a live control.
            if (ctrl.IsDisposed) { return; }
            using (Graphics g = ctrl.CreateGraphics())
            {
                // Measuring "AA" minus "A" cancels the padding MeasureString adds and leaves one
                // character's advance. With widths 20 and 13, the caret is 7 + 1 = 8 pixels wide.
                float totalWidth = g.MeasureString("AA", ctrl.Font).Width;
                float charWidth = g.MeasureString("A", ctrl.Font).Width;
                int width = (int)(totalWidth - charWidth);
                int height = (int)g.MeasureString("A", ctrl.Font).Height;
                // The blink time passed is 300 for a RichTextBox and 200 for any other control.
                KernelHelper.SetCaretBlinkTime(ctrl is RichTextBox ? 300u : 200u);
                var bitmap = new Bitmap(width + 1, height + 1);
                using (Graphics g2 = Graphics.FromImage(bitmap))
                {
                    using (SolidBrush brush = new SolidBrush(Color.Cyan))
                    {
                        g2.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
                    }
                }
                // The caret shape is the cyan-filled bitmap, one pixel larger than the measured
                // character cell in each direction.
                KernelHelper.CreateCaret(ctrl.Handle, (int)bitmap.GetHbitmap(), width + 1, height + 1);
                bitmap.Dispose();
                KernelHelper.ShowCaret(ctrl.Handle);
            }
        }

        /// <summary>
        /// The three message boxes differ only in their icon and default title.
        /// </summary>
        public void ShowWarning(string message, string title = "Warning")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public void ShowError(string message, string title = "Error")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowInformation(string message, string title = "Information")
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
