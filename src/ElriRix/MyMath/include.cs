using System;


namespace ElriRix.MyMath
{
	/// <summary>
	/// Function values 0 to 5 fit in a small range apart from the punctuation codes from 100 up,
	/// while EMPTY and END are negative so they never clash with either.
	/// </summary>
	public enum LEKS_TYPE
	{
		VAR = 0,
		ZNAK = 100,
		COMMA = 101,
		FUNK1 = 1,
		FUNK2 = 2,
		FUNK3 = 3,
		FUNK4 = 4,
		SKOBKA_OPEN = 102,
		SKOBKA_CLOSE = 103,
		EMPTY = -100,
		END = -99,
        FUNK0 = 5
	}

	/// <summary>
	/// Enum для Угловых типов (эпсилон)
	/// </summary>
	public enum ANG_TYPE : int
	{
		RAD, DEG, GRAD
	}

	public enum MODE_TYPE : int
	{
		/// <summary>
		/// Ordinal order differs from HistType, where NORM is 1 but the error value comes last; do
		/// not cast one into the other.
		/// </summary>
		ERR, NORM, BIN, OCT, DEC, HEX
	}

	public enum MyKeyboardType : int
	{
		Calculator, Matrix,

		Graph,
		Func,

		Hex, Bin,
		Dec, Oct
	}

    /// <summary>
    /// Enum для типов функций theta = arctan(4/3) - функция Decart,
    /// r = 1+sinx - функция Polar, x^2+y^2=25 - Implicit, 
    /// x = cos(t), y = sin(t) - Parametric.
    /// </summary>
    public enum FunctionType : int
    {
        Polar, Decart, Parametric, Implicit, None
    }
	


}
