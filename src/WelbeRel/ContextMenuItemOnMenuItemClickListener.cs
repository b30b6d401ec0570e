using Android.Views;

namespace WelbeRel
{
    /// <summary>
    /// Subclasses Java.Lang.Object so Android can call it as a Java listener; it forwards the menu
    /// click to the stored text box.
    /// </summary>
    public class ContextMenuItemOnMenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
        CopySMS terte;
        AdvancedTextBox m;

        public ContextMenuItemOnMenuItemClickListener(CopySMS tre, AdvancedTextBox _m)
        {
            terte = tre;
            m = _m;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            m.RiseContextMenuCopy(terte);
            // Returning true marks the click as consumed.
            return true;
        }
    }
}
