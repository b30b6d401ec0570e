/*
 * Carries a text, an InputType and a color category for a button press; the constructor works out
 * the category from the sending CalcButton's Name, and handlers read all three through the
 * getters.
 */
using System;

namespace WelbeRel
{
    public class MyEventArgs : EventArgs
    {
        InputType inputType;
        string Text;
        ButtonColorType ButtonType;
        public MyEventArgs(string text, InputType inputType, object sender = null)
        {
            // Functions is the default, kept when sender is null, is not a CalcButton, or has a
            // Name that matches none of the lists below.
            this.ButtonType = ButtonColorType.Functions;
            if (sender != null && sender is CalcButton)
            {
                CalcButton button = sender as CalcButton;
                // Two-character names such as "B7" count as digit buttons; "BT" is grouped with
                // them too.
                if ((button.Name[0] == 'B' && Char.IsDigit(button.Name[1]) && button.Name.Length == 2) || button.Name == "BT")
                    this.ButtonType = ButtonColorType.Numbers;
                else if (button.Name == "BRIGHT" || button.Name == "BLEFT" || button.Name == "BDOWN" || button.Name == "BUP")
                    this.ButtonType = ButtonColorType.Navigation;
                else if (button.Name == "BPLUS" || button.Name == "BMINUS" || button.Name == "BMULT" || button.Name == "BDEV" || button.Name == "BSTEP" || button.Name == "BDROB")
                    this.ButtonType = ButtonColorType.MathOperation;
                else if (button.Name == "BAC" || button.Name == "BDEL")
                    this.ButtonType = ButtonColorType.Delete;
                else if (button.Name == "B2CONJ" || button.Name == "B2RE" || button.Name == "B2IM" || button.Name == "B2ARG")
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
        /// Returns the InputType passed to the constructor, not the runtime type, because this
        /// method hides object.GetType.
        /// </summary>
        public InputType GetType()
        {
            return this.inputType;
        }
    }
}
