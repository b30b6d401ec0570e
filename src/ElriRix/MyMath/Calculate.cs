/*
 * Checks and evaluates calculator input text. Calc splits the input into statements and strips
 * assignment suffixes such as "➜A" or "➜Mat(A)[1,2]". It replaces matrix and list literals and
 * element references with names or values, then passes the text through ForMinus, which expands
 * stored functions, unit prefixes, exponents, implicit multiplication, signs and factorials. Test
 * then has CreateStek turn the text into the shared STEK token list, and StekTest reduces that
 * list to a single operand. Only when that check passes does CookForC rewrite the text for
 * MyMathDll.Calculate, whose result is stored into the variables, lists or matrices in
 * App.Store.Data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.App;
using WelbeRel;

namespace ElriRix.MyMath
{
    public class Calculate
    {
        /// <summary>
        /// Separators CreateStek splits on, so the first piece of each split is the text before the
        /// next operator, comma or bracket; that piece is then tried as a number, a function name
        /// or another token. '!' is not a separator, so it stays inside a piece.
        /// </summary>
        public static char[] str_oper = { ',', '+', '-', '×', '/', '^', '(', ')' };

        /// <summary>
        /// Names CreateStek accepts as one-argument calls when '(' follows directly. Multi-argument
        /// names such as "log" or "cheb" are listed here too, but CreateStek checks funk2 and funk3
        /// first, so they become two- or three-argument tokens. "rand" is one-argument here, and
        /// ForMinus rewrites "rand()" to "rand(0)" so that it fits that shape.
        /// </summary>
        public static string[] funk = {
            "sin", "cos", "tan", "ln", "lg", "sh", "ch", "th", "exp",
            "acos", "asin", "atan", "int", "frac", "abs", "ai", "bi",
            "daw", "si", "ci", "shi", "chi", "Γ", "sf", "cf"
            , "psi", "ei", "li", "erf", "log", "β", "jb", "yb", "kb", "ib", "cheb", "hi", "lag", "leg",
            "√", "factor", "re", "im", "conj", "arg", "nPr", "nCr", "trn", "det", "inv", "cot", "acot", "ash", "ach",
            "ath", "sign", "θ", "sec", "asec", "sech", "csc", "acsc", "csch", "asech", "acsch", "cn", "dn", "sn", "ke", "ee", "per", "tr",
            "norm", "rank", "eigVc", "eigVl", "diag", "LU", "QR", "dim", "sortA", "sortD", "min", "max", "Σ", "Π", "mean", "med", "rows",
            "cols", "std", "var", "Q1", "Q3", "rand", "mod", "sqrt"
        };

        // три переменные
        public static string[] funk3 = { "cheb" };

        // нет переменных
        public static string[] funk0 = { "rand" };

        // две переменные
        public static string[] funk2 = {
            "log", "β", "jb", "yb", "kb", "ib", "hi", "lag", "leg", "nPr", "nCr",
            "sn", "cn", "dn", "LU", "QR", "mod"
        };

        public static string[] vars = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U",
                                        "V", "W", "X", "Y", "Z", "MatA", "MatB", "MatC", "MatD", "MatE", "MatF", "MatG", "MatH",
                                        "MatI", "MatJ", "MatK", "MatL", "MatM", "MatN", "MatO", "MatP", "MatQ", "MatR", "MatS",
                                        "MatT", "MatU", "MatV", "MatW", "MatX", "MatY", "MatZ" };


        public static List<string> funk_sort;

        public static boolWithError recurse;

        #region static members

        /// <summary>
        /// Token list shared by CreateStek, StekTest and steklen. CreateStek replaces it with a new
        /// list on every call and StekTest shrinks it in place, so steklen only reports on the most
        /// recent Test.
        /// </summary>
        private static List<LEKS_TYPE> STEK;

        /// <param name="str"> анализируемое значение </param>
        /// <param name="flag"> флаги : 0 - параметрическая функция
        ///                            ,1 - явно заданная , 2 - оперативная память для ключей </param>
        /// <returns>/// Возвращает true, если строка верна, false - если неверна </returns>
        public static bool Test(string str, int flag, FunctionType t, HistType type)
        {
            // An empty string is rejected here because StekTest reads STEK[0] after reducing, and
            // empty input would leave no tokens. Otherwise the flag decides which free variables
            // count as operands: any value but 2 admits 'x', and 1 also admits 'y'. The
            // FunctionType picks the axis symbols, and the HistType picks decimal or hexadecimal
            // numbers.
            if (str == "")
            {
                return false;
            }
            return StekTest(str, flag, t, type);
        }

        /// <summary>
        /// Reports the current token count; StekTest calls it on every loop pass, so the bound
        /// follows the list as reductions shrink it.
        /// </summary>
        public static int steklen()
        {
            return STEK.Count;
        }

        /// <summary>
        /// Turns the expression into LEKS_TYPE tokens in STEK, consuming equ from the front one
        /// token per pass, and returns false at the first piece that matches nothing. Operands of
        /// every kind (numbers, constants, variables, matrix and list names) become VAR. A function
        /// name becomes one FUNK1, FUNK2 or FUNK3 token that also swallows its '(', so "log(8,2)"
        /// gives FUNK2 VAR COMMA VAR SKOBKA_CLOSE. The checks run in a fixed order and the first
        /// match wins.
        /// </summary>
        private static bool CreateStek(string equ, int flag, FunctionType _FunctionType, HistType type)
        {

            STEK = new List<LEKS_TYPE>();
            int count = 0;
            while (equ.Length != 0)
            {
                // проверка на знак арфиметического действия
                if (IsZnak2(equ))
                {
                    STEK.Add(LEKS_TYPE.ZNAK);
                    count++;
                    equ = equ.Substring(1);
                    continue;
                }
                // проверка на запятую
                if (equ[0] == ',')
                {
                    STEK.Add(LEKS_TYPE.COMMA);
                    count++;
                    equ = equ.Substring(1);
                    continue;
                }
                // проверка на "("
                if (equ[0] == '(')
                {
                    STEK.Add(LEKS_TYPE.SKOBKA_OPEN);
                    count++;
                    equ = equ.Substring(1);
                    continue;
                }
                //проверка на ")"
                if (equ[0] == ')')
                {
                    STEK.Add(LEKS_TYPE.SKOBKA_CLOSE);
                    count++;
                    equ = equ.Substring(1);
                    continue;
                }
                // Example: "sin(2)" gives the piece "sin", and "2.5+x" gives "2.5". The checks
                // below compare whole names against this piece, so the text "sin(" never matches
                // the shorter name "si".
                string[] clear = equ.Split(str_oper);
                // Outside NORM mode the only operands accepted are integers parsed as hexadecimal
                // and "ans"; functions, constants and variables all make the check fail. Letters
                // A–F read as digits here, so "1F" is consumed as one VAR of two characters.
                if (type != HistType.NORM)
                {
                    int res;
                    if (int.TryParse(clear[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out res))
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(clear[0].Length);
                        continue;
                    }
                    // "ans" is tried after the hexadecimal parse, which cannot succeed on it
                    // because 'n' and 's' are not hex digits.
                    if (clear[0] == "ans")
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(3);
                        continue;
                    }
                    return false;
                }
                //проверка на число
                double number;
                // NumberStyles.Any with the invariant culture accepts pieces such as "2.5" or
                // "1e3". Because the piece ends at the next separator, a '+' or '-' is never part
                // of it and is always read as an operator.
                if (double.TryParse(clear[0], NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    STEK.Add(LEKS_TYPE.VAR);
                    count++;
                    equ = equ.Substring(clear[0].Length);
                    continue;
                }

                // The "ĩ" symbol is a single operand; CookForC later rewrites it to "ii" for the
                // native call.
                if (clear[0] == "ĩ")
                {
                    STEK.Add(LEKS_TYPE.VAR);
                    count++;
                    equ = equ.Substring(clear[0].Length);
                    continue;
                }


                // Two- and three-argument names are tried before funk, because funk also lists
                // them and would otherwise classify them as FUNK1. A name that matches but is not
                // followed directly by '(' fails the whole check, since a bare function name is
                // never an operand.
                bool isfunc = false;
                for (int i = 0; i < funk2.Length; i++)
                {
                    if (clear[0] == funk2[i])
                    {
                        // Guards the index read below: a name at the very end of the text has no
                        // room for its bracket.
                        if (equ.Length <= funk2[i].Length)
                        {
                            return false;
                        }
                        if (equ[funk2[i].Length] == '(')
                        {
                            STEK.Add(LEKS_TYPE.FUNK2);
                            count++;
                            // Consumes the name and its '(' together; the matching ')' stays a
                            // separate SKOBKA_CLOSE token for StekTest to pair up.
                            equ = equ.Substring(funk2[i].Length + 1);
                            isfunc = true;
                            break;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (isfunc) continue;


                for (int i = 0; i < funk3.Length; i++)
                {
                    if (clear[0] == funk3[i])
                    {
                        if (equ.Length <= funk3[i].Length)
                        {
                            return false;
                        }
                        if (equ[funk3[i].Length] == '(')
                        {
                            STEK.Add(LEKS_TYPE.FUNK3);
                            count++;
                            equ = equ.Substring(funk3[i].Length + 1);
                            isfunc = true;
                            break;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (isfunc) continue;

                //проверка на функции
                for (int i = 0; i < funk.Length; i++)
                {
                    if (clear[0] == funk[i])
                    {
                        if (equ.Length <= funk[i].Length)
                        {
                            return false;
                        }
                        if (equ[funk[i].Length] == '(')
                        {
                            STEK.Add(LEKS_TYPE.FUNK1);
                            count++;
                            equ = equ.Substring(funk[i].Length + 1);
                            isfunc = true;
                            break;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (isfunc)
                    continue;

                //проверка на переменные 
                if (equ[0] == 'x' && flag != 2)  /*x*/
                {
                    STEK.Add(LEKS_TYPE.VAR);
                    count++;
                    equ = equ.Substring(1);
                    continue;
                }
                bool isVar = false;
                // Single-letter variables. 'M' and 'L' get their own branches because they can
                // start "Mat..." and "List..." names. A leading 'M' is a one-letter variable
                // unless the text starts with "Mat" and is longer than three characters; 'L' is
                // treated likewise with "List" and four. Those branches test equ[0] directly, so
                // they decide on the first pass of the loop, whatever entry is being compared.
                for (int i = 0; i < App.VARS_NAMES.Length; i++) // at first vars like "A, B, C"
                {
                    if (equ[0] == App.VARS_NAMES[i] && equ[0] != 'M' && equ[0] != 'L')
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(1);
                        isVar = true;
                        break;
                    }
                    else if (equ[0] == 'M')
                    {
                        if (equ.Length > 3)
                        {
                            if (equ.Substring(0, 3) != "Mat")
                            {
                                STEK.Add(LEKS_TYPE.VAR);
                                count++;
                                equ = equ.Substring(1);
                                isVar = true;
                                break;
                            }
                        }
                        else
                        {
                            STEK.Add(LEKS_TYPE.VAR);
                            count++;
                            equ = equ.Substring(1);
                            isVar = true;
                            break;
                        }
                    }
                    else if (equ[0] == 'L')
                    {
                        if (equ.Length > 4)
                        {
                            if (equ.Substring(0, 4) != "List")
                            {
                                STEK.Add(LEKS_TYPE.VAR);
                                count++;
                                equ = equ.Substring(1);
                                isVar = true;
                                break;
                            }
                        }
                        else
                        {
                            STEK.Add(LEKS_TYPE.VAR);
                            count++;
                            equ = equ.Substring(1);
                            isVar = true;
                            break;
                        }
                    }
                }

                // Reached when no single letter matched. Each branch below consumes a longer or
                // special operand and continues the outer loop.
                if (!isVar)
                {
                    if (equ[0] == '\u03c0')        // char of pi
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(1);
                        continue;
                    }
                    // Axis symbols are operands only for the matching FunctionType: 'Ч' for Decart
                    // and Implicit, 'φ' for Polar, 'Ж' for Parametric and 'Щ' for Implicit. With
                    // FunctionType.None, which Calc passes, none of them is accepted.
                    if ((equ[0] == 'Ч'
                        && (_FunctionType == FunctionType.Decart
                            || _FunctionType == FunctionType.Implicit))
                        || (equ[0] == 'φ' && _FunctionType == FunctionType.Polar)
                        || (equ[0] == 'Ж' && _FunctionType == FunctionType.Parametric)
                        || (equ[0] == 'Щ' && _FunctionType == FunctionType.Implicit))
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(1);
                        continue;
                    }
                    // A lone 'e' is an operand. Function names starting with 'e', such as "exp" or
                    // "erf", were already consumed above as whole pieces followed by '('.
                    if (equ[0] == 'e')
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(1);
                        continue;
                    }
                    // Here "ans" is checked as a prefix rather than a whole piece, so exactly
                    // three characters are consumed and any text after them is left for the next
                    // pass.
                    if (equ.StartsWith("ans"))
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(3);
                        continue;
                    }
                    // Matrix names produced by Calc: "MatA" (four characters) for a stored matrix
                    // and "Mat_Ans" (seven) for the answer matrix. "MatrA" (five) below names the
                    // nth matrix literal. "Mat" plus an entry is tried before "Matr" plus an
                    // entry.
                    if (equ.Length >= 4)
                    {
                        var isMat = false;
                        for (int i = 0; i < App.VARS_NAMES.Length; i++) // then vars like "MatA, MatB, MatC, MatAns.."
                        {

                            // A match consumes exactly "Mat" plus one character, four in all.
                            if (equ.StartsWith("Mat" + App.VARS_NAMES[i]))
                            {
                                STEK.Add(LEKS_TYPE.VAR);
                                count++;
                                equ = equ.Substring(4);
                                isMat = true;
                                break;
                            }
                        }
                        if (isMat)
                            continue;
                        if (equ.StartsWith("Mat_Ans"))
                        {
                            STEK.Add(LEKS_TYPE.VAR);
                            count++;
                            equ = equ.Substring(7);
                            continue;
                        }
                    }
                    if (equ.Length >= 5)
                    {
                        var isMat = false;
                        for (int i = 0; i < App.VARS_NAMES.Length; i++) // then vars like "MatrA, MatrB, MatrC.."
                        {

                            if (equ.StartsWith("Matr" + App.VARS_NAMES[i]))
                            {
                                STEK.Add(LEKS_TYPE.VAR);
                                count++;
                                equ = equ.Substring(5);
                                isMat = true;
                                break;
                            }
                        }
                        if (isMat)
                            continue;
                    }
                    // List names follow the same scheme: "ListA" and "List_Ans" come from List(A)
                    // and List(ans), and "ListrA" below names the nth list literal.
                    if (equ.Length >= 5)
                    {
                        bool isList = false;
                        for (int i = 0; i < App.VARS_NAMES.Length; i++) // then vars like "listA, listB, listC, listAns.."
                        {

                            if (equ.StartsWith("List" + App.VARS_NAMES[i]))
                            {
                                STEK.Add(LEKS_TYPE.VAR);
                                count++;
                                equ = equ.Substring(5);
                                isList = true;
                                break;
                            }
                        }
                        if (isList)
                            continue;
                        if (equ.StartsWith("List_Ans"))
                        {
                            STEK.Add(LEKS_TYPE.VAR);
                            count++;
                            equ = equ.Substring(8);
                            continue;
                        }
                    }
                    if (equ.Length >= 6)
                    {
                        bool isList = false;
                        for (int i = 0; i < App.VARS_NAMES.Length; i++) // then vars like "ListrA, ListrB, ListrC.."
                        {

                            if (equ.StartsWith("Listr" + App.VARS_NAMES[i]))
                            {
                                STEK.Add(LEKS_TYPE.VAR);
                                count++;
                                equ = equ.Substring(6);
                                isList = true;
                                break;
                            }
                        }
                        if (isList)
                            continue;
                    }
                    // 'y' is an operand only for flag 1.
                    if (flag == 1 && equ[0] == 'y')
                    {
                        STEK.Add(LEKS_TYPE.VAR);
                        count++;
                        equ = equ.Substring(1);
                        continue;
                    }
                }
                // Every successful branch above ends in continue, so reaching here without isVar
                // means the piece matched no token, and the whole expression is rejected.
                if (!isVar)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when the first character is one of "+", "-", "/", "×" or "^". The caller's loop
        /// guarantees equ is not empty. Plain '*' is not listed: the checks expect "×", and
        /// CookForC converts it only afterwards.
        /// </summary>
        private static bool IsZnak2(string equ)
        {
            string Znak = "+-/×^";
            for (int i = 0; i < Znak.Length; i++)
            {
                if (equ[0] == Znak[i])
                    return true;
            }
            return false;
        }

        // Алгоритм проверки
        private static bool StekTest(string equ, int flag, FunctionType _FunctionType, HistType type)
        {
            // Validates structure by repeated reduction: each pattern below collapses into a
            // single VAR, and the scan restarts from the front (i = -1, then i++ gives 0).
            // Operator precedence is ignored because only the shape is checked. Example:
            // "sin(2)+3" gives FUNK1 VAR ) ZNAK VAR, which reduces to VAR ZNAK VAR and then to
            // VAR, so it passes.
            if (!CreateStek(equ, flag, _FunctionType, type))
                return false;
            int i = -1;
            // The loop ends when a full pass from the front finds no pattern: once i reaches the
            // end every Count > i + n guard fails, and i then equals Count.
            while (i < steklen())
            {
                i++;
                // No pattern takes a ZNAK at the front, so a leading sign as in "-2" cannot
                // reduce. ForMinus rewrites such signs into "(0-1)×" form before this check.
                if (STEK.Count > i + 2 && STEK[i] == LEKS_TYPE.VAR && STEK[i + 1] == LEKS_TYPE.ZNAK && STEK[i + 2] == LEKS_TYPE.VAR)
                {
                    STEK[i] = LEKS_TYPE.VAR;
                    STEK.RemoveRange(i + 1, 2);
                    i = -1;
                    continue;
                }
                if (STEK.Count > i + 2 && STEK[i] == LEKS_TYPE.SKOBKA_OPEN && STEK[i + 1] == LEKS_TYPE.VAR && STEK[i + 2] == LEKS_TYPE.SKOBKA_CLOSE)
                {
                    STEK[i] = LEKS_TYPE.VAR;
                    STEK.RemoveRange(i + 1, 2);
                    i = -1;
                    continue;
                }
                if (STEK.Count > i + 2 && STEK[i] == LEKS_TYPE.FUNK1 && STEK[i + 1] == LEKS_TYPE.VAR && STEK[i + 2] == LEKS_TYPE.SKOBKA_CLOSE)
                {
                    STEK[i] = LEKS_TYPE.VAR;
                    STEK.RemoveRange(i + 1, 2);
                    i = -1;
                    continue;
                }

                if (STEK.Count > i + 4 && STEK[i] == LEKS_TYPE.FUNK2 && STEK[i + 1] == LEKS_TYPE.VAR && STEK[i + 2] == LEKS_TYPE.COMMA && STEK[i + 3] == LEKS_TYPE.VAR && STEK[i + 4] == LEKS_TYPE.SKOBKA_CLOSE)
                {
                    STEK[i] = LEKS_TYPE.VAR;
                    STEK.RemoveRange(i + 1, 4);
                    i = -1;
                    continue;
                }
                if (STEK.Count > i + 6 && STEK[i] == LEKS_TYPE.FUNK3 && STEK[i + 1] == LEKS_TYPE.VAR && STEK[i + 2] == LEKS_TYPE.COMMA && STEK[i + 3] == LEKS_TYPE.VAR && STEK[i + 4] == LEKS_TYPE.COMMA && STEK[i + 5] == LEKS_TYPE.VAR && STEK[i + 6] == LEKS_TYPE.SKOBKA_CLOSE)
                {
                    STEK[i] = LEKS_TYPE.VAR;
                    STEK.RemoveRange(i + 1, 6);
                    i = -1;
                    continue;
                }
                if (STEK.Count > i + 8 && STEK[i] == LEKS_TYPE.FUNK4 && STEK[i + 1] == LEKS_TYPE.VAR && STEK[i + 2] == LEKS_TYPE.COMMA && STEK[i + 3] == LEKS_TYPE.VAR && STEK[i + 4] == LEKS_TYPE.COMMA && STEK[i + 5] == LEKS_TYPE.VAR && STEK[i + 6] == LEKS_TYPE.COMMA && STEK[i + 7] == LEKS_TYPE.VAR && STEK[i + 8] == LEKS_TYPE.SKOBKA_CLOSE)
                {
                    STEK[i] = LEKS_TYPE.VAR;
                    STEK.RemoveRange(i + 1, 8);
                    i = -1;
                    continue;
                }
            }
            // Valid only when exactly one operand remains. "2+" leaves VAR ZNAK and fails, and
            // "(2)(3)" leaves two VARs and fails unless ForMinus has put a "×" between them.
            return (STEK[0] == LEKS_TYPE.VAR && STEK.Count == 1);
        }



        /// <summary>
        /// Counts non-overlapping matches that do not follow a lowercase letter, so a name inside a
        /// longer one ("hi" in "chi") is not counted. For example, countOccurences("ab", "abxab") is 2.
        /// </summary>
        private static int countOccurences(string needle, string haystack)
        {
            return Regex.Matches(haystack, "(?<![a-z])" + Regex.Escape(needle)).Count;
        }

        /// <summary>
        /// Rewrites calculator text into the form Test and the native calculator accept, writing it
        /// to equsys. The steps run in this order: the rand() check, stored-function expansion,
        /// unit prefixes, ᴇ exponents, implicit "×", unary signs, factorials, adjacent capitals and
        /// "ĩ". A false result carries a title and message only for an unknown stored function. A
        /// true result can still leave text that Test rejects.
        /// </summary>
        public static boolWithError ForMinus(MyKeyboardType t, string equ, out string equsys)
        {
            if (equ.Length == 0)
            {
                equsys = "";
                return new boolWithError(true);
            }
            // Counts by length difference: "rand()+rand()" has 13 characters and 1 after removing
            // "rand()", so 12 / 6 = 2 calls. If any "rand" is not written as "rand()", the two
            // counts differ and equsys is cleared, which Test then rejects as empty.
            int randCount = (equ.Length - equ.Replace("rand", "").Length) / ("rand").Length;
            int randCallCount = (equ.Length - equ.Replace("rand()", "").Length) / ("rand()").Length;
            if (randCount != randCallCount)
            {
                equsys = "";
                return new boolWithError(true);
            }
            // The argument 0 gives rand the one-argument shape FUNK1 VAR ) that StekTest can
            // reduce.
            equsys = equ.Replace("rand()", "rand(0)");
            // Stored functions written "Ф<n>(...)" are expanded except on the Func keyboard. Each
            // pass replaces one call by the stored text, with every "Ч" changed to the bracketed
            // argument. The loop repeats while any "Ф" remains, so calls inside a stored function
            // are expanded as well. Example: with functions[0] = "Ч^2", "Ф1(3)+1" becomes
            // "((3)^2)+1".
            if (t != MyKeyboardType.Func)
            {
                while (equsys.Contains("Ф"))
                {
                    int index;
                    if ((index = equsys.IndexOf("Ф")) >= 0)
                    {
                        int extra;
                        // extra is the offset of the first '(' after "Ф", and the text between
                        // them is the function number, so "Ф1(3)" gives extra 2 and num "1". With
                        // no '(' the offset is -1, and the method returns without expanding.
                        if ((extra = equsys.Substring(equsys.IndexOf("Ф")).IndexOf("(")) >= 1)
                        {
                            string num = equsys.Substring(equsys.IndexOf("Ф")).Substring(1, equsys.Substring(equsys.IndexOf("Ф")).IndexOf("(") - 1);
                            int funcNumber;
                            // The number is 1-based and must name a non-empty slot below
                            // functions_count. Otherwise the error message is the nof string with
                            // %NUMBER% replaced by "f" and the number.
                            if (int.TryParse(num, out funcNumber) && funcNumber > 0
                                                              && funcNumber - 1 < App.Store.Data.functions_count
                                                              && App.Store.Data.functions[funcNumber - 1] != "")
                            {
                                int openBrackets = 0;
                                int current;
                                bool inBounds = false;
                                // Finds the ')' that closes the call by tracking nesting depth
                                // from just after its '('; brackets inside the argument raise and
                                // lower openBrackets. Without a closing bracket the method returns
                                // with equsys still holding the unexpanded call.
                                for (current = index + extra + 1; current < equsys.Length; current++)
                                {
                                    if (equsys[current] == '(')
                                    {
                                        openBrackets++;
                                    }
                                    else if (equsys[current] == ')')
                                    {
                                        if (openBrackets > 0)
                                        {
                                            openBrackets--;
                                        }
                                        else
                                        {
                                            inBounds = true;
                                            break;
                                        }
                                    }
                                }
                                if (inBounds)
                                {
                                    // args runs from after '(' up to the closing bracket at
                                    // current. For "Ф1(3)" with index 0 and extra 2, current is 4,
                                    // so args is Substring(3, 1) = "3".
                                    string args = equsys.Substring(index + extra + 1, current - 1 - index - extra);
                                    // The argument and the whole result are bracketed so
                                    // precedence survives the substitution: "Ч^2" with "1+2" gives
                                    // "((1+2)^2)" rather than "1+2^2".
                                    string expanded = "(" + App.Store.Data.functions[funcNumber - 1].Replace("Ч", "(" + args + ")") + ")";
                                    string call = equsys.Substring(index, current - index + 1);
                                    // Replace rewrites every identical copy of the call text at
                                    // once, not only the one just found.
                                    equsys = equsys.Replace(call, expanded);
                                }
                                else
                                {
                                    return new boolWithError(true);
                                }
                            }
                            else
                            {
                                return new boolWithError(false, App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.nof).Replace("%NUMBER%", "f" + num));
                            }
                        }
                        else
                        {
                            return new boolWithError(true);
                        }
                    }
                }
            }
            // An explicit plus after the exponent mark is dropped, so "2ᴇ+3" is handled as "2ᴇ3".
            equsys = equsys.Replace("ᴇ+", "ᴇ");
            // Prefix letters right after a digit become exponents, so "5m" gives "5ᴇ-3". If
            // another digit follows the letter, "×" is inserted first, so "2m3" gives "2ᴇ-3×3".
            // After each rewrite i is reset, and the scan restarts at index 1 on the changed text.
            for (int i = 1; i < equsys.Length; i++)
            {
                if (Char.IsNumber(equsys[i - 1]))
                {
                    if (equsys[i] == '\u1d18' || equsys[i] == '\u1d1b' || equsys[i] == '\u0262' || equsys[i] == '\u1d0d' || equsys[i] == '\u1d0b' || equsys[i] == '\u03bc' || equsys[i] == 'm' || equsys[i] == 'n' || equsys[i] == '\u0440' || equsys[i] == 'f')
                    {
                        switch (equsys[i])
                        {
                            // In the cases that use Replace, every occurrence of the letter in the
                            // whole string is rewritten, not only the one after this digit.
                            case '\u1d18':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u1d18", "ᴇ15");
                                i = 0;
                                break;
                            case '\u1d1b':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u1d1b", "ᴇ12");
                                i = 0;
                                break;
                            case '\u0262':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u0262", "ᴇ9");
                                i = 0;
                                break;
                            case '\u1d0d':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u1d0d", "ᴇ6");
                                i = 0;
                                break;
                            case '\u1d0b':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u1d0b", "ᴇ3");
                                i = 0;
                                break;
                            case '\u03bc':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u03bc", "ᴇ-6");
                                i = 0;
                                break;
                            case 'm':
                                // The 'm' that starts "min", "max", "mean", "med" or "mod" is left
                                // alone.
                                if (Regex.IsMatch(equsys.Substring(i), "^m(in|ax|ean|ed|od)"))
                                    break;
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                // For 'm', 'n' and 'f' only the letter at i is swapped, by Remove
                                // and Insert, because these letters also occur inside function
                                // names elsewhere in the text.
                                equsys = equsys.Remove(i, 1);
                                equsys = equsys.Insert(i, "ᴇ-3");
                                i = 0;
                                break;
                            case 'n':
                                // The 'n' in "2nCr", "2nPr" or "2norm" is part of the function
                                // name, not a nano prefix.
                                if (i < equsys.Length - 1 && (equsys[i + 1] == 'C' || equsys[i + 1] == 'P') || equsys.Substring(i).StartsWith("norm"))
                                    break;
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Remove(i, 1);
                                equsys = equsys.Insert(i, "ᴇ-9");
                                i = 0;
                                break;
                            case '\u0440':
                                if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                    equsys = equsys.Insert(i + 1, "×");
                                equsys = equsys.Replace("\u0440", "ᴇ-12");
                                i = 0;
                                break;
                            case 'f':
                                // An 'f' followed by 'r' starts "frac" and is left alone, as is the
                                // 'f' of "factor".
                                if ((i >= equsys.Length - 1 || equsys[i + 1] != 'r') && !equsys.Substring(i).StartsWith("factor"))
                                {
                                    if (i < equsys.Length - 1 && Char.IsNumber(equsys[i + 1]))
                                        equsys = equsys.Insert(i + 1, "×");
                                    equsys = equsys.Remove(i, 1);
                                    equsys = equsys.Insert(i, "ᴇ-15");
                                    i = 0;
                                }
                                break;
                        }
                    }
                }
            }
            // Expands each ᴇ into plain arithmetic. "2.5ᴇ-3" first becomes "2.5ᴇ×10^(-3". Then
            // "))" is added after the exponent's digits, the ᴇ is removed, and "(" goes before the
            // run of digits and points, giving "(2.5×10^(-3))". Setting i = -1 restarts the scan
            // after each rewrite. An ᴇ at either end of the text has no mantissa or no exponent,
            // so it fails with no message.
            for (int i = 0; i < equsys.Length; i++)
            {
                if (equsys[0] == '\u1d07' || equsys[equsys.Length - 1] == '\u1d07')
                {
                    return new boolWithError(false);
                }
                if (equsys[i] == '\u1d07')
                {
                    equsys = equsys.Insert(i + 1, "×10^(");
                    // The inserted "×10^(" is five characters long, so the exponent starts at i +
                    // 6. One optional sign is skipped, then the digit run.
                    int j = i + 6;
                    if (equsys[j] == '-' || equsys[j] == '+')
                        j++;
                    while (j != equsys.Length)
                    {
                        if (!Char.IsNumber(equsys[j]))
                            break;
                        j++;
                    }
                    j++;
                    // After j++, j - 1 is the first character past the exponent digits. When that
                    // is the end of the text, the brackets are appended instead of inserted.
                    if (j != equsys.Length + 1)
                        equsys = equsys.Insert(j - 1, "))");
                    else
                        equsys = equsys + "))";
                    equsys = equsys.Remove(i, 1);
                    var j2 = i - 1;
                    for (; j2 >= 0; j2--)
                        if (!(Char.IsNumber(equsys[j2]) || equsys[j2] == '.'))
                            break;
                    j2++;
                    if (j2 != 0)
                        equsys = equsys.Insert(j2, "(");
                    else
                        equsys = "(" + equsys;
                    i = -1;
                }
            }
            // Inserts implicit "×". In NORM mode it goes after a digit followed by a letter, '('
            // or '√', so "2x" becomes "2×x", except in the function names "Q1(" and "Q3("; in
            // other modes it goes only before '(', since letters there can be hexadecimal digits.
            // It also goes after 'x' before '(' unless the text ends in "max(", and after ')'
            // before a digit, letter or '('.
            for (int i = 0; i < equsys.Length - 1; i++)
            {
                if (Char.IsDigit(equsys[i]) && i < equsys.Length)
                {
                    if (App.Store.Settings.ModeType == HistType.NORM)
                    {
                        if ((Char.IsLetter(equsys[i + 1]) || equsys[i + 1] == '(' || equsys[i + 1] == '√')
                            && !(i - 1 >= 0 && equsys[i - 1] == 'Q' && (equsys[i] == '1' || equsys[i] == '3') && equsys[i + 1] == '('))
                            equsys = equsys.Insert(i + 1, "×");
                    }
                    else if (equsys[i + 1] == '(')
                        equsys = equsys.Insert(i + 1, "×");
                }
                if (equsys[i] == 'x' && i < equsys.Length)
                {
                    if (equsys[i + 1] == '(')
                    {
                        if (i > 1 && (equsys.Substring(i - 2, 4) == "max(")) { }
                        else
                            equsys = equsys.Insert(i + 1, "×");
                    }
                }
                if (equsys[i] == ')' && i < equsys.Length)
                {
                    if (Char.IsDigit(equsys[i + 1]) || Char.IsLetter(equsys[i + 1]) || equsys[i + 1] == '(')
                        equsys = equsys.Insert(i + 1, "×");
                }
            }
            // A minus right after '(' or ',' becomes "(0-1)×", so "(-3)" gives "((0-1)×3)",
            // because StekTest has no unary form. A minus after an operator, as in "2×-3", is not
            // rewritten here.
            for (int i = 0; i < equsys.Length - 1; i++)
            {
                if (equsys[i] == '(' || equsys[i] == ',')
                {
                    if (i < equsys.Length)
                    {
                        if (equsys[i + 1] == '-')
                        {
                            equsys = equsys.Substring(0, i + 1) + "(0-1)×" + equsys.Substring(i + 2);
                        }
                    }
                }
            }
            // A sign at the very start is turned into the same form: "-x" becomes "(0-1)×x" and
            // "+x" becomes "(0+1)×x".
            if (equsys[0] == '-' || equsys[0] == '+')
                equsys = "(0" + equsys[0] + "1)×" + equsys.Substring(1);
            // Replaces the run of digits before '!' with "factor(n)": "3+5!" becomes "3+factor(5)"
            // and "4!" becomes "factor(4)". The run may follow the start of the text, an operator
            // or '('. After any other character, unless that character is the first in the text,
            // the '!' is left in place. A '!' at index 0 fails. Setting i = 0 restarts the scan
            // after each rewrite.
            for (int i = 0; i < equsys.Length; i++)
            {
                if (equsys[i] == '!')
                {
                    if (i == 0)
                        return new boolWithError(false);
                    for (int j = 1; j <= i + 1; j++)
                    {
                        // if reached start of the string
                        if (i - j == -1)
                        {
                            double d;
                            double.TryParse(equsys.Substring(0, i), NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                            if (i == equsys.Length - 1)
                                equsys = "factor(" + d.ToString() + ")" + equsys.Substring(i + 1);
                            else
                                equsys = "factor(" + d.ToString() + ")" + equsys.Substring(i + 1);
                            i = 0;
                            break;
                        }
                        else
                        {

                            if (Char.IsDigit(equsys[i - j]) == false)
                            {
                                if (i != j && equsys[i - j] != '+' && equsys[i - j] != '-' && equsys[i - j] != '(' && equsys[i - j] != '×' && equsys[i - j] != '/' && equsys[i - j] != '^')
                                {
                                    break;
                                }
                                double d;
                                double.TryParse(equsys.Substring(i - j + 1, j - 1), NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                                if (i == equsys.Length - 1)
                                    equsys = equsys.Substring(0, i - j + 1) + "factor(" + d.ToString() + ")";
                                else
                                    equsys = equsys.Substring(0, i - j + 1) + "factor(" + d.ToString() + ")" + equsys.Substring(i + 1);
                                i = 0;
                                break;
                            }
                        }
                    }
                }
            }
            // In NORM mode two adjacent capitals are separate variables and get "×" between them,
            // so "AB" becomes "A×B", except in "LU(" and "QR(". Names such as "MatA" or "ListA"
            // are not split, because their capital follows a lowercase letter.
            for (int i = 0; i < equsys.Length - 1; i++)
            {
                if (App.Store.Settings.ModeType == HistType.NORM && Char.IsUpper(equsys[i]) && Char.IsUpper(equsys[i + 1]))
                    if (equsys.Length < i + 3 || (equsys.Substring(i, 3) != "LU(" && equsys.Substring(i, 3) != "QR("))
                        equsys = equsys.Insert(i + 1, "×");
            }
            // A letter or digit right after "ĩ" gets "×" in between, so "ĩ2" becomes "ĩ×2"; i++
            // steps over the inserted sign.
            for (int i = 0; i < equsys.Length - 1; i++)
            {
                if (equsys[i] == '\u0129' && Char.IsLetterOrDigit(equsys[i + 1]))
                {
                    equsys = equsys.Insert(i + 1, "×");
                    i++;
                }
            }
            return new boolWithError(true);
        }

        /// <summary>
        /// Evaluates input text and returns the result or an Err; a (null, null) pair means an
        /// empty statement. With full, the text is split into statements on ':' and '↲' and
        /// evaluated in order, so earlier assignments are visible to later ones: "2➜A:A+1 " gives
        /// 3. Each statement's assignment suffix is applied, and matrix and list literals are
        /// evaluated. With full false the text is a single statement and only the scalar path runs;
        /// Calc calls itself that way for each literal cell.
        /// </summary>
        public static Tuple<Mth, AtomOper[]> Calc(string main_str, bool full = true)
        {
            // Turns "sqrt(" and "pi" into the single symbols the checks know; CookForC turns them
            // back into text for the native call.
            main_str = main_str.Replace("sqrt(", "√(").Replace("pi", "π");
            Mth res = new Err("Error 12");
            string need_rem = main_str;
            string[] all_calc_to_make;
            if (full)
            {
                all_calc_to_make = main_str.Split(new char[] { ':', '↲' });
            }
            else
            {
                all_calc_to_make = new string[1];
                all_calc_to_make[0] = main_str;
            }
            string main_str_all = main_str;

            // if some entered results are no good exit from function
            for (int k = 0; k < all_calc_to_make.Length; k++)
            {
                // An empty or single-space statement, such as one produced by "::" or by a
                // trailing separator, stops the whole evaluation with (null, null) before anything
                // is stored.
                if (all_calc_to_make[k] == "" || all_calc_to_make[k] == " ")
                {
                    return new Tuple<Mth, AtomOper[]>(null, null);
                }
            }

            // for every string between ':' calculate
            for (int j = 0; j < all_calc_to_make.Length; j++)
            {
                main_str = all_calc_to_make[j];
                string main_str_without_end_string = "";
                int last_predel = 0;
                // Only the last statement carries an extra trailing character, which is cut off
                // here. Earlier statements are used whole, and last_predel = 1 shifts every
                // end-relative index below by one to match. Example: as the last statement, "5+1➜A
                // " has '➜' at Length - 3 and 'A' at Length - 2. As an earlier statement, "5+1➜A"
                // has them at Length - 2 and Length - 1.
                if (j == all_calc_to_make.Length - 1)
                {
                    main_str_without_end_string = main_str.Remove(main_str.Length - 1);
                }
                else
                {
                    main_str_without_end_string = main_str;
                    last_predel = 1;
                }
                List<List<List<Cmplx>>> matr_in_matr = new List<List<List<Cmplx>>>();
                if (full)
                {
                    // Assignment "➜X" to a single variable: X must be a capital from A to Z, or
                    // the statement fails with not_entered_calc. A valid suffix is cut off so that
                    // only the expression is evaluated. The checks that follow for "➜X~Y",
                    // "➜Mat(X)" and "➜List(X)" work the same way, with the letter two or three
                    // places from the end.
                    if (main_str.Length > 2 &&
                        main_str[main_str.Length - 3 + last_predel] == '➜' &&
                        main_str[main_str.Length - 2 + last_predel] != 'A' && main_str[main_str.Length - 2 + last_predel] != 'B' && main_str[main_str.Length - 2 + last_predel] != 'C' && main_str[main_str.Length - 2 + last_predel] != 'D' && main_str[main_str.Length - 2 + last_predel] != 'E' &&
                        main_str[main_str.Length - 2 + last_predel] != 'F' && main_str[main_str.Length - 2 + last_predel] != 'G' && main_str[main_str.Length - 2 + last_predel] != 'H' && main_str[main_str.Length - 2 + last_predel] != 'I' && main_str[main_str.Length - 2 + last_predel] != 'J' &&
                        main_str[main_str.Length - 2 + last_predel] != 'K' && main_str[main_str.Length - 2 + last_predel] != 'L' && main_str[main_str.Length - 2 + last_predel] != 'M' && main_str[main_str.Length - 2 + last_predel] != 'N' && main_str[main_str.Length - 2 + last_predel] != 'O' &&
                        main_str[main_str.Length - 2 + last_predel] != 'D' && main_str[main_str.Length - 2 + last_predel] != 'P' && main_str[main_str.Length - 2 + last_predel] != 'Q' && main_str[main_str.Length - 2 + last_predel] != 'R' && main_str[main_str.Length - 2 + last_predel] != 'S' &&
                        main_str[main_str.Length - 2 + last_predel] != 'T' && main_str[main_str.Length - 2 + last_predel] != 'U' && main_str[main_str.Length - 2 + last_predel] != 'V' && main_str[main_str.Length - 2 + last_predel] != 'W' && main_str[main_str.Length - 2 + last_predel] != 'X' && main_str[main_str.Length - 2 + last_predel] != 'Y' && main_str[main_str.Length - 2 + last_predel] != 'Z')
                    {
                        main_str = need_rem;
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.not_entered_calc)), null);
                    }
                    else if (main_str.Length > 2 &&
                        main_str[main_str.Length - 3 + last_predel] == '➜')
                        main_str_without_end_string = main_str.Remove(main_str.Length - 3 + last_predel);
                    // Range "➜X~Y": '➜' sits five places from the end and '~' three, and Y must be
                    // a capital. X is looked up only when the value is stored.
                    if (main_str.Length > 4 &&
                        main_str[main_str.Length - 5 + last_predel] == '➜' && main_str[main_str.Length - 3 + last_predel] == '~' &&
                        main_str[main_str.Length - 2 + last_predel] != 'A' && main_str[main_str.Length - 2 + last_predel] != 'B' && main_str[main_str.Length - 2 + last_predel] != 'C' && main_str[main_str.Length - 2 + last_predel] != 'D' && main_str[main_str.Length - 2 + last_predel] != 'E' &&
                        main_str[main_str.Length - 2 + last_predel] != 'F' && main_str[main_str.Length - 2 + last_predel] != 'G' && main_str[main_str.Length - 2 + last_predel] != 'H' && main_str[main_str.Length - 2 + last_predel] != 'I' && main_str[main_str.Length - 2 + last_predel] != 'J' &&
                        main_str[main_str.Length - 2 + last_predel] != 'K' && main_str[main_str.Length - 2 + last_predel] != 'L' && main_str[main_str.Length - 2 + last_predel] != 'M' && main_str[main_str.Length - 2 + last_predel] != 'N' && main_str[main_str.Length - 2 + last_predel] != 'O' &&
                        main_str[main_str.Length - 2 + last_predel] != 'D' && main_str[main_str.Length - 2 + last_predel] != 'P' && main_str[main_str.Length - 2 + last_predel] != 'Q' && main_str[main_str.Length - 2 + last_predel] != 'R' && main_str[main_str.Length - 2 + last_predel] != 'S' &&
                        main_str[main_str.Length - 2 + last_predel] != 'T' && main_str[main_str.Length - 2 + last_predel] != 'U' && main_str[main_str.Length - 2 + last_predel] != 'V' && main_str[main_str.Length - 2 + last_predel] != 'W' && main_str[main_str.Length - 2 + last_predel] != 'X' && main_str[main_str.Length - 2 + last_predel] != 'Y' && main_str[main_str.Length - 2 + last_predel] != 'Z')
                    {
                        main_str = need_rem;
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.not_entered_calc)), null);
                    }
                    else if (main_str.Length > 4 &&
                        main_str[main_str.Length - 5 + last_predel] == '➜' && main_str[main_str.Length - 3 + last_predel] == '~')
                        main_str_without_end_string = main_str.Remove(main_str.Length - 5 + last_predel);
                    if (main_str.Length > 7 &&
                        main_str[main_str.Length - 8 + last_predel] == '➜' && main_str.Substring(main_str.Length - 7 + last_predel, 4) == "Mat(" && main_str[main_str.Length - 2 + last_predel] == ')' &&
                        main_str[main_str.Length - 3 + last_predel] != 'A' && main_str[main_str.Length - 3 + last_predel] != 'B' && main_str[main_str.Length - 3 + last_predel] != 'C' && main_str[main_str.Length - 3 + last_predel] != 'D' && main_str[main_str.Length - 3 + last_predel] != 'E' &&
                        main_str[main_str.Length - 3 + last_predel] != 'F' && main_str[main_str.Length - 3 + last_predel] != 'G' && main_str[main_str.Length - 3 + last_predel] != 'H' && main_str[main_str.Length - 3 + last_predel] != 'I' && main_str[main_str.Length - 3 + last_predel] != 'J' &&
                        main_str[main_str.Length - 3 + last_predel] != 'K' && main_str[main_str.Length - 3 + last_predel] != 'L' && main_str[main_str.Length - 3 + last_predel] != 'M' && main_str[main_str.Length - 3 + last_predel] != 'N' && main_str[main_str.Length - 3 + last_predel] != 'O' &&
                        main_str[main_str.Length - 3 + last_predel] != 'D' && main_str[main_str.Length - 3 + last_predel] != 'P' && main_str[main_str.Length - 3 + last_predel] != 'Q' && main_str[main_str.Length - 3 + last_predel] != 'R' && main_str[main_str.Length - 3 + last_predel] != 'S' &&
                        main_str[main_str.Length - 3 + last_predel] != 'T' && main_str[main_str.Length - 3 + last_predel] != 'U' && main_str[main_str.Length - 3 + last_predel] != 'V' && main_str[main_str.Length - 3 + last_predel] != 'W' && main_str[main_str.Length - 3 + last_predel] != 'X' && main_str[main_str.Length - 3 + last_predel] != 'Y' && main_str[main_str.Length - 3 + last_predel] != 'Z')
                    {
                        main_str = need_rem;
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.not_entered_calc)), null);
                    }
                    else if (main_str.Length > 7 && main_str[main_str.Length - 8 + last_predel] == '➜' && main_str.Substring(main_str.Length - 7 + last_predel, 4) == "Mat(" && main_str[main_str.Length - 2 + last_predel] == ')')
                    {
                        main_str_without_end_string = main_str.Remove(main_str.Length - 8 + last_predel);
                    }
                    if (main_str.Length > 8 &&
                        main_str[main_str.Length - 9 + last_predel] == '➜' && main_str.Substring(main_str.Length - 8 + last_predel, 5) == "List(" && main_str[main_str.Length - 2 + last_predel] == ')' &&
                        main_str[main_str.Length - 3 + last_predel] != 'A' && main_str[main_str.Length - 3 + last_predel] != 'B' && main_str[main_str.Length - 3 + last_predel] != 'C' && main_str[main_str.Length - 3 + last_predel] != 'D' && main_str[main_str.Length - 3 + last_predel] != 'E' &&
                        main_str[main_str.Length - 3 + last_predel] != 'F' && main_str[main_str.Length - 3 + last_predel] != 'G' && main_str[main_str.Length - 3 + last_predel] != 'H' && main_str[main_str.Length - 3 + last_predel] != 'I' && main_str[main_str.Length - 3 + last_predel] != 'J' &&
                        main_str[main_str.Length - 3 + last_predel] != 'K' && main_str[main_str.Length - 3 + last_predel] != 'L' && main_str[main_str.Length - 3 + last_predel] != 'M' && main_str[main_str.Length - 3 + last_predel] != 'N' && main_str[main_str.Length - 3 + last_predel] != 'O' &&
                        main_str[main_str.Length - 3 + last_predel] != 'D' && main_str[main_str.Length - 3 + last_predel] != 'P' && main_str[main_str.Length - 3 + last_predel] != 'Q' && main_str[main_str.Length - 3 + last_predel] != 'R' && main_str[main_str.Length - 3 + last_predel] != 'S' &&
                        main_str[main_str.Length - 3 + last_predel] != 'T' && main_str[main_str.Length - 3 + last_predel] != 'U' && main_str[main_str.Length - 3 + last_predel] != 'V' && main_str[main_str.Length - 3 + last_predel] != 'W' && main_str[main_str.Length - 3 + last_predel] != 'X' && main_str[main_str.Length - 3 + last_predel] != 'Y' && main_str[main_str.Length - 3 + last_predel] != 'Z')
                    {
                        main_str = need_rem;
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.not_entered_calc)), null);
                    }
                    else if (main_str.Length > 8 && main_str[main_str.Length - 9 + last_predel] == '➜' && main_str.Substring(main_str.Length - 8 + last_predel, 5) == "List(" && main_str[main_str.Length - 2 + last_predel] == ')')
                    {
                        main_str_without_end_string = main_str.Remove(main_str.Length - 9 + last_predel);
                    }
                    // Element assignment "➜Mat(A)[r,c]" or "➜Mat(ans)[r,c]": when both indices
                    // parse as integers, everything from the arrow on is cut. fstind points just
                    // past '[', which is 8 places after the arrow for a letter and 10 for ans. The
                    // range is checked only when storing.
                    if (main_str.Contains("➜Mat(") && main_str.Contains("[") && main_str.Contains("]") && main_str.Contains(","))
                    {
                        if ((main_str.IndexOf("➜Mat(") + 7 < main_str.Length && App.VARS_NAMES.Contains(main_str[main_str.IndexOf("➜Mat(") + 5].ToString()) && main_str.Substring(main_str.IndexOf("➜Mat(") + 6, 2) == ")[") || (main_str.IndexOf("➜Mat(") + 9 < main_str.Length && main_str.Substring(main_str.IndexOf("➜Mat(") + 5, 5) == "ans)["))
                        {
                            int fstind = 0;
                            if (main_str.Contains("➜Mat(ans)["))
                                fstind = main_str.IndexOf("➜Mat(") + 10;
                            else
                                fstind = main_str.IndexOf("➜Mat(") + 8;
                            int rows = 0;
                            int cols = 0;
                            if (int.TryParse(main_str.Substring(fstind, main_str.Substring(fstind).IndexOf(',')), out rows) && int.TryParse(main_str.Substring(fstind).Substring(main_str.Substring(fstind).IndexOf(',') + 1, main_str.Substring(fstind).IndexOf(']') - main_str.Substring(fstind).IndexOf(',') - 1), out cols))
                            {
                                main_str_without_end_string = main_str.Remove(main_str.IndexOf("➜Mat("));
                            }
                        }
                    }
                    // List element assignment "➜List(A)[k]" or "➜List(ans)[k]". fstind points just
                    // past '[', 9 places after the arrow for a letter and 11 for ans.
                    if (main_str.Contains("➜List(") && main_str.Contains("[") && main_str.Contains("]"))
                    {
                        if ((main_str.IndexOf("➜List(") + 8 < main_str.Length && App.VARS_NAMES.Contains(main_str[main_str.IndexOf("➜List(") + 6].ToString()) && main_str.Substring(main_str.IndexOf("➜List(") + 7, 2) == ")[") || (main_str.IndexOf("➜List(") + 10 < main_str.Length && main_str.Substring(main_str.IndexOf("➜List(") + 6, 5) == "ans)["))
                        {
                            int fstind = 0;
                            if (main_str.Contains("➜List(ans)["))
                                fstind = main_str.IndexOf("➜List(") + 11;
                            else
                                fstind = main_str.IndexOf("➜List(") + 9;
                            int len = 0;
                            if (int.TryParse(main_str.Substring(fstind, main_str.Substring(fstind).IndexOf(']')), out len))
                            {
                                main_str_without_end_string = main_str.Remove(main_str.IndexOf("➜List("));
                            }
                        }
                    }
                }
                // Referring to a matrix or list that holds nothing fails before any rewriting.
                // Mat(ans) lives at index VARS_NAMES.Length, after the lettered matrices, while
                // List(ans) is the last list in the store.
                for (int n = 0; n < App.VARS_NAMES.Length; n++)
                {
                    if (main_str_without_end_string.Contains("Mat(" + App.VARS_NAMES[n] + ")") && App.Store.Data.matrixs[n].IsEmpty())
                    {
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), "Mat(" + App.VARS_NAMES[n] + "): " + App.loader.GetString(Resource.String.curr_empty_matr)), null);
                    }
                }
                if (main_str_without_end_string.Contains("Mat(ans)") && App.Store.Data.matrixs[App.VARS_NAMES.Length].IsEmpty())
                {
                    return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), "Mat(ans): " + App.loader.GetString(Resource.String.curr_empty_matr)), null);
                }
                for (int n = 0; n < App.VARS_NAMES.Length; n++)
                {
                    if (main_str_without_end_string.Contains("List(" + App.VARS_NAMES[n] + ")") && App.Store.Data.lists[n].length == 0)
                    {
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), "List(" + App.VARS_NAMES[n] + "): " + App.loader.GetString(Resource.String.curr_empty_matr)), null);
                    }
                }
                if (main_str_without_end_string.Contains("List(ans)") && App.Store.Data.lists[App.Store.Data.lists.Count - 1].length <= 0)
                {
                    return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), "List(ans): " + App.loader.GetString(Resource.String.curr_empty_matr)), null);
                }

                // Rewrites Mat(A), Mat(ans), List(A) and List(ans) into "MatA", "Mat_Ans", "ListA"
                // and "List_Ans", the forms CreateStek accepts as single operands. Element
                // references keep their brackets, so "Mat(A)[1,2]" becomes "MatA[1,2]" for the
                // reference step below.
                for (int n = 0; n < App.VARS_NAMES.Length; n++)
                {
                    main_str_without_end_string = main_str_without_end_string.Replace("Mat(" + App.VARS_NAMES[n] + ")", "Mat" + App.VARS_NAMES[n]);
                }
                main_str_without_end_string = main_str_without_end_string.Replace("Mat(ans)", "Mat_Ans");

                for (int n = 0; n < App.VARS_NAMES.Length; n++)
                {
                    main_str_without_end_string = main_str_without_end_string.Replace("List(" + App.VARS_NAMES[n] + ")", "List" + App.VARS_NAMES[n]);
                }
                main_str_without_end_string = main_str_without_end_string.Replace("List(ans)", "List_Ans");

                matr_in_matr = new List<List<List<Cmplx>>>();
                if (full)
                {
                    // Matrix literals: each pass takes the text from the first "[[" to the first
                    // "]]". The nth literal is replaced by "Matr" plus the nth entry of
                    // VARS_NAMES, and its evaluated cells become matres[n] for the native call, in
                    // the same order. The loop stops once "[[", "],[" or "]]" is missing. A
                    // one-row literal such as "[[1,2]]" is therefore left to the element-reference
                    // step, which rejects any '[' it cannot resolve.
                    for (int n = 0; true; n++)
                    {
                        if (!main_str_without_end_string.Contains("[[") || !main_str_without_end_string.Contains("],[") || !main_str_without_end_string.Contains("]]"))
                            break;
                        int fstind = main_str_without_end_string.IndexOf("[[");
                        int lstind = main_str_without_end_string.IndexOf("]]");

                        string part_matr = main_str_without_end_string.Substring(fstind, lstind - fstind + 2);

                        // Splitting on "[[", "]]" and "],[" leaves one string per row, so
                        // "[[1,2],[3,4]]" gives "1,2" and "3,4".
                        var row_strs = part_matr.Split(new string[] { "[[", "]]", "],[" }, StringSplitOptions.RemoveEmptyEntries);

                        List<List<string>> start_numbers = new List<List<string>>();

                        for (int i = 0; i < row_strs.Length; i++)
                        {
                            start_numbers.Add(new List<string>());
                            var cells = row_strs[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int col = 0; col < cells.Length; col++)
                            {
                                string fld_str = "";
                                fld_str = cells[col];
                                // Splitting on ',' also cuts multi-argument calls apart, so cells
                                // are joined back together. Each funk2 name in a cell needs one
                                // comma and each funk3 name two, and any shortfall is made up by
                                // appending the following cells. Example: "log(8" followed by "2)"
                                // is one comma short, so the cell becomes "log(8,2)" and col skips
                                // the used cell. Running out of cells fails.
                                while (true)
                                {
                                    int countt3 = 0;
                                    int countt2 = 0;
                                    int extra_points = 0;
                                    for (int q = 0; q < funk3.Length; q++)
                                    {
                                        // A name inside a longer name (such as "hi" in "chi") is
                                        // not counted.
                                        if ((fld_str.Contains(funk3[q])))
                                            countt3 += countOccurences(funk3[q], fld_str);
                                    }
                                    for (int q = 0; q < funk2.Length; q++)
                                    {
                                        if ((fld_str.Contains(funk2[q])))
                                            countt2 += countOccurences(funk2[q], fld_str);
                                    }
                                    for (int q = 0; q < fld_str.Length; q++)
                                    {
                                        if (fld_str[q] == ',')
                                            extra_points++;
                                    }
                                    if ((2 * countt3 + countt2 - extra_points) == 0)
                                        break;
                                    else
                                        for (int t = 0; t < (2 * countt3) + countt2 - extra_points; t++)
                                        {
                                            if (col < cells.Length - 1)
                                                fld_str += "," + cells[col + 1];
                                            else
                                                return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error)), null);
                                            col++;
                                        }
                                }
                                start_numbers[i].Add(fld_str);
                            }
                        }

                        if (start_numbers.Count != 0)
                        {
                            // Every row must have as many cells as the first one; a ragged literal
                            // fails.
                            int lent = start_numbers[0].Count;
                            for (int i = 0; i < start_numbers.Count; i++)
                            {
                                for (int col = 0; col < start_numbers[i].Count; col++)
                                {
                                    if (lent != start_numbers[i].Count)
                                    {
                                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error)), null);
                                    }
                                }
                            }
                        }

                        matr_in_matr.Add(new List<List<Cmplx>>());
                        for (int i = 0; i < start_numbers.Count; i++)
                        {
                            matr_in_matr[n].Add(new List<Cmplx>());
                            for (int col = 0; col < start_numbers[i].Count; col++)
                            {
                                // Each cell is evaluated on its own by a non-full Calc call, and
                                // the appended space is the trailing character that call cuts off.
                                // A cell whose value is not a Cmplx fails the whole statement.
                                var res_mth = Calc(start_numbers[i][col] + " ", false).Item1;
                                if (!(res_mth is Cmplx))
                                {
                                    return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error)), null);
                                }
                                matr_in_matr[n][i].Add(res_mth as Cmplx);
                            }
                        }

                        // Replace swaps every copy of the same literal text for one name, so a
                        // literal repeated verbatim takes a single index.
                        main_str_without_end_string = main_str_without_end_string.Replace(part_matr, "Matr" + App.VARS_NAMES[n]);
                    }
                }
                List<List<Cmplx>> lists_in_matr = new List<List<Cmplx>>();
                if (full)
                {
                    // List literals "{a,b,c}" follow the same steps as matrix literals. The span
                    // from the first '{' to the first '}' is split on commas, regrouped for
                    // multi-argument calls and evaluated cell by cell, then replaced by "Listr"
                    // plus the nth VARS_NAMES entry, matching lstres[n].
                    for (int n = 0; true; n++)
                    {
                        if (!main_str_without_end_string.Contains("{") || !main_str_without_end_string.Contains("}"))
                            break;
                        int fstind = main_str_without_end_string.IndexOf("{");
                        int lstind = main_str_without_end_string.IndexOf("}");

                        string part_matr = main_str_without_end_string.Substring(fstind, lstind - fstind + 1);

                        var items = part_matr.Split(new string[] { "{", "}", "," }, StringSplitOptions.RemoveEmptyEntries);

                        List<string> start_numbers = new List<string>();

                        for (int col = 0; col < items.Length; col++)
                        {
                            string fld_str = "";
                            fld_str = items[col];
                            while (true)
                            {
                                int countt3 = 0;
                                int countt2 = 0;
                                int extra_points = 0;
                                for (int q = 0; q < funk3.Length; q++)
                                {
                                    if ((fld_str.Contains(funk3[q])))
                                        countt3 += countOccurences(funk3[q], fld_str);
                                }
                                for (int q = 0; q < funk2.Length; q++)
                                {
                                    if ((fld_str.Contains(funk2[q])))
                                        countt2 += countOccurences(funk2[q], fld_str);
                                }
                                for (int q = 0; q < fld_str.Length; q++)
                                {
                                    if (fld_str[q] == ',')
                                        extra_points++;
                                }
                                if ((2 * countt3 + countt2 - extra_points) == 0)
                                    break;
                                else
                                    for (int t = 0; t < (2 * countt3) + countt2 - extra_points; t++)
                                    {
                                        if (col < items.Length - 1)
                                            fld_str += "," + items[col + 1];
                                        else
                                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error)), null);
                                        col++;
                                    }
                            }
                            start_numbers.Add(fld_str);
                        }

                        lists_in_matr.Add(new List<Cmplx>());
                        for (int i = 0; i < start_numbers.Count; i++)
                        {
                            var res_mth = Calc(start_numbers[i] + " ", false).Item1;
                            if (!(res_mth is Cmplx))
                            {
                                return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error)), null);
                            }
                            lists_in_matr[n].Add(res_mth as Cmplx);
                        }

                        main_str_without_end_string = main_str_without_end_string.Replace(part_matr, "Listr" + App.VARS_NAMES[n]);
                    }
                }

                if (full)
                {
                    // Element references: each "MatA[r,c]", "Mat_Ans[r,c]", "ListA[k]" or
                    // "List_Ans[k]" is replaced by its stored value in brackets, formatted with
                    // NumLenght, with ',' turned into '.'. Indices are 1-based and must lie within
                    // the stored size. Any '[' that is not such a valid reference fails with
                    // curr_empty_matr, so literals must be removed before this step.
                    while (main_str_without_end_string.Contains("["))
                    {
                        int fstind = main_str_without_end_string.IndexOf("[");
                        int first_val = 0, second_val = 0;
                        string element_ref = "";
                        if (((fstind - 4) >= 0 && main_str_without_end_string.Substring(fstind - 4, 3) == "Mat") || ((fstind - 7) >= 0 && main_str_without_end_string.Substring(fstind - 7, 7) == "Mat_Ans"))
                        {
                            if (Char.IsUpper(main_str_without_end_string[fstind - 1]) || main_str_without_end_string.Substring(fstind - 4, 4) == "_Ans")
                            {
                                // Parses one index between '[' and the first ',' and another
                                // between that ',' and the next ']'. For "MatA[2,1]" with '[' at
                                // index 4, r = 2 and c = 1, and element_ref is the nine characters
                                // "MatA[2,1]".
                                if (main_str_without_end_string.Substring(fstind).Contains(",") && int.TryParse(main_str_without_end_string.Substring(fstind + 1, main_str_without_end_string.Substring(fstind).IndexOf(',') - 1), out first_val) && main_str_without_end_string.Substring(fstind + main_str_without_end_string.Substring(fstind).IndexOf(',')).Contains("]") && int.TryParse(main_str_without_end_string.Substring(fstind + main_str_without_end_string.Substring(fstind).IndexOf(',')).Substring(1, (main_str_without_end_string.Substring(fstind + main_str_without_end_string.Substring(fstind).IndexOf(','))).IndexOf(']') - 1), out second_val))
                                {
                                    int fstind2 = main_str_without_end_string.Substring(fstind).IndexOf("]");
                                    if (Char.IsUpper(main_str_without_end_string[fstind - 1]))
                                        element_ref = main_str_without_end_string.Substring(fstind - 4, fstind2 + 5);
                                    else
                                        element_ref = main_str_without_end_string.Substring(fstind - 7, fstind2 + 8);
                                    int store_index = 0;
                                    if (Char.IsUpper(main_str_without_end_string[fstind - 1]))
                                    {
                                        // A lettered matrix's store index is the letter's position
                                        // in VARS_NAMES; the answer matrix uses VARS_NAMES.Length.
                                        store_index = App.VARS_NAMES.IndexOf(main_str_without_end_string[fstind - 1]);
                                    }
                                    else
                                    {
                                        store_index = App.VARS_NAMES.Length;
                                    }
                                    if (App.Store.Data.matrixs[store_index].columns >= second_val && App.Store.Data.matrixs[store_index].rows >= first_val && first_val >= 1 && second_val >= 1)
                                    {
                                        // Every copy of the same reference is replaced at once,
                                        // then the loop looks for the next '['.
                                        main_str_without_end_string = main_str_without_end_string.Replace(element_ref, "(" + App.Store.Data.matrixs[store_index].matr(first_val - 1, second_val - 1).ToString(App.Store.Settings.NumLenght).Replace(',', '.') + ")");
                                        continue;
                                    }
                                }
                            }
                        }
                        if (((fstind - 5) >= 0 && main_str_without_end_string.Substring(fstind - 5, 4) == "List") || ((fstind - 8) >= 0 && main_str_without_end_string.Substring(fstind - 8, 8) == "List_Ans"))
                        {
                            if (Char.IsUpper(main_str_without_end_string[fstind - 1]) || main_str_without_end_string.Substring(fstind - 4, 4) == "_Ans")
                            {
                                if (int.TryParse(main_str_without_end_string.Substring(fstind + 1, main_str_without_end_string.Substring(fstind).IndexOf(']') - 1), out first_val))
                                {
                                    int fstind2 = main_str_without_end_string.Substring(fstind).IndexOf("]");
                                    if (Char.IsUpper(main_str_without_end_string[fstind - 1]))
                                        element_ref = main_str_without_end_string.Substring(fstind - 5, fstind2 + 6);
                                    else
                                        element_ref = main_str_without_end_string.Substring(fstind - 8, fstind2 + 9);
                                    int store_index = 0;
                                    if (Char.IsUpper(main_str_without_end_string[fstind - 1]))
                                        store_index = App.VARS_NAMES.IndexOf(main_str_without_end_string[fstind - 1]);
                                    else
                                        store_index = App.VARS_NAMES.Length;
                                    if (App.Store.Data.lists[store_index].length >= first_val && first_val >= 1)
                                    {
                                        main_str_without_end_string = main_str_without_end_string.Replace(element_ref, "(" + App.Store.Data.lists[store_index].list[first_val - 1].ToString(App.Store.Settings.NumLenght).Replace(',', '.') + ")");
                                        continue;
                                    }
                                }
                            }
                        }
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                    }
                }
                // Calc always passes the Calculator keyboard type, so stored functions are
                // expanded. The check then uses flag 2 and FunctionType.None, so 'x', 'y' and the
                // axis symbols are not operands here.
                boolWithError equr = ForMinus(MyKeyboardType.Calculator, main_str_without_end_string, out string equsys);
                // error proccess
                if (!Calculate.Test(equsys, 2, FunctionType.None, App.Store.Settings.ModeType))
                {
                    main_str = need_rem;
                    // A message from ForMinus (an unknown stored function) is shown as it is. In
                    // every other case, including a successful ForMinus whose output is still
                    // malformed, the generic not_entered_calc message is used.
                    if (equr.res || (!equr.res && equr.err_title == null && equr.err_message == null))
                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.not_entered_calc)), null);
                    else
                        return new Tuple<Mth, AtomOper[]>(new Err(equr.err_title, equr.err_message), null);
                }
                string trace = "";
                try
                {
                    Mtrx[] matres;
                    Lst[] lstres;
                    if (full)
                    {
                        // Flattens each literal row-major and copies it into a Mtrx. The outer col
                        // loop runs over rows, so cell (r, q) goes to r × columns + q and comes
                        // back through / and %; for a 2×3 literal, flat index 4 is row 1, column
                        // 1. IRRATIONAL values are rebuilt from their re and im text parsed as
                        // doubles, while other values keep re, im and type.
                        matres = new Mtrx[matr_in_matr.Count];
                        for (int i = 0; i < matr_in_matr.Count; i++)
                        {
                            Cmplx[] fld_Cmplx = new Cmplx[matr_in_matr[i].Count * matr_in_matr[i][0].Count];
                            for (int col = 0; col < matr_in_matr[i].Count; col++)
                            {
                                for (int q = 0; q < matr_in_matr[i][0].Count; q++)
                                {
                                    if (matr_in_matr[i][col][q].type != NUM_TYPE.IRRATIONAL)
                                        fld_Cmplx[col * matr_in_matr[i][0].Count + q] = new Cmplx(matr_in_matr[i][col][q].re, matr_in_matr[i][col][q].im, matr_in_matr[i][col][q].type);
                                    else
                                        fld_Cmplx[col * matr_in_matr[i][0].Count + q] = new Cmplx(Double.Parse(matr_in_matr[i][col][q].re, CultureInfo.InvariantCulture), Double.Parse(matr_in_matr[i][col][q].im, CultureInfo.InvariantCulture));
                                }
                            }
                            matres[i] = new Mtrx(matr_in_matr[i].Count, matr_in_matr[i][0].Count);
                            for (int col = 0; col < fld_Cmplx.Length; col++)
                                matres[i].SetItemValue(col / matres[i].columns, col % matres[i].columns, fld_Cmplx[col]);
                        }
                    }
                    else
                    {
                        matres = new Mtrx[0];
                    }

                    if (full)
                    {
                        // Lists are copied the same way, with the same handling of IRRATIONAL
                        // values.
                        lstres = new Lst[lists_in_matr.Count];
                        for (int i = 0; i < lists_in_matr.Count; i++)
                        {
                            Cmplx[] fld_Cmplx = new Cmplx[lists_in_matr[i].Count];
                            for (int col = 0; col < lists_in_matr[i].Count; col++)
                            {
                                if (lists_in_matr[i][col].type != NUM_TYPE.IRRATIONAL)
                                    fld_Cmplx[col] = new Cmplx(lists_in_matr[i][col].re, lists_in_matr[i][col].im, lists_in_matr[i][col].type);
                                else
                                    fld_Cmplx[col] = new Cmplx(Double.Parse(lists_in_matr[i][col].re, CultureInfo.InvariantCulture), Double.Parse(lists_in_matr[i][col].im, CultureInfo.InvariantCulture));
                            }
                            lstres[i] = new Lst(fld_Cmplx);
                        }
                    }
                    else
                    {
                        lstres = new Lst[0];
                    }
                    // trace records the last step reached. It is included in the text of any caught
                    // exception.
                    trace += " 7";
                    switch (App.Store.Settings.angle)
                    {
                        case AngleType.Rad: // rad
                            break;
                        case AngleType.Grad:
                            break;
                        case AngleType.Deg:
                            break;
                    }
                    switch (App.Store.Settings.ModeType)
                    {
                        case HistType.NORM:
                            break;
                        case HistType.BIN:
                            break;
                        case HistType.OCT:
                            break;
                        case HistType.DEC:
                            break;
                        case HistType.HEX:
                            break;
                    }
                    AtomOper[] result = null;
                    // The native library receives the rewritten text together with every stored
                    // variable, list and matrix and the literal arrays. It returns a string that
                    // Mth.MthFromStr turns back into a value. CookForC runs only now because the
                    // earlier checks expect the single symbols.
                    Mth mathresult = Mth.MthFromStr(MyMathDll.Calculate(CookForC(equsys), App.Store.Data.variables, App.Store.Data.lists, App.Store.Data.matrixs, lstres, matres));
                    trace += " 8";
                    // An Err whose text holds '|' carries a prefix before it and a resource name
                    // after it, looked up through App.GetResourceId; a leading '|' means there is
                    // no prefix. An Err with other text is shown as it is, and an empty Err or a
                    // non-finite value becomes "Memory error!".
                    if (mathresult.GetType() == typeof(Err) || !mathresult.IsFinite())
                    {
                        if ((mathresult as Err)?.error != null && (mathresult as Err).error != "")
                        {
                            main_str = need_rem;
                            string error = (mathresult as Err).error;
                            if ((mathresult as Err).error.Contains("|"))
                            {
                                if (error[0] != '|')
                                    return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), error.Substring(0, error.IndexOf("|")) + ": " + App.loader.GetString(App.GetResourceId(error.Substring(error.IndexOf("|") + 1)))), null);
                                else
                                    return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(App.GetResourceId(error.Substring(error.IndexOf("|") + 1)))), null);
                            }
                            else
                                return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), error), null);
                        }
                        else
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), "Memory error!"), null);
                        }
                    }
                    trace += " 9";
                    res = mathresult;
                    trace += " 10";
                    // Scalar results: "➜X" stores into that variable, and "➜X~Y" stores into every
                    // variable from X through Y in VARS_NAMES order, doing nothing if either
                    // letter is not found. A scalar cannot replace a whole matrix or list, so
                    // "➜Mat(X)" and "➜List(X)" targets fail with curr_empty_matr.
                    if (mathresult.GetType() == typeof(Cmplx))
                    {
                        if (main_str.Length > 2 && main_str[main_str.Length - 3 + last_predel] == '➜')
                        {
                            int target_index = App.VARS_NAMES.IndexOf(main_str[main_str.Length - 2 + last_predel]);
                            App.Store.Data.variables[target_index] = mathresult as Cmplx;
                        }

                        if (main_str.Length > 4 && main_str[main_str.Length - 5 + last_predel] == '➜' && main_str[main_str.Length - 3 + last_predel] == '~')
                        {
                            int first_index = App.VARS_NAMES.IndexOf(main_str[main_str.Length - 4 + last_predel]);
                            int last_index = App.VARS_NAMES.IndexOf(main_str[main_str.Length - 2 + last_predel]);
                            if (first_index != -1 && last_index != -1)
                                for (int vRem = first_index; vRem <= last_index; vRem++)
                                {
                                    App.Store.Data.variables[vRem] = mathresult as Cmplx;
                                }
                        }

                        if (main_str.Length > 7 && main_str[main_str.Length - 8 + last_predel] == '➜' && main_str.Substring(main_str.Length - 7 + last_predel, 4) == "Mat(" &&
                            main_str[main_str.Length - 2 + last_predel] == ')')
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        if (main_str.Length > 8 && main_str[main_str.Length - 9 + last_predel] == '➜' && main_str.Substring(main_str.Length - 8 + last_predel, 5) == "List(" && main_str[main_str.Length - 2 + last_predel] == ')')
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }

                        // Element assignment reparses the "➜Mat(A)[r,c]" suffix the same way as
                        // the earlier cut-off, then writes the value into that one cell.
                        if (main_str.Contains("➜Mat(") && main_str.Contains("[") && main_str.Contains("]") && main_str.Contains(","))
                        {
                            if ((main_str.IndexOf("➜Mat(") + 7 < main_str.Length && App.VARS_NAMES.Contains(main_str[main_str.IndexOf("➜Mat(") + 5].ToString()) && main_str.Substring(main_str.IndexOf("➜Mat(") + 6, 2) == ")[") || (main_str.IndexOf("➜Mat(") + 9 < main_str.Length && main_str.Substring(main_str.IndexOf("➜Mat(") + 5, 5) == "ans)["))
                            {
                                int fstind = 0;
                                if (main_str.Contains("➜Mat(ans)["))
                                    fstind = main_str.IndexOf("➜Mat(") + 10;
                                else
                                    fstind = main_str.IndexOf("➜Mat(") + 8;
                                int rows = 0;
                                int cols = 0;
                                if (int.TryParse(main_str.Substring(fstind, main_str.Substring(fstind).IndexOf(',')), out rows) && int.TryParse(main_str.Substring(fstind).Substring(main_str.Substring(fstind).IndexOf(',') + 1, main_str.Substring(fstind).IndexOf("]") - main_str.Substring(fstind).IndexOf(',') - 1), out cols))
                                {
                                    // The matrix's place in the store: Mat(ans) comes after the lettered ones.
                                    int store_index = main_str.Contains("➜Mat(ans)[") ? App.VARS_NAMES.Length : App.VARS_NAMES.IndexOf(main_str[main_str.IndexOf("➜Mat(") + 5]);
                                    // Both indices must be positive and within the current size;
                                    // the matrix is never enlarged to fit.
                                    if (App.Store.Data.matrixs[store_index].rows < rows || App.Store.Data.matrixs[store_index].columns < cols || rows <= 0 || cols <= 0)
                                    {
                                        main_str = need_rem;
                                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                                    }
                                    App.Store.Data.matrixs[store_index].SetItemValue(rows - 1, cols - 1, mathresult as Cmplx);
                                }
                            }
                        }
                        // List element assignment works likewise: k must be positive and within
                        // the list's current length.
                        if (main_str.Contains("➜List(") && main_str.Contains("[") && main_str.Contains("]"))
                        {
                            if ((main_str.IndexOf("➜List(") + 8 < main_str.Length && App.VARS_NAMES.Contains(main_str[main_str.IndexOf("➜List(") + 6].ToString()) && main_str.Substring(main_str.IndexOf("➜List(") + 7, 2) == ")[") || (main_str.IndexOf("➜List(") + 10 < main_str.Length && main_str.Substring(main_str.IndexOf("➜List(") + 6, 5) == "ans)["))
                            {
                                int fstind = 0;
                                if (main_str.Contains("➜List(ans)["))
                                    fstind = main_str.IndexOf("➜List(") + 11;
                                else
                                    fstind = main_str.IndexOf("➜List(") + 9;
                                int len = 0;
                                if (int.TryParse(main_str.Substring(fstind, main_str.Substring(fstind).IndexOf(']')), out len))
                                {
                                    // The list's place in the store: List(ans) comes after the lettered ones.
                                    int store_index = main_str.Contains("➜List(ans)[") ? App.VARS_NAMES.Length : App.VARS_NAMES.IndexOf(main_str[main_str.IndexOf("➜List(") + 6]);
                                    if (App.Store.Data.lists[store_index].length < len || len <= 0)
                                    {
                                        main_str = need_rem;
                                        return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                                    }
                                    App.Store.Data.lists[store_index].list[len - 1] = mathresult as Cmplx;
                                }
                            }
                        }

                        // The answer variable is the last entry of variables. In NORM mode it
                        // always takes the result; in other modes it takes the result only when
                        // the text of the real part ends in "/1".
                        if (App.Store.Settings.ModeType == HistType.NORM ||
                           (mathresult as Cmplx).re.ToString().EndsWith("/1"))
                            App.Store.Data.variables[App.Store.Data.variables.Count - 1] = mathresult as Cmplx;
                    }
                    trace += " 11";
                    // Matrix results go to the "➜Mat(X)" target when one is given, and always to
                    // the answer matrix at VARS_NAMES.Length. Scalar, range and list targets fail.
                    if (mathresult.GetType() == typeof(Mtrx))
                    {
                        if (main_str.Length > 7 && main_str[main_str.Length - 8 + last_predel] == '➜' && main_str.Substring(main_str.Length - 7 + last_predel, 4) == "Mat(" &&
                            main_str[main_str.Length - 2 + last_predel] == ')')
                        {
                            int target_index = App.VARS_NAMES.IndexOf(main_str[main_str.Length - 3 + last_predel]);
                            App.Store.Data.matrixs[target_index] = mathresult as Mtrx;
                        }
                        if (main_str.Length > 2 && main_str[main_str.Length - 3 + last_predel] == '➜')
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        if (main_str.Length > 4 && main_str[main_str.Length - 5 + last_predel] == '➜' && main_str[main_str.Length - 3 + last_predel] == '~')
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        if (main_str.Contains("➜List("))
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        App.Store.Data.matrixs[App.VARS_NAMES.Length] = mathresult as Mtrx;
                    }
                    trace += " 12";
                    // List results mirror the matrix case: "➜List(X)" stores the list, scalar,
                    // range and matrix targets fail, and the last list in the store holds the
                    // answer.
                    if (mathresult.GetType() == typeof(Lst))
                    {
                        if (main_str.Length > 8 && main_str[main_str.Length - 9 + last_predel] == '➜' && main_str.Substring(main_str.Length - 8 + last_predel, 5) == "List(" && main_str[main_str.Length - 2 + last_predel] == ')')
                        {
                            int target_index = App.VARS_NAMES.IndexOf(main_str[main_str.Length - 3 + last_predel]);
                            App.Store.Data.lists[target_index] = mathresult as Lst;
                        }
                        if (main_str.Length > 2 && main_str[main_str.Length - 3 + last_predel] == '➜')
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        if (main_str.Length > 4 && main_str[main_str.Length - 5 + last_predel] == '➜' && main_str[main_str.Length - 3 + last_predel] == '~')
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        if (main_str.Contains("➜Mat("))
                        {
                            main_str = need_rem;
                            return new Tuple<Mth, AtomOper[]>(new Err(App.loader.GetString(Resource.String.error), App.loader.GetString(Resource.String.curr_empty_matr)), null);
                        }
                        App.Store.Data.lists[App.Store.Data.lists.Count - 1] = mathresult as Lst;
                    }
                    trace += " 13";
                    // Only the last statement returns its value; earlier statements fall through
                    // after storing their results, so the next statement can read them.
                    if (j == all_calc_to_make.Length - 1)
                    {
                        main_str = main_str_all;
                        return new Tuple<Mth, AtomOper[]>(res, result);
                    }
                }
                catch (Exception e)
                {
                    // Any exception becomes an Err whose text includes the message, the step trace,
                    // and the serialized settings and data.
                    return new Tuple<Mth, AtomOper[]>(new Err(e.Message + "\n\n" + e.Data.ToString() + "\n----------------------------\n\n" + trace + "\n----------------------------\n\n" + Newtonsoft.Json.JsonConvert.SerializeObject(App.Store.Settings) + "\n------------------------------\n\n" + Newtonsoft.Json.JsonConvert.SerializeObject(App.Store.Data), "Error occured.\nWe will fix it in next release!:)"), null);
                }
                if (j == all_calc_to_make.Length - 1)
                {
                    main_str = need_rem;
                    return new Tuple<Mth, AtomOper[]>(new Err("", ""), null);
                }
            }
            main_str = need_rem;
            return new Tuple<Mth, AtomOper[]>(new Err("", ""), null);
        }

        /// <summary>
        /// Converts the single symbols used by the checks into the ASCII names the native library
        /// receives, so "√(4)×π" becomes "sqrt(4)*pi". Each Replace works on the whole string. None
        /// of the inserted names contains a symbol that is replaced later, so the order of the
        /// calls does not change the result.
        /// </summary>
        private static string CookForC(string str)
        {
            // from C# to C++
            return str.Replace("√", "sqrt").
                       Replace("θ", "TeTa").
                       Replace("Σ", "SuMmA").
                       Replace("Π", "PrOiZv").
                       Replace("β", "BeTa").
                       Replace("Γ", "GaMmA").
                       Replace("ĩ", "ii").
                       Replace("×", "*").
                       Replace("π", "pi");
        }
    }
}

#endregion
