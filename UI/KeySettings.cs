/*
 * Stores a global hotkey as two strings, a modifier name and a key name, and turns them into a
 * Hotkey object. ToHotkey parses the key name against the Keys enum and maps the modifier name to
 * one of four flags.
 */
using System;
using System.Windows.Forms;

using UI.Utilities;

namespace UI
{
    public class KeySettings
    {
        /// <summary>
        /// Any object is kept through ToString, so passing Keys.Escape stores "Escape". A null
        /// argument leaves that field null.
        /// </summary>
        public KeySettings(object modifier, object key)
            : this()
        {
            if (modifier != null)
            {
                this.modifier = modifier.ToString();
            }

            if (key != null)
            {
                this.key = key.ToString();
            }
        }

        public KeySettings()
        { }

        public string Modifier
        {
            get { return this.modifier; }
            set { this.modifier = value; }
        }

        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// ToHotkey compares these exact, case-sensitive strings against Modifier.
        /// </summary>
        public const string EMPTY_MODIFIER = "";
        public const string ALT_MODIFIER = "Alt";
        public const string SHIFT_MODIFIER = "Shift";
        public const string CTRL_MODIFIER = "Control";
        public const string WIN_MODIFIER = "Win";

        /// <summary>
        /// Convert this instance of KeySettings to a global Hotkey
        /// </summary>
        /// <returns>Returns a global Hotkey</returns>
        public Hotkey ToHotkey()
        {
            // The case-insensitive parse throws if Key is null or names no Keys member, so stored
            // key text must match an enum name.
            Keys key = (Keys)Enum.Parse(typeof(Keys), this.Key, true);

            // Only one modifier can be set. An empty, null, lowercase or unknown modifier falls to
            // the default branch, which sets no modifier flags.
            switch (this.Modifier)
            {
                case SHIFT_MODIFIER: return new Hotkey(key, true, false, false, false);
                case CTRL_MODIFIER: return new Hotkey(key, false, true, false, false);
                case ALT_MODIFIER: return new Hotkey(key, false, false, true, false);
                case WIN_MODIFIER: return new Hotkey(key, false, false, false, true);
                default: return new Hotkey(key, false, false, false, false);
            }
        }

        private string modifier;
        private string key;
    }
}
