/*
 * Attaches to an existing control and lets the user move it by mouse drag or arrow keys, resize it
 * with eight small Label handles placed in the same parent, delete it, and change its z-order
 * through a right-click menu. The BarcodeControl itself is never shown; it works only through
 * event handlers wired to the moved control, the handles and a zero-size TextBox in the parent,
 * which takes focus on click so that key presses reach textBox_KeyDown. Mouse presses hide the
 * handles, size and location changes hide them, and mouse releases reposition and show them again.
 * The moved control must already have a Parent when the constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WinControls
{
    public class BarcodeControl : UserControl
    {
        /// <summary>
        /// Smallest width or height, in pixels, that a handle drag can leave the control with.
        /// </summary>
        private const int MIN_SIZE = 10;
        /// <summary>
        /// Side length of each square handle, also used as the margin around the control in
        /// MoveHandles.
        /// </summary>
        private const int BOX_SIZE = 7;
        /// <summary>
        /// Set true when Ctrl is pressed in the hidden TextBox; while true, Control_Click does not
        /// hide empty Labels in the parent.
        /// </summary>
        public bool _IsCtrlKey = false;
        /// <summary>
        /// Zero-size TextBox that receives keyboard focus on click, so textBox_KeyDown sees the
        /// keys.
        /// </summary>
        private TextBox _textbox = null;
        private Color BOX_COLOR = System.Drawing.Color.White;
        /// <summary>
        /// Handle index i is also its TabIndex and cursor slot: 0 is top-left, going clockwise to 7
        /// at left-middle, as MoveHandles places them.
        /// </summary>
        private Label[] _lbl = new Label[8];
        /// <summary>
        /// Reassigned in Control_Click to the control whose Click fired.
        /// </summary>
        private System.Windows.Forms.Control _MControl;
        private bool _IsMouseDown;
        /// <summary>
        /// Press point in the moved control's client coordinates, the reference for drag offsets in
        /// Control_MouseMove.
        /// </summary>
        private Point _oPointClicked;
        /// <summary>
        /// Diagonal corners share a cursor: 0 and 4 use SizeNWSE, 2 and 6 use SizeNESW.
        /// </summary>
        private Cursor[] _arrArrow = new Cursor[] { System.Windows.Forms.Cursors.SizeNWSE, System.Windows.Forms.Cursors.SizeNS, System.Windows.Forms.Cursors.SizeNESW, System.Windows.Forms.Cursors.SizeWE,System.Windows.Forms.Cursors.SizeNWSE, System.Windows.Forms.Cursors.SizeNS, System.Windows.Forms.Cursors.SizeNESW, System.Windows.Forms.Cursors.SizeWE};
        /// <summary>
        /// Bounds captured when a handle is pressed; every resize step is measured from these, not
        /// from the current bounds.
        /// </summary>
        private int _startl;
        private int _startt;
        private int _startw;
        private int _starth;

        private bool _dragging;

        /// <summary>
        /// Raised with the moved control as sender.
        /// </summary>
        public event EventHandler DelControl;

        //键盘移动光标
        public event EventHandler KeyMove;

        /// <summary>
        /// Uses moveControl.Parent straight away, in both CreateTextBox and Create.
        /// </summary>
        public BarcodeControl(System.Windows.Forms.Control moveControl)
        {
            InitializeComponent();

            this._MControl = moveControl;
            _MControl.MouseDown += new MouseEventHandler(Control_MouseDown);
            _MControl.MouseUp += new MouseEventHandler(Control_MouseUp);
            _MControl.MouseMove += new MouseEventHandler(Control_MouseMove);
            _MControl.Click += new EventHandler(Control_Click);
            _MControl.SizeChanged += new EventHandler(_MControl_SizeChanged);
            _MControl.LocationChanged += new EventHandler(_MControl_LocationChanged);

            // TabIndex = i is the value handle_MouseMove switches on to know which edge or corner
            // is dragged.
            for (int i = 0; i < 8; i++)
            {
                _lbl[i] = new System.Windows.Forms.Label();
                _lbl[i].TabIndex = i;
                _lbl[i].FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                _lbl[i].BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                _lbl[i].BackColor = BOX_COLOR;
                _lbl[i].Cursor = _arrArrow[i];
                _lbl[i].Text = "";
                _lbl[i].BringToFront();

                _lbl[i].MouseDown += new MouseEventHandler(handle_MouseDown);
                _lbl[i].MouseMove += new MouseEventHandler(handle_MouseMove);
                _lbl[i].MouseUp += new MouseEventHandler(handle_MouseUp);
            }

            CreateTextBox();
            Create();
        }

        /// <summary>
        /// Any move of the control hides the handles, including arrow-key moves and drags; only the
        /// mouse-up handlers show them again.
        /// </summary>
        void _MControl_LocationChanged(object sender, EventArgs e)
        {
            HideHandles();
        }

        void _MControl_Leave(object sender, EventArgs e)
        {
            HideHandles();
        }

        //键盘屏蔽
        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            #region MyRegion

            // KeyMove is raised for every key, before any of the handling below.
            if (this.KeyMove != null)
                this.KeyMove(_MControl, e);
            // Each press of an arrow key moves the control by one pixel.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Up || e.KeyCode == Keys.Right || e.KeyCode == Keys.Down)
            {
                if (e.KeyCode == Keys.Left) _MControl.Left -= 1;
                if (e.KeyCode == Keys.Up) _MControl.Top -= 1;
                if (e.KeyCode == Keys.Right) _MControl.Left += 1;
                if (e.KeyCode == Keys.Down) _MControl.Top += 1;
                this.MoveHandles();
                // ControlLocality may hide the control while pulling it back inside the parent;
                // the next line makes it visible again.
                this.ControlLocality();
                _MControl.Visible = true;
            }

            //删除键
            if (e.KeyCode == Keys.Delete)
            {
                for (int i = 0; i < 8; i++)
                {
                    // The handles are removed first, then the control and the key-catching
                    // TextBox, which is disposed so that it takes no more keys. DelControl is
                    // raised only after all three are gone.
                    _MControl.Parent.Controls.Remove(_lbl[i]);
                }
                _MControl.Parent.Controls.Remove(_MControl);
                _textbox.Parent.Controls.Remove(_textbox);
                _textbox.Dispose();
                if (this.DelControl != null)
                    this.DelControl(_MControl, e);
            }

            //CTRL键
            if (e.KeyCode == Keys.ControlKey)
            {
                // Nothing shown here sets the flag back to false.
                _IsCtrlKey = true;
            }

            #endregion
        }

        void Control_Click(object sender, EventArgs e)
        {
            // Focus moves to the hidden TextBox so later key presses go to textBox_KeyDown.
            _textbox.Focus();

            _MControl = sender as Control;
            MoveHandles();
            // Every Label in the parent with blank text is hidden, including this control's own
            // handles (their Text is ""); the mouse-up handler, which WinForms raises after Click,
            // shows them again.
            if (!_IsCtrlKey)
            {
                for (int i = 0; i < _MControl.Parent.Controls.Count; i++)
                {
                    if (_MControl.Parent.Controls[i].Text.Trim().Length == 0 && (_MControl.Parent.Controls[i] is Label))
                    {
                        _MControl.Parent.Controls[i].Visible = false;
                    }
                }
            }

        }

        void _MControl_SizeChanged(object sender, EventArgs e)
        {
            HideHandles();
        }

        void Control_MouseDown(object sender, MouseEventArgs e)
        {
            _IsMouseDown = true;
            // Kept for Control_MouseMove, which measures how far the pointer has moved from this
            // point.
            _oPointClicked = new Point(e.X, e.Y);
            //将控件的调节按钮加入到 用户控件。否则给用户控件设置宽高失灵
            for (int i = 0; i < 8; i++)
            {
                _MControl.Parent.Controls.Add(_lbl[i]);
                _lbl[i].BringToFront();
            }
            // Handles stay hidden for the whole drag and come back in Control_MouseUp.
            this.HideHandles();

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The menu takes the mouse, so the control may get no MouseUp: _IsMouseDown is
                // cleared before the menu opens at the screen cursor position.
                _IsMouseDown = false;
                cms_move.Show(Control.MousePosition);
            }
        }

        void Control_MouseUp(object sender, MouseEventArgs e)
        {
            _IsMouseDown = false;
            MoveHandles();
            ShowHandles();
            // ControlLocality may have hidden the control during the drag; it is shown again on
            // release.
            _MControl.Visible = true;
        }

        void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (_IsMouseDown)
            {
                // e.X is relative to the control's current position, so the new left is the old
                // left plus the pointer's offset from the press point: Left 50, pressed at X=10,
                // pointer now at X=15, gives 55.
                int _x = _MControl.Left + (e.X - _oPointClicked.X);
                int _y = _MControl.Top + (e.Y - _oPointClicked.Y);
                int _width = _MControl.Width;
                int _height = _MControl.Height;
                // Clamps to the parent's client area; the test for below zero comes first, so a
                // control wider than the parent ends at 0. Example: client width 200, control
                // width 60, _x 150 gives 150+60>200, so _x becomes 140.
                _x = _x < 0 ? 0 : _x + _width > _MControl.Parent.ClientRectangle.Width ? _MControl.Parent.ClientRectangle.Width - _width : _x;
                _y = _y < 0 ? 0 : _y + _height > _MControl.Parent.ClientRectangle.Height ? _MControl.Parent.ClientRectangle.Height - _height : _y;

                _MControl.Left = _x;
                _MControl.Top = _y;
                this.ControlLocality();
            }
        }

        void handle_MouseDown(object sender, MouseEventArgs e)
        {
            // Start bounds are saved once per press; the handle stays hidden and in place for the
            // whole drag.
            this._dragging = true;
            this._startl = _MControl.Left;
            this._startt = _MControl.Top;
            this._startw = _MControl.Width;
            this._starth = _MControl.Height;
            this.HideHandles();
        }

        void handle_MouseMove(object sender, MouseEventArgs e)
        {
            int _x = _MControl.Left;
            int _width = _MControl.Width;
            int _y = _MControl.Top;
            int _height = _MControl.Height;
            if (this._dragging)
            {
                // The offset is taken from the pointer itself: under Mono the hidden handle's
                // MouseMove carries coordinates relative to the handle's parent.
                Label handle = (Label)sender;
                Point pointer = handle.Parent.PointToClient(Control.MousePosition);
                // The rebuilt X and Y are the pointer's offset from the pressed handle's top-left
                // corner, which does not move during the drag.
                e = new MouseEventArgs(e.Button, e.Clicks, pointer.X - handle.Left, pointer.Y - handle.Top, e.Delta);
                switch (handle.TabIndex)
                {
                    case 0:  // TOP_LEFT_ARROW = 0;
                        // The left edge may move until the control is MIN_SIZE wide and the right
                        // edge stays put: Left 100, Width 80, offset -20 gives _x 80 and width
                        // 100; offset 75 would give 175, which is not below 170, so _x is 170 and
                        // width is 10.
                        _x = _startl + e.X < (_startl + _startw - MIN_SIZE) ? _startl + e.X : (_startl + _startw - MIN_SIZE);
                        _y = _startt + e.Y < (_startt + _starth - MIN_SIZE) ? _startt + e.Y : (_startt + _starth - MIN_SIZE);
                        _width = _startl + _startw - _x;
                        _height = _startt + _starth - _y;
                        break;
                    case 1: // TOP_MID_ARROW = 1;
                        _y = _startt + e.Y < _startt + _starth - MIN_SIZE ? _startt + e.Y : _startt + _starth - MIN_SIZE;
                        _height = _startt + _starth - _y;
                        break;
                    case 2: // TOP_RIGHT_ARROW = 2;
                        // Right and bottom edges grow by the offset from the start size, with
                        // MIN_SIZE as the floor; left and top stay where they were.
                        _width = _startw + e.X > MIN_SIZE ? _startw + e.X : MIN_SIZE;
                        _y = _startt + e.Y < _startt + _starth - MIN_SIZE ? _startt + e.Y : _startt + _starth - MIN_SIZE;
                        _height = _startt + _starth - _y;
                        break;
                    case 3: // RIGHT_MID_ARROW = 3;
                        _width = _startw + e.X > MIN_SIZE ? _startw + e.X : MIN_SIZE;
                        break;
                    case 4: // BOTT_RIGHT_ARROW = 4;
                        _width = _startw + e.X > MIN_SIZE ? _startw + e.X : MIN_SIZE;
                        _height = _starth + e.Y > MIN_SIZE ? _starth + e.Y : MIN_SIZE;
                        break;
                    case 5: // BOTT_MID_ARROW = 5;
                        _height = _starth + e.Y > MIN_SIZE ? _starth + e.Y : MIN_SIZE;
                        break;
                    case 6: // BOTT_LEFT_ARROW = 6;
                        _x = _startl + e.X < (_startl + _startw - MIN_SIZE) ? _startl + e.X : (_startl + _startw - MIN_SIZE);
                        _width = _startl + _startw - _x;
                        _height = _starth + e.Y > MIN_SIZE ? _starth + e.Y : MIN_SIZE;
                        break;
                    case 7: // LEFT_MID_ARROW = 7;
                        _x = _startl + e.X < (_startl + _startw - MIN_SIZE) ? _startl + e.X : (_startl + _startw - MIN_SIZE);
                        _width = _startl + _startw - _x;
                        break;
                }
                // Only the origin is clamped, to the parent's top-left corner.
                _x = _x < 0 ? 0 : _x;
                _y = _y < 0 ? 0 : _y;
                // SetBounds raises SizeChanged and LocationChanged, whose handlers hide the
                // handles again.
                _MControl.SetBounds(_x, _y, _width, _height);
            }
        }

        void handle_MouseUp(object sender, MouseEventArgs e)
        {
            this._dragging = false;
            // Handles are placed around the new bounds before being shown.
            this.MoveHandles();
            this.ShowHandles();
        }

        /// <summary>
        /// Puts all eight handles into the parent above its other controls and leaves them hidden
        /// until the first mouse-up.
        /// </summary>
        private void Create()
        {
            for (int i = 0; i < 8; i++)
            {
                //添加边框box
                _MControl.Parent.Controls.Add(_lbl[i]);
                _lbl[i].BringToFront();
            }
            this.HideHandles();
        }

        private void CreateTextBox()
        {
            // With zero width and height the box shows nothing but can still take focus.
            _textbox = new TextBox();
            _textbox.CreateControl();
            // Sits in the same parent as the moved control.
            _textbox.Parent = this._MControl.Parent;
            _textbox.Width = 0;
            _textbox.Height = 0;
            _textbox.TabStop = true;
            _textbox.KeyDown += new KeyEventHandler(textBox_KeyDown);
        }

        #region 限定控件区域

        /// <summary>
        /// Pulls the control back inside the parent's Width and Height, hiding it whenever an edge
        /// was outside; callers show it again themselves.
        /// </summary>
        private void ControlLocality()
        {
            if (_MControl.Location.X < 0)
            {
                _MControl.Visible = false;
                _MControl.Left = 0;
            }
            if (_MControl.Location.Y < 0)
            {
                _MControl.Visible = false;
                _MControl.Top = 0;
            }
            if (_MControl.Location.X + _MControl.Width > _MControl.Parent.Width)
            {
                _MControl.Visible = false;
                _MControl.Left = _MControl.Parent.Width - _MControl.Width;
            }
            if (_MControl.Location.Y + _MControl.Height > _MControl.Parent.Height)
            {
                _MControl.Visible = false;
                _MControl.Top = _MControl.Parent.Height - _MControl.Height;
            }
        }

        #endregion

        private void HideHandles()
        {
            for (int i = 0; i < 8; i++)
            {
                _lbl[i].Visible = false;
            }
        }

        private void MoveHandles()
        {
            // Each handle is set inward by this many pixels, so it straddles the control's edge
            // rather than sitting outside it.
            int _lrOf = 3;
            int x = _MControl.Left - BOX_SIZE;
            int y = _MControl.Top - BOX_SIZE;
            int width = _MControl.Width + BOX_SIZE;
            int height = _MControl.Height + BOX_SIZE;
            // Worked example: control at 100,50 sized 80x40 gives x 93, y 43, width 87, height 47,
            // so the X values are 96, 136, 177, 177, 177, 136, 96, 96 and the Y values are 46, 46,
            // 46, 66, 87, 87, 87, 66; the 7-pixel handle at 96 spans the left edge at 100.
            int[] arrX = new int[] { x + _lrOf, x + width / 2, x + width - _lrOf, x + width - _lrOf, x + width - _lrOf, x + width / 2, x + _lrOf, x + _lrOf };
            int[] arrY = new int[] { y + _lrOf, y + _lrOf, y + _lrOf, y + height / 2, y + height - _lrOf, y + height - _lrOf, y + height - _lrOf, y + height / 2 };
            for (int i = 0; i < 8; ++i)
            {
                _lbl[i].SetBounds(arrX[i], arrY[i], BOX_SIZE, BOX_SIZE);
            }

        }

        private void ShowHandles()
        {
            // Handles are shown only while a control is attached.
            if (_MControl != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    _lbl[i].Visible = true;
                }
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cms_move = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ToolStripMenuItem_MoveUP = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_MoveDown = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_fullScreen = new System.Windows.Forms.ToolStripMenuItem();
            this.cms_move.SuspendLayout();
            this.SuspendLayout();
            // 
            // cms_move
            // 
            this.cms_move.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_MoveUP,
            this.ToolStripMenuItem_MoveDown,
            this.ToolStripMenuItem_fullScreen,
            this.ToolStripMenuItem_Delete});
            this.cms_move.Name = "cms_move";
            this.cms_move.Size = new System.Drawing.Size(153, 114);
            // 
            // ToolStripMenuItem_MoveUP
            // 
            this.ToolStripMenuItem_MoveUP.Name = "ToolStripMenuItem_MoveUP";
            this.ToolStripMenuItem_MoveUP.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItem_MoveUP.Text = "置顶";
            this.ToolStripMenuItem_MoveUP.Click += new System.EventHandler(this.ToolStripMenuItem_MoveUP_Click);
            // 
            // ToolStripMenuItem_MoveDown
            // 
            this.ToolStripMenuItem_MoveDown.Name = "ToolStripMenuItem_MoveDown";
            this.ToolStripMenuItem_MoveDown.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItem_MoveDown.Text = "置底";
            this.ToolStripMenuItem_MoveDown.Click += new System.EventHandler(this.ToolStripMenuItem_MoveDown_Click);
            // 
            // ToolStripMenuItem_Delete
            // 
            this.ToolStripMenuItem_Delete.Name = "ToolStripMenuItem_Delete";
            this.ToolStripMenuItem_Delete.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItem_Delete.Text = "删除";
            this.ToolStripMenuItem_Delete.Click += new System.EventHandler(this.ToolStripMenuItem_Delete_Click);
            // 
            // ToolStripMenuItem_fullScreen
            // 
            this.ToolStripMenuItem_fullScreen.Name = "ToolStripMenuItem_fullScreen";
            this.ToolStripMenuItem_fullScreen.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItem_fullScreen.Text = "全屏";
            this.ToolStripMenuItem_fullScreen.Click += new System.EventHandler(this.ToolStripMenuItem_fullScreen_Click);
            // 
            // BarcodeControl
            // 
            this.Name = "BarcodeControl";
            this.cms_move.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Opened at the screen cursor by a right-button press on the moved control.
        /// </summary>
        private ContextMenuStrip cms_move;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem ToolStripMenuItem_MoveUP;
        private ToolStripMenuItem ToolStripMenuItem_MoveDown;
        private ToolStripMenuItem ToolStripMenuItem_Delete;
        private ToolStripMenuItem ToolStripMenuItem_fullScreen;
        #endregion

        #region 右键打开菜单
        private void ToolStripMenuItem_MoveUP_Click(object sender, EventArgs e)
        {
            // Changes only the moved control's z-order among the parent's controls; the handles
            // are not touched.
            _MControl.BringToFront();
        }

        private void ToolStripMenuItem_MoveDown_Click(object sender, EventArgs e)
        {
            _MControl.SendToBack();
        }

        private void ToolStripMenuItem_Delete_Click(object sender, EventArgs e)
        {
            // This path raises DelControl before removing anything, while the Delete key raises it
            // after removal; the handles are hidden here and stay in the parent.
            if (this.DelControl != null)
                this.DelControl(_MControl, e);
            HideHandles();
            _MControl.Parent.Controls.Remove(_MControl);
            _textbox.Dispose();
        }
        private void ToolStripMenuItem_fullScreen_Click(object sender, EventArgs e)
        {
            // Fills the parent by taking its Size from the origin; the handles stay hidden until
            // the next mouse-up.
            _MControl.Location = new Point(0, 0);
            _MControl.Size = _MControl.Parent.Size;
            HideHandles();
        }
        #endregion

    }
}
