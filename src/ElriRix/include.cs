/*
 * Declares shared enums and delegates: number kinds, short or full printing, navigate versus edit
 * mode, matrix use types, and handler signatures for scroll and size-change events.
 */
using System;


namespace ElriRix
{
    /// <summary>
    /// Enum для типа числа.
    /// </summary>
    public enum NUM_TYPE
    {
        RATIONAL, IRRATIONAL, PI, EXP
    }

    public enum PrintType : int
    {
        Short, Full
    }

    public enum Mode : int
    {
        Navigate = 0, Edit = 1
    }

    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);
    public delegate void SizeChangedEventHandler(object sender,
        int w, int h);

    public enum MatrixType : int
    {
        Matrix,
        LinearEquation, LinearEquationResult, PolyEquation,
        ListAns
    }
    
}
