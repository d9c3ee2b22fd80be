/*
 * Saves and restores where a WPF Window or Windows Forms Form sits and how big it is, through the
 * shared ClientSettings store. Each wrapper handles exactly one of the two kinds, and the private
 * properties hide which one by checking the window first and then the form. Settings are kept in a
 * section named after the dialog's runtime type, so all instances of one dialog class share a
 * position. Dialogs that start centered on their owner or the screen are skipped in both
 * directions, and restored bounds are pulled back onto the working area of the screen they land
 * on.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Nordalix.Satsuma.Utility.Core
{
    internal class DialogUtility
    {
        private string _section = string.Empty;
        private Window _window = null;
        private Form _form = null;

        #region Constructors (2) 

        public DialogUtility(Window window)
        {
            _window = window;
            // Uses the concrete type name, so a derived dialog class gets its own section, apart
            // from its base.
            _section = window.GetType().Name;
        }

        public DialogUtility(Form form)
        {
            _form = form;
            _section = form.GetType().Name;
        }

        #endregion Constructors 

        #region Properties (7) 

        private bool CenterOwner
        {
            get
            {
                if (_window != null)
                {
                    return (_window.WindowStartupLocation == WindowStartupLocation.CenterOwner);
                }
                if (_form != null)
                {
                    return (_form.StartPosition == FormStartPosition.CenterParent);
                }

                return false;
            }
        }

        private bool CenterScreen
        {
            get
            {
                if (_window != null)
                {
                    return (_window.WindowStartupLocation == WindowStartupLocation.CenterScreen);
                }
                if (_form != null)
                {
                    return (_form.StartPosition == FormStartPosition.CenterScreen);
                }

                // With neither a window nor a form this reports true, which makes both load and
                // save return early.
                return true;
            }
        }

        private bool IsResizable
        {
            get
            {
                if (_window != null)
                {
                    // Any mode other than NoResize counts, so CanMinimize is treated as resizable
                    // too.
                    return _window.ResizeMode != ResizeMode.NoResize;

                }
                if (_form != null)
                {
                    switch (_form.FormBorderStyle)
                    {
                        case FormBorderStyle.Sizable:
                        case FormBorderStyle.SizableToolWindow:
                        // A borderless form counts as resizable, so its state and size are saved
                        // like those of a sizable one.
                        case FormBorderStyle.None:
                            return true;
                    }
                }
                return false;
            }
        }

        private bool IsStateNormal
        {
            get
            {
                if (_window != null)
                {
                    return (_window.WindowState == WindowState.Normal);

                }
                if (_form != null)
                {
                    return (_form.WindowState == FormWindowState.Normal);
                }
                return false;
            }
        }

        private Point Location
        {
            get
            {
                if (_window != null)
                {
                    return new Point((int)_window.Left, (int)_window.Top);

                }
                if (_form != null)
                {
                    return new Point((int)_form.Left, (int)_form.Top);
                }
                return Point.Empty;
            }
            set
            {
                // Point.Empty is (0,0), so a stored position exactly at the top-left corner is not
                // applied.
                if (!value.IsEmpty)
                {
                    if (_window != null)
                    {
                        _window.Left = value.X;
                        _window.Top = value.Y;
                    }
                    else if (_form != null)
                    {
                        // Location places the form in screen coordinates, matching the getter.
                        _form.Location = value;
                    }
                }
            }
        }

        private Size Size
        {
            get
            {
                if (_window != null)
                {
                    return new Size((int)_window.Width, (int)_window.Height);

                }
                if (_form != null)
                {
                    return new Size(_form.Width, _form.Height);
                }
                return Size.Empty;
            }
            set
            {
                // Size.Empty means both sides are zero; a size with only one zero side is still
                // applied.
                if (!value.IsEmpty)
                {
                    if (_window != null)
                    {
                        _window.Width = value.Width;
                        _window.Height = value.Height;
                    }
                    else if (_form != null)
                    {
                        // Keeps the current left and top, which is why LoadSizeAndPosition sets
                        // Location before Size.
                        _form.Size = value;
                    }
                }
            }
        }

        private int State
        {
            get
            {
                if (_window != null)
                {
                    // WPF WindowState and WinForms FormWindowState both number Normal, Minimized
                    // and Maximized as 0, 1 and 2, so the stored value reads the same for either.
                    return (int)_window.WindowState;
                }
                if (_form != null)
                {
                    return (int)_form.WindowState;
                }
                return (int)WindowState.Normal;
            }
        }

        #endregion Properties 

        #region Methods (2) 

        public void LoadSizeAndPosition()
        {
            if (string.IsNullOrEmpty(_section))
            {
                return;
            }

            if (CenterOwner || CenterScreen)
            {
                return;
            }

            Point location = this.Location;
            Size size = this.Size;
            // The current bounds act as defaults, so a dialog with no saved entry keeps its own
            // position and size.
            int currX = ClientSettings.Settings.GetValue("LocationX", location.X, _section);
            int currY = ClientSettings.Settings.GetValue("LocationY", location.Y, _section);
            int width = ClientSettings.Settings.GetValue("Width", size.Width, _section);
            int height = ClientSettings.Settings.GetValue("Height", size.Height, _section);

            location = new Point(currX, currY);
            size = new Size(width, height);

            // Screen.FromPoint picks the screen holding the saved corner, or the nearest one if
            // the corner lies off every screen.
            Screen scr = Screen.FromPoint(location);
            // Size is clamped first so that the position checks below can always fit the dialog.
            if (size.Width > scr.WorkingArea.Width)
            {
                size.Width = scr.WorkingArea.Width;
            }
            if (size.Height > scr.WorkingArea.Height)
            {
                size.Height = scr.WorkingArea.Height;
            }

            // For a working area from 0 to 1920 wide, a saved X of 1800 with a width of 400 is
            // moved to 1520.
            if (location.X + size.Width > scr.WorkingArea.Right)
                location.X = scr.WorkingArea.Right - size.Width;
            if (location.Y + size.Height > scr.WorkingArea.Bottom)
                location.Y = scr.WorkingArea.Bottom - size.Height;
            // A saved corner left of or above the working area, such as X = -50, is moved to the
            // working area's edge.
            if (location.Y < scr.WorkingArea.Top)
                location.Y = scr.WorkingArea.Top;
            if (location.X < scr.WorkingArea.Left)
                location.X = scr.WorkingArea.Left;

            this.Location = location;
            this.Size = size;
        }

        public void SaveSizeAndPosition()
        {
            if (string.IsNullOrEmpty(_section))
            {
                return;
            }

            if (CenterOwner || CenterScreen)
            {
                return;
            }

            Point location = this.Location;
            Size size = this.Size;
            
            ClientSettings.Settings.SetValue("LocationX", location.X, _section);
            ClientSettings.Settings.SetValue("LocationY", location.Y, _section);
            // Fixed-size dialogs store only their position, not their state or size.
            if (IsResizable)
            {
                ClientSettings.Settings.SetValue("State", this.State, _section);
                // Width and height are skipped while the dialog is maximized or minimized, so
                // those bounds do not overwrite the normal size.
                if (IsStateNormal)
                {
                    ClientSettings.Settings.SetValue("Width", size.Width, _section);
                    ClientSettings.Settings.SetValue("Height", size.Height, _section);
                }
            }
        }

        #endregion Methods 
    }
}
