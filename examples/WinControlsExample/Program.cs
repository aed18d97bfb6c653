using System;
using System.Drawing;
using System.Windows.Forms;
using WinControls;

namespace WinControlsExample
{
    /// <summary>
    /// Click a control in the panel to select it, drag it or its handles, nudge it with the arrow
    /// keys, delete it with Delete or the right-click menu.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form { Text = "WinControls", ClientSize = new Size(400, 300), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            Panel panel = new Panel { Bounds = new Rectangle(10, 10, 380, 240), BorderStyle = BorderStyle.FixedSingle };
            form.Controls.Add(panel);
            foreach (Control control in new Control[] { new TextBox { Name = "textBox", Text = "text", Bounds = new Rectangle(100, 50, 120, 20) }, new Button { Name = "button", Text = "Button", Bounds = new Rectangle(100, 130, 90, 30) } })
            {
                panel.Controls.Add(control);
                BarcodeControl barcodeControl = new BarcodeControl(control);
                barcodeControl.DelControl += (sender, e) => Console.WriteLine("DelControl " + ((Control)sender).Name);
                barcodeControl.KeyMove += (sender, e) => Console.WriteLine("KeyMove " + ((Control)sender).Name);
            }
            Button clear = new Button { Text = "Clear", Bounds = new Rectangle(10, 260, 90, 30) };
            clear.Click += (sender, e) => panel.TextBoxClear();
            form.Controls.Add(clear);
            Application.Run(form);
        }
    }
}
