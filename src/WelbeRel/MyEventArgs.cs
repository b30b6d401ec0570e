using System;

namespace WelbeRel
{
    /// <summary>
    /// Event data for one key press: the key's text, its input kind, and the colour group worked
    /// out from the pressing CalcButton's Name.
    /// </summary>
    public class MyEventArgs : EventArgs
    {
        InputType inputType;
        string Text;
        ButtonColorType ButtonType;
        public MyEventArgs(string text, InputType inputType, object sender = null)
        {
            // Functions is the fallback group, kept when sender is null, is not a CalcButton, or
            // has a Name matched by none of the checks below.
            this.ButtonType = ButtonColorType.Functions;
            if (sender != null && sender is CalcButton)
            {
                CalcButton a = sender as CalcButton;
                // Name[1] is read before the length check, so a one-character Name throws
                // IndexOutOfRangeException; "B7" counts as a digit, "B10" does not.
                if ((a.Name[0] == 'B' && Char.IsDigit(a.Name[1]) && a.Name.Length == 2) || a.Name == "BT")
                    this.ButtonType = ButtonColorType.Numbers;
                else if (a.Name == "BRIGHT" || a.Name == "BLEFT" || a.Name == "BDOWN" || a.Name == "BUP")
                    this.ButtonType = ButtonColorType.Navigation;
                else if (a.Name == "BPLUS" || a.Name == "BMINUS" || a.Name == "BMULT" || a.Name == "BDEV" || a.Name == "BSTEP" || a.Name == "BDROB")
                    this.ButtonType = ButtonColorType.MathOperation;
                else if (a.Name == "BAC" || a.Name == "BDEL")
                    this.ButtonType = ButtonColorType.Delete;
                else if (a.Name == "B2CONJ" || a.Name == "B2RE" || a.Name == "B2IM" || a.Name == "B2ARG")
                    this.ButtonType = ButtonColorType.Complex;
            }
            this.Text = text;
            this.inputType = inputType;
        }
        public ButtonColorType GetButtonType() { return this.ButtonType; }

        public string GetText()
        {
            return this.Text;
        }
        /// <summary>
        /// This hides object.GetType(), so it is called only on a MyEventArgs-typed reference.
        /// </summary>
        public InputType GetType()
        {
            return this.inputType;
        }
    }
}
