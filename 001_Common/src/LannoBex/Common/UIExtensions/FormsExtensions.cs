/*
 * Styles a WinForms control tree and runs work on a control's UI thread. ToSetColors walks the
 * collection recursively, paints panels, and gives buttons and text boxes color changes through
 * event handlers. ToInvoke runs a delegate through Control.Invoke. It returns quietly when the
 * control is null, has no handle, or the call throws.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LannoBex.Common.UIExtensions
{
    /// <summary>
    /// This is the FormsExtensions class
    /// </summary>
    public static class FormsExtensions
    {
        /// <summary>
        /// This method is used to set colors for controls
        /// </summary>
        /// <param name="controls"></param>
        public static void ToSetColors(this Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // Children are handled first, depth first, so controls nested at any level get
                // styled.
                if (control.HasChildren) control.Controls.ToSetColors();

                if (control is Panel)
                {
                    (control as Panel).BackColor = Color.WhiteSmoke;
                }
                else if (control is Button)
                {
                    Button btn = control as Button;
                    Color defBgColor = Color.SteelBlue;
                    Color defFrColor = Color.White;
                    Color defHotColor = Color.CornflowerBlue;

                    btn.BackColor = defBgColor;
                    btn.ForeColor = defFrColor;

                    // Handlers are added, never replaced, so calling ToSetColors twice attaches
                    // each handler again.
                    btn.MouseEnter += (ss, ee) =>
                    {
                        btn.BackColor = defHotColor;
                        btn.ForeColor = Color.White;
                    };

                    btn.MouseLeave += (ss, ee) =>
                    {
                        btn.BackColor = defBgColor;
                        btn.ForeColor = defFrColor;
                    };

                    btn.MouseDown += (ss, ee) =>
                    {
                        btn.BackColor = defHotColor;
                        btn.ForeColor = Color.White;
                    };

                    // Mouse-up restores the default colors even while the pointer is still over
                    // the button.
                    btn.MouseUp += (ss, ee) =>
                    {
                        btn.BackColor = defBgColor;
                        btn.ForeColor = defFrColor;
                    };
                }
                else if (control is TextBox)
                {
                    TextBox textBox = control as TextBox;

                    textBox.Enter += (ss, ee) =>
                    {
                        textBox.BackColor = Color.LightBlue;
                        textBox.ForeColor = Color.DarkMagenta;
                    };

                    // Leaving focus always sets white on black, whatever colors the box had
                    // before.
                    textBox.Leave += (ss, ee) =>
                    {
                        textBox.BackColor = Color.White;
                        textBox.ForeColor = Color.Black;
                    };
                }
            }
        }
        /// <summary>
        /// This method is used to invoke control
        /// </summary>
        /// <param name="c"></param>
        /// <param name="action"></param>
        public static void ToInvoke(this Control c, MethodInvoker action)
        {
            try
            {
                if (c == null) return;
                // Invoke needs a window handle, so before the form is shown or after disposal the
                // call is skipped instead of throwing.
                if (!c.IsHandleCreated) return;
                // Invoke blocks the caller until the delegate finishes on the UI thread. Any
                // exception from the action is swallowed by the empty catch.
                c.Invoke(new MethodInvoker(() =>
                {
                    action.Invoke();
                }));
            }
            catch { }
        }
    }
}
