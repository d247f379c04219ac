// Stand-in for the TheNextFlow native pop-ups plugin: an alert dialog stays pending in a public list
// until the host (a typed command) or a test presses one of its buttons with Press.
using System;
using System.Collections.Generic;

namespace TheNextFlow.UnityPlugins
{
    public static class MobileNativePopups
    {
        public class Dialog
        {
            public string title;
            public string message;
            /// <summary>Button labels: 0 is the OK button, 1 the cancel button if there is one.</summary>
            public string[] buttons;
            internal Action[] actions;
        }

        /// <summary>Dialogs not answered yet, oldest first.</summary>
        public static List<Dialog> Pending = new List<Dialog>();

        public static void OpenAlertDialog(string title, string message, string ok, Action onOk)
        {
            Pending.Add(new Dialog { title = title, message = message, buttons = new[] { ok }, actions = new[] { onOk } });
        }

        public static void OpenAlertDialog(string title, string message, string ok, string cancel, Action onOk, Action onCancel)
        {
            Pending.Add(new Dialog { title = title, message = message, buttons = new[] { ok, cancel }, actions = new[] { onOk, onCancel } });
        }

        /// <summary>
        /// Presses a button (0 = OK, 1 = cancel) of the oldest pending dialog, which closes it and
        /// runs that button's action.
        /// </summary>
        public static void Press(int button)
        {
            if (Pending.Count == 0)
            {
                throw new InvalidOperationException("No dialog is open.");
            }
            Dialog dialog = Pending[0];
            if (button < 0 || button >= dialog.buttons.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(button), "The dialog \"" + dialog.title + "\" has " + dialog.buttons.Length + " button(s).");
            }
            Pending.RemoveAt(0);
            dialog.actions[button]?.Invoke();
        }
    }
}
