/*
 * Registers a system-wide key combination for a window and raises Pressed when that window's
 * WM_HOTKEY message carries this hotkey's id. Register takes a new id, registers it and adds the
 * instance as an application message filter. Unregister undoes both, and PreFilterMessage matches
 * incoming messages against the stored id. The stored window handle is the only registration
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UI.Utilities
{
    /// <summary>
    /// A global hotkey, registered with the system for a window; the window's WM_HOTKEY message with
    /// this hotkey's id raises Pressed.
    /// </summary>
    public class Hotkey : IMessageFilter
    {
        private const int WM_HOTKEY = 0x312;
        private const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_SHIFT = 0x4, MOD_WIN = 0x8;
        /// <summary>
        /// Ids cycle from 1 up to this value. With lastId at 0 the next id is 1, and with lastId at
        /// 0xBFFF the formula 0xBFFF % 0xBFFF + 1 wraps back to 1.
        /// </summary>
        private const int MAX_ID = 0xBFFF;

        /// <summary>
        /// This counter is shared by all instances, so registered hotkeys get different ids until
        /// the counter wraps.
        /// </summary>
        private static int lastId;

        [DllImport("user32", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private readonly Keys keyCode;
        private readonly bool shift, control, alt, windows;
        private int id;
        /// <summary>
        /// A non-zero value is what Registered tests; it is set only after RegisterHotKey succeeds.
        /// </summary>
        private IntPtr windowHandle = IntPtr.Zero;

        public event HandledEventHandler Pressed;

        public Hotkey(Keys keyCode, bool shift, bool control, bool alt, bool windows)
        {
            this.keyCode = keyCode;
            this.shift = shift;
            this.control = control;
            this.alt = alt;
            this.windows = windows;
        }

        public bool Registered
        {
            get { return windowHandle != IntPtr.Zero; }
        }

        /// <summary>
        /// Whether the key combination is free: it is registered and released again.
        /// </summary>
        public bool CanBeRegistered(Control windowControl)
        {
            // An already registered hotkey is reported as free without re-registering it.
            if (Registered)
                return true;
            if (!Register(windowControl))
                return false;
            // The trial registration is released at once, leaving the hotkey unregistered, but the
            // id counter has still advanced.
            Unregister();
            return true;
        }

        public bool Register(Control windowControl)
        {
            if (Registered)
                return true;
            id = lastId = lastId % MAX_ID + 1;
            if (!RegisterHotKey(windowControl.Handle, id, Modifiers, (uint)keyCode))
                return false;
            windowHandle = windowControl.Handle;
            // The filter lets PreFilterMessage see WM_HOTKEY before the message is dispatched to
            // the window.
            Application.AddMessageFilter(this);
            return true;
        }

        public void Unregister()
        {
            if (!Registered)
                return;
            // The result of UnregisterHotKey is not checked; the filter is removed and the handle
            // cleared either way.
            UnregisterHotKey(windowHandle, id);
            Application.RemoveMessageFilter(this);
            windowHandle = IntPtr.Zero;
        }

        public bool PreFilterMessage(ref Message message)
        {
            // Comparing WParam with id lets other hotkeys' messages pass through to the next
            // filter.
            if (message.Msg != WM_HOTKEY || !Registered || message.WParam.ToInt32() != id)
                return false;
            HandledEventArgs args = new HandledEventArgs(false);
            if (Pressed != null)
                Pressed(this, args);
            // Returning true stops the message from being dispatched further, so a handler decides
            // this through args.Handled.
            return args.Handled;
        }

        /// <summary>
        /// The id the hotkey is registered under, which a WM_HOTKEY message carries in WParam.
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        private uint Modifiers
        {
            get
            {
                // The flags are ORed together; for example control and alt give 0x2 | 0x1 = 0x3.
                return (alt ? MOD_ALT : 0) | (control ? MOD_CONTROL : 0) | (shift ? MOD_SHIFT : 0) | (windows ? MOD_WIN : 0);
            }
        }

        /// <summary>
        /// As the tray menu shows it, for example "Win+Escape".
        /// </summary>
        public override string ToString()
        {
            // Modifiers always appear in the order Ctrl, Alt, Shift, Win, whatever the
            // constructor's argument order, followed by the Keys name.
            var parts = new List<string>();
            if (control) parts.Add(KeySettings.CTRL_MODIFIER);
            if (alt) parts.Add(KeySettings.ALT_MODIFIER);
            if (shift) parts.Add(KeySettings.SHIFT_MODIFIER);
            if (windows) parts.Add(KeySettings.WIN_MODIFIER);
            parts.Add(keyCode.ToString());
            return String.Join("+", parts.ToArray());
        }
    }
}
