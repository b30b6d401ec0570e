/*
 * Defines the values passed to and from a native math engine: complex numbers whose parts are
 * stored as text, lists of them, matrices stored as lists of rows, and an error value, each tied
 * to a JSON converter. MyMathDll.Calculate serializes the variables, lists and matrices into one
 * string, using '|' between items and '%' between groups. _Calculate then passes that string, the
 * expression and the angle mode to the native library and reads the result text back from a
 * fixed-size buffer. Cmplx.real() and imag() turn the stored text into numbers; sorting, Abs and
 * Arg all go through them.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Newtonsoft.Json;
using WelbeRel;

namespace ElriRix
{
    /// <summary>
    /// Cells are indexed as CmplxMass[row][column]; rows and columns are cached by the constructors
    /// and are not updated if CmplxMass is later changed.
    /// </summary>
    [JsonConverter(typeof(MtrxConverter))]
    public class Mtrx : Mth
    {
        public List<List<Cmplx>> CmplxMass;
        public int rows, columns;

        public Mtrx()
        {
           
        }
        /// <summary>
        /// Keeps the caller's list by reference rather than copying it, and takes the column count
        /// from the first row only. Null or empty input leaves CmplxMass null and both sizes 0, so
        /// IsEmpty reports true.
        /// </summary>
        public Mtrx(List<List<Cmplx>> matrix)
        {
            if (matrix != null)
            {
                if (matrix.Count > 0 && matrix[0].Count > 0)
                {
                    CmplxMass = matrix;
                    rows = matrix.Count;
                    columns = matrix[0].Count;
                }
            }
            
        }
        /// <summary>
        /// Builds a column vector, so a three-element list gives a 3×1 matrix with one element per
        /// row.
        /// </summary>
        public Mtrx(Lst list)
        {
            if (list != null)
            {
                if (list.length > 0)
                {
                    rows = list.length;
                    columns = 1;
                    CmplxMass = new List<List<Cmplx>>();
                    for (int i = 0; i < list.length; i++)
                    {
                        List<Cmplx> temp = new List<Cmplx>();
                        temp.Add(list.list[i]);
                        CmplxMass.Add(temp);
                    }
                }
            }
        }
        /// <summary>
        /// Fills every cell with a rational zero ("0/1"); zero or negative sizes produce an empty
        /// row list.
        /// </summary>
        public Mtrx(int _r, int _c)
        {
            CmplxMass = new List<List<Cmplx>>();
            rows = _r;
            columns = _c;
            for (int i = 0; i < rows; i++)
            {
                CmplxMass.Add(new List<Cmplx>());
                for (int j = 0; j < columns; j++)
                {
                    CmplxMass[i].Add(new Cmplx());
                }
            }
        }
        /// <summary>
        /// An index outside the stored rows or columns makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Cmplx matr(int r, int c)
        {
            return CmplxMass[r][c];
        }
        /// <summary>
        /// Returns a fixed word and ignores both arguments; IsFinite below likewise returns true
        /// without checking the cells.
        /// </summary>
        public override string ToString(int t, PrintType printType)
        {
            return "matrix";
        }
        public override bool IsFinite()
        {
            return true;
        }
        /// <summary>
        /// Relies on the cached sizes, not on the contents of CmplxMass.
        /// </summary>
        internal bool IsEmpty()
        {
            if (columns <= 0 || rows <= 0)
                return true;
            else
                return false;
        }

        public void SetItemValue(int __row, int __column, Cmplx a)
        {
            CmplxMass[__row][__column] = a;
        }

        /// <summary>
        /// Returns the transpose, so rows become columns: a 2×3 matrix gives 3 lists of 2 elements.
        /// The column count comes from the first row.
        /// </summary>
        public List<List<Cmplx>> For_JSON()
        {
            if (CmplxMass != null)
            {
                List<List<Cmplx>> res = new List<List<Cmplx>>();
                for (int j = 0; j < CmplxMass[0].Count; j++)
                {
                    res.Add(new List<Cmplx>());
                    for (int i = 0; i < CmplxMass.Count; i++)
                    {
                        res[j].Add(new Cmplx());
                    }
                }
                // res now holds one list per source column; each placeholder is replaced by
                // CmplxMass[j][i].
                for (int i = 0; i < res.Count; i++)
                {
                    for (int j = 0; j < res[0].Count; j++)
                    {
                        res[i][j] = CmplxMass[j][i];
                    }
                }
                return res;
            }
            else
                return null;
        }
        /// <summary>
        /// Uses the first row's length for every row and puts a fresh rational zero in each cell,
        /// so no cell instance is shared.
        /// </summary>
        public void SetZero()
        {
            for (int i = 0; i < CmplxMass.Count; i++)
            {
                for (int j = 0; j < CmplxMass[0].Count; j++)
                {
                    CmplxMass[i][j] = new Cmplx();
                }
            }
        }
    }


    [JsonConverter(typeof(ErrConverter))]
    public class Err : Mth
    {
        public string title;
        public string error;
        public Err(string t, string e)
        {
            title = t;
            error = e;
        }
        /// <summary>
        /// The one-argument form uses the fixed title "Error".
        /// </summary>
        public Err(string e)
        {
            title = "Error";
            error = e;
        }

        public override string ToString(int t, PrintType printType)
        {
            return "error";
        }
        public override bool IsFinite()
        {
            return true;
        }
    }

    [JsonConverter(typeof(LstConverter))]
    public class Lst : Mth
    {
        /// <summary>
        /// Computed from the backing list on each read, so it stays correct after Add or Clear.
        /// </summary>
        public int length
        {
            get { return list.Count; }
        }

        public List<Cmplx> list = new List<Cmplx>();
        public Lst()
        {

        }
        /// <summary>
        /// Copies the input, so later changes to the caller's list do not reach this instance.
        /// </summary>
        public Lst(List<Cmplx> temp)
        {
            list = new List<Cmplx>(temp.ToArray());
        }
        public Lst(Cmplx [] temp)
        {
            list = new List<Cmplx>(temp);
        }
        public override string ToString(int t, PrintType printType)
        {
            return "list";
        }
        public override bool IsFinite()
        {
            return true;
        }

        public void Add(Cmplx val)
        {
            list.Add(val);
        }
        public Cmplx this[int key]
        {
            get { return list[key]; }
            set { list[key] = value; }
        }

        public void Clear()
        {
            list.Clear();
        }

        public void SortAscendingOrder()
        {
            if (list == null || list.Count <= 0) return;
            // Orders by real part, then by imaginary part; elements equal in both compare as 0.
            list.Sort((x, y) => { if (x.real() > y.real()) return 1; else if (x.real() < y.real()) return -1; else { if (x.imag() > y.imag()) return 1; else if (x.imag() < y.imag()) return -1; else return 0; } });
        }
        /// <summary>
        /// Mirror of the ascending comparator; List.Sort is not stable, so elements equal in both
        /// parts may end in any order.
        /// </summary>
        public void SortDescendingOrder()
        {
            if (list == null || list.Count <= 0) return;
            list.Sort((x, y) => { if (x.real() < y.real()) return 1; else if (x.real() > y.real()) return -1; else { if (x.imag() < y.imag()) return 1; else if (x.imag() > y.imag()) return -1; else return 0; } });
        }

    }


    // Класс комплексного числа с двойной точностью
    [JsonConverter(typeof(CmplxConverter))]
    public class Cmplx : Mth
    {
        public string re { get; set; }        // Действительная часть комплексного числа
        public string im { get; set; }        // Мнимая часть комплексного числа
        
        /// <summary>
        /// Chooses how re and im are read: IRRATIONAL as decimal text, RATIONAL as
        /// "numerator/denominator", and PI as such a fraction multiplied by π.
        /// </summary>
        public NUM_TYPE type { get; set; }

        // Конструктор с аргументами – действительной и мнимой частями
        public Cmplx(double _re, double _im)
        {
            // Written in the invariant culture so that the invariant-culture parsing in real()
            // and imag() can read the text back.
            re = _re.ToString(System.Globalization.CultureInfo.InvariantCulture);
            im = _im.ToString(System.Globalization.CultureInfo.InvariantCulture);
            type = NUM_TYPE.IRRATIONAL;
        }
        /// <summary>
        /// The text is stored as given and is only checked when it is parsed by real(), imag(),
        /// IsFinite or ToString.
        /// </summary>
        public Cmplx(string _re, string _im, NUM_TYPE t)
        {
            re = _re;
            im = _im;
            type = t;
        }

        public Cmplx()
        {
            re = "0/1";
            im = "0/1";
            type = NUM_TYPE.RATIONAL;
        }
        /// <summary>
        /// Rational and π values count as finite without parsing. Decimal parts are parsed and only
        /// infinity is rejected, so NaN counts as finite.
        /// </summary>
        public override bool IsFinite()
        {
            if (type == NUM_TYPE.RATIONAL || type == NUM_TYPE.PI)
                return true;
            if (!double.IsInfinity(double.Parse(re, System.Globalization.CultureInfo.InvariantCulture)) && !double.IsInfinity(double.Parse(im, System.Globalization.CultureInfo.InvariantCulture)))
                return true;
            else
                return false;
        }
        /// <summary>
        /// For type PI with re "1/2" the result is π·0.5 ≈ 1.5708; a type outside the three cases
        /// gives NaN.
        /// </summary>
        public double real()
        {
            switch (type)
            {
                case NUM_TYPE.IRRATIONAL:
                    return double.Parse(re, System.Globalization.CultureInfo.InvariantCulture);
                case NUM_TYPE.RATIONAL:
                    return rational_to_double(re);
                case NUM_TYPE.PI:
                    return Math.PI * rational_to_double(re);
            }
            return double.NaN;
        }
        public double imag()
        {
            switch (type)
            {
                case NUM_TYPE.IRRATIONAL:
                    return double.Parse(im, System.Globalization.CultureInfo.InvariantCulture);
                case NUM_TYPE.RATIONAL:
                    return rational_to_double(im);
                case NUM_TYPE.PI:
                    return Math.PI * rational_to_double(im);
            }
            return double.NaN;
        }
        public string ToString(int i)
        {
            return ToString(i, PrintType.Full);
        }

        /// <summary>
        /// The printType argument is unused. Commas become dots, "E+0" loses its zero and E becomes
        /// ᴇ, so length 5 and value 12345678 give "1.2346E+07", then "1.2346ᴇ+7".
        /// </summary>
        public override string ToString(int len, PrintType t)
        {
            return ToString("G"+len).Replace(",", ".").Replace("E+0", "E+").Replace("E", "ᴇ");
        }
        public string ToString(string str)
        {
            double re_, im_;
            // Parts are read and written in the invariant culture, as the engine and the
            // calculator's own input use them.
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            // Non-decimal values must be "numerator/denominator" text in both parts.
            if (type != NUM_TYPE.IRRATIONAL)
            {
                // Only OverflowException is caught, and it turns into the literal text
                // "OverflowException" instead of a number.
                try
                {
                    // The numerator is the text before the '/' and the denominator the text after
                    // it, so "3/4" gives 0.75.
                    double numerator = double.Parse(re.Substring(0, re.IndexOf("/")), invariant);
                    double denominator = double.Parse(re.Substring(re.IndexOf("/") + 1, re.Length - re.IndexOf("/") - 1), invariant);
                    double numerator2 = double.Parse(im.Substring(0, im.IndexOf("/")), invariant);
                    double denominator2 = double.Parse(im.Substring(im.IndexOf("/") + 1, im.Length - im.IndexOf("/") - 1), invariant);
                    re_ = numerator / denominator;
                    im_ = numerator2 / denominator2;
                    if(type == NUM_TYPE.PI)
                    {
                        re_ = re_ * Math.PI;
                        im_ = im_ * Math.PI;
                    }
                }
                catch (OverflowException)
                {
                    return "OverflowException";
                }
            }
            else
            {
                re_ = double.Parse(re, System.Globalization.CultureInfo.InvariantCulture);
                im_ = double.Parse(im, System.Globalization.CultureInfo.InvariantCulture);
            }
            // When both parts are nonzero the result is "a+bĩ", with a unit coefficient left out:
            // 2 and 1 give "2+ĩ". A negative imaginary part supplies its own minus sign, so 2 and
            // −3 give "2-3ĩ".
            if (re_ != 0 && im_ != 0)
            {
                if (im_ > 0)
                {
                    if (im_ == 1)
                        return re_.ToString(str, invariant) + "+ĩ";
                    else
                        return re_.ToString(str, invariant) + "+" + im_.ToString(str, invariant) + "ĩ";
                }
                else
                {
                    if (im_ == -1)
                        return re_.ToString(str, invariant) + "-ĩ";
                    else
                        return re_.ToString(str, invariant) + im_.ToString(str, invariant) + "ĩ";
                }
            }
            else
            {
                // With one part zero, only the other part is printed; both zero gives "0".
                if (re_ != 0)
                    return re_.ToString(str, invariant);
                else
                {
                    if (im_ == 0)
                        return "0";
                    else
                    if (im_ == 1)
                        return "ĩ";
                    else
                    if (im_ == -1)
                        return "-ĩ";
                    else
                        return im_.ToString(str, invariant) + "ĩ";
                }
            }
        }

        // Вычисление модуля комплексного числа
        public double Abs()
        {
            // The squares are summed directly, so very large parts can overflow to infinity.
            return Math.Sqrt(this.real() * this.real() + this.imag() * this.imag());
        }
        // Вычисление аргумента комплексного числа
        public double Arg()
        {
            // Atan2 gives an angle from −π to π; for example, 0−1ĩ gives −π/2.
            return Math.Atan2(this.imag(), this.real());
        }
    };





    public class MyMathDll
    {
        /// <summary>
        /// The native routine writes its result text into the buffer the caller provides. ang_mode
        /// is 1 for radians, 2 for degrees and 3 for grads, as chosen in _Calculate.
        /// </summary>
        [DllImport("libMathUtils.so")]
        static extern void MyMathCalculate(string equ, string vars, System.IntPtr ptr, int ang_mode);
        

        static string _Calculate(string equ, string vars)
        {
            // The 10000-byte unmanaged buffer is freed right after the result has been copied into
            // a managed string.
            System.IntPtr retStrPtr = Marshal.AllocCoTaskMem(10000);
            // Falls back to 1, as for radians, when the angle setting matches none of the cases.
            int ang_mode = 1;
            switch (App.Store.Settings.angle)
            {
                case AngleType.Rad: ang_mode = 1; break;
                case AngleType.Deg: ang_mode = 2; break;
                case AngleType.Grad: ang_mode = 3; break;
            }
            
            // Must finish before PtrToStringAuto reads the buffer, which is read up to the first
            // null character.
            MyMathCalculate(equ, vars, retStrPtr, ang_mode);
            String str = Marshal.PtrToStringAuto(retStrPtr);
            Marshal.FreeCoTaskMem(retStrPtr);
            return str;
        }
        /// <summary>
        /// Builds five groups in a fixed order (VARS, LISTS, MATRS, LL, MM), always joined by four
        /// '%' even when groups are empty. One variable and nothing else gives its JSON followed by
        /// "%%%%".
        /// </summary>
        public static string Calculate(string str, List<Cmplx> VARS, List<Lst> LISTS, List<Mtrx> MATRS, Lst [] LL, Mtrx [] MM)
        {
            string VARS_str = "";
            for (int i = 0; i < VARS.Count; i++)
            {
                VARS_str += JsonConvert.SerializeObject(VARS[i]);
                if (i < VARS.Count - 1)
                    VARS_str += '|';
            }
            VARS_str += '%';
            for (int i = 0; i < LISTS.Count; i++)
            {
                // Quotes are escaped first, then every '{' and '}' is wrapped in quotes, so each
                // element becomes a quoted string. [{"x":1}] becomes ["{\"x\":1}"]; reversing the
                // steps would also escape the added quotes.
                VARS_str += JsonConvert.SerializeObject(LISTS[i].list).Replace("\"", "\\\"").Replace("{", "\"{").Replace("}", "}\"");
                if (i < LISTS.Count - 1)
                    VARS_str += '|';
            }
            VARS_str += '%';
            for (int i = 0; i < MATRS.Count; i++)
            {
                // Uses the same encoding as lists, applied to the nested row arrays of CmplxMass.
                VARS_str += JsonConvert.SerializeObject(MATRS[i].CmplxMass).Replace("\"", "\\\"").Replace("{", "\"{").Replace("}", "}\"");
                if (i < MATRS.Count - 1)
                    VARS_str += '|';
            }

            VARS_str += '%';

            // The LL and MM arrays form the fourth and fifth groups and are encoded exactly like
            // LISTS and MATRS.
            for (int i = 0; i < LL.Length; i++)
            {                
                VARS_str += JsonConvert.SerializeObject(LL[i].list).Replace("\"", "\\\"").Replace("{", "\"{").Replace("}", "}\"");
                if (i < LL.Length - 1)
                    VARS_str += '|';
            }
            VARS_str += '%';
            for (int i = 0; i < MM.Length; i++)
            {
                VARS_str += JsonConvert.SerializeObject(MM[i].CmplxMass).Replace("\"", "\\\"").Replace("{", "\"{").Replace("}", "}\"");
                if (i < MM.Length - 1)
                    VARS_str += '|';
            }

            return _Calculate(str, VARS_str);
        }
    }
}
