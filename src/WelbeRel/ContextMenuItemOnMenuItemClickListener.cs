/*
 * Turns a context menu item click into a copy request on the text box, passing along the action
 * stored when the listener was built.
 */
using Android.Views;

namespace WelbeRel
{
    public class ContextMenuItemOnMenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
        CopySMS action;
        AdvancedTextBox textBox;

        public ContextMenuItemOnMenuItemClickListener(CopySMS _action, AdvancedTextBox _textBox)
        {
            action = _action;
            textBox = _textBox;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            textBox.RiseContextMenuCopy(action);
            // Returning true tells Android the click is handled.
            return true;
        }
    }
}
