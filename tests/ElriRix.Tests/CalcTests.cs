/*
 * Runs the calculator engine directly, without the screen. The constructor starts the app with a
 * fresh storage folder before each test, and the tests then change App.Store settings or feed
 * formulas to Calculate.Calc through the helpers. Results are checked as exact fraction strings
 * such as "5/2", as doubles within a tolerance, or by the end of their error text. Values stored
 * by one formula, such as matrices, lists, variables and ans, stay in App.Store.Data for the next
 * Calc call in the same test, so the order of the calls matters.
 */
using System.Globalization;
using ElriRix.MyMath;
using WelbeRel;
using Xunit;

namespace ElriRix.Tests
{
    // Calculations go through Calculate.Calc as the calculator sheet calls it: a trailing space ends the line.
    public class CalcTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own storage folder,
        /// and the tests do not run in parallel.
        /// </summary>
        public CalcTests() => AppHost.Start();

        /// <summary>
        /// Keeps only the first item of the returned tuple, which is the result value.
        /// </summary>
        static Mth Calc(string formula) => Calculate.Calc(formula + " ", true).Item1;

        static string Exact(string formula)
        {
            var number = Assert.IsType<Cmplx>(Calc(formula));
            // re holds the value as numerator/denominator, and π is added when the type is PI, so
            // π/2 reads "1/2π".
            return number.re + (number.type == NUM_TYPE.PI ? "π" : "");
        }

        /// <summary>
        /// The tests compare only the end of this text, with EndsWith.
        /// </summary>
        static string Error(string formula) => Assert.IsType<Err>(Calc(formula)).error;

        /// <summary>
        /// Whole numbers keep the denominator 1, and sin(π) must come out as exactly 0/1 rather
        /// than a tiny floating-point remainder.
        /// </summary>
        [Theory]
        [InlineData("2+3", "5/1")]
        [InlineData("1/3+1/6", "1/2")]
        [InlineData("2^10", "1024/1")]
        [InlineData("ĩ^2", "-1/1")]
        [InlineData("π/2", "1/2π")]
        [InlineData("sin(π)", "0/1")]
        public void ArithmeticStaysExact(string formula, string value) => Assert.Equal(value, Exact(formula));

        /// <summary>
        /// π/6 radians, 30 degrees and 100/3 grads are the same angle (400 grads make 360 degrees),
        /// so each mode must give exactly 1/2.
        /// </summary>
        [Theory]
        [InlineData(AngleType.Rad, "sin(π/6)")]
        [InlineData(AngleType.Deg, "sin(30)")]
        [InlineData(AngleType.Grad, "sin(100/3)")]
        public void TrigonometryFollowsTheAngleMode(AngleType mode, string formula)
        {
            App.Store.Settings.angle = mode;
            Assert.Equal("1/2", Exact(formula));
        }

        [Fact]
        public void StoredVariablesAndAnsAreReadBack()
        {
            // C is the third variable, so it is stored at index 2.
            Assert.Equal("7/1", Exact("3+4➜C"));
            Assert.Equal("7/1", App.Store.Data.variables[2].re);
            Assert.Equal("14/1", Exact("C×2"));
            // The part after the colon reads ans from the part before it: 2, plus 1, gives 3.
            Assert.Equal("3/1", Exact("2:ans+1"));
        }

        [Fact]
        public void MatricesAreComputedFromLiteralsAndStoredMatrices()
        {
            // The determinant is 1·4 − 2·3 = −2, and the inverse is [[4,−2],[−3,1]] divided by −2,
            // which gives the rows [−2,1] and [3/2,−1/2].
            Assert.Equal("-2/1", Exact("det([[1,2],[3,4]])"));
            Calc("[[1,2],[3,4]]➜Mat(A)");
            var inverse = Assert.IsType<Mtrx>(Calc("inv(Mat(A))"));
            Assert.Equal(new[] { "-2/1", "1/1", "3/2", "-1/2" }, inverse.CmplxMass.SelectMany(row => row.Select(c => c.re)));
            var transposed = Assert.IsType<Mtrx>(Calc("trn(Mat(A))"));
            Assert.Equal(new[] { "1/1", "3/1", "2/1", "4/1" }, transposed.CmplxMass.SelectMany(row => row.Select(c => c.re)));
            Calc("[[1,2,3],[4,5,6]]➜Mat(B)");
            // Indices start at 1, so [1,3] is the first row and third column, CmplxMass[0][2],
            // which turns [1,2,3] into [1,2,7].
            Calc("7➜Mat(B)[1,3]");
            Assert.Equal(new[] { "1/1", "2/1", "7/1" }, App.Store.Data.matrixs[1].CmplxMass[0].Select(c => c.re));
            // The 3×2 transpose becomes ans, which is stored at matrixs[26]; row 3, column 2 is
            // CmplxMass[2][1].
            Calc("trn(Mat(B))");
            Calc("8➜Mat(ans)[3,2]");
            Assert.Equal("8/1", App.Store.Data.matrixs[26].CmplxMass[2][1].re);
        }

        [Fact]
        public void ListsAreSummarisedAndSorted()
        {
            // The mean is (1+2+3+4)/4 = 10/4 = 5/2, and sortD sorts in descending order.
            Assert.Equal("5/2", Exact("mean({1,2,3,4})"));
            var sorted = Assert.IsType<Lst>(Calc("sortD({3,1,2})"));
            Assert.Equal(new[] { "3/1", "2/1", "1/1" }, sorted.list.Select(c => c.re));
            // The sorted list is ans at lists[26], and its second element, 2, is replaced by 5.
            Calc("5➜List(ans)[2]");
            Assert.Equal(new[] { "3/1", "5/1", "1/1" }, App.Store.Data.lists[26].list.Select(c => c.re));
        }

        [Theory]
        [InlineData("sv-SE")]
        [InlineData("fa-IR")]
        public void NumbersReadBackUnderThePhonesCulture(string culture)
        {
            // Both cultures format numbers differently from the invariant culture, so these checks
            // catch parsing or printing that follows the current culture; finally restores the
            // culture for the tests that come after.
            var before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                Assert.Equal("0/1", Exact("mean({-sin(1),sin(1)})"));
                // ToString(10) must print a period and a plain minus sign whatever the culture is.
                Assert.Equal("-0.5", Assert.IsType<Cmplx>(Calc("-1/2")).ToString(10));
                Assert.Equal(-0.5, Assert.IsType<Cmplx>(Calc("-1/2")).real());
                Calc("[[-1/2,1],[1,1]]➜Mat(C)");
                Assert.Equal("1/2", Exact("Mat(C)[1,1]+1"));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        /// <summary>
        /// No matrix has been stored in this test's fresh storage, so Mat(B) is empty.
        /// </summary>
        [Theory]
        [InlineData("1/0", "Division by zero")]
        [InlineData("det({1,2})", "det: Needs a matrix")]
        [InlineData("[[1,2]]+[[1],[2]]", "+: Sizes do not match")]
        [InlineData("det(Mat(B))", "The matrix or list is empty")]
        [InlineData("1+", "Nothing to calculate")]
        public void WrongFormulasAnswerWithTheirError(string formula, string error) => Assert.EndsWith(error, Error(formula));

        /// <summary>
        /// The comparison uses an absolute tolerance of 1e-12; for example, β(2,3) = Γ(2)Γ(3)/Γ(5)
        /// = 1·2/24 = 1/12, and Γ(5) = 4! = 24.
        /// </summary>
        [Theory]
        [InlineData("Γ(5)", 24)]
        [InlineData("β(2,3)", 1.0 / 12)]
        [InlineData("psi(1)", -0.5772156649015329)]
        [InlineData("erf(0)", 0)]
        [InlineData("ei(1)", 1.8951178163559368)]
        [InlineData("li(e)", 1.8951178163559368)]
        [InlineData("si(1)", 0.9460830703671830)]
        [InlineData("ci(1)", 0.3374039229009681)]
        [InlineData("shi(1)", 1.0572508753757285)]
        [InlineData("chi(1)", 0.8378669409802082)]
        [InlineData("sf(1)", 0.4382591473903548)]
        [InlineData("cf(1)", 0.7798934003768228)]
        [InlineData("daw(1)", 0.5380795069127684)]
        [InlineData("ai(0)", 0.3550280538878172)]
        [InlineData("bi(0)", 0.6149266274460007)]
        [InlineData("jb(0,0)", 1)]
        [InlineData("yb(0,1)", 0.0882569642156769)]
        [InlineData("ib(0,0)", 1)]
        [InlineData("kb(0,1)", 0.4210244382407083)]
        [InlineData("hi(2,1)", 2)]
        [InlineData("lag(2,1)", -0.5)]
        [InlineData("leg(2,1/2)", -0.125)]
        [InlineData("cheb(1,2,1/2)", -0.5)]
        [InlineData("ke(0)", System.Math.PI / 2)]
        [InlineData("ee(0)", System.Math.PI / 2)]
        [InlineData("sn(1,0)", 0.8414709848078965)]
        [InlineData("cn(1,0)", 0.5403023058681398)]
        [InlineData("dn(1,0)", 1)]
        [InlineData("θ(1)", 1)]
        public void SpecialFunctionsHaveTheirKnownValues(string formula, double value) =>
            Assert.Equal(value, Assert.IsType<Cmplx>(Calc(formula)).real(), 1e-12);

        /// <summary>
        /// Γ has a pole at 0, and β(0,1) needs Γ(0).
        /// </summary>
        [Theory]
        [InlineData("Γ(0)")]
        [InlineData("β(0,1)")]
        [InlineData("li(1)")]
        public void SpecialFunctionsRefuseArgumentsWhereTheyAreUndefined(string formula) => Assert.IsType<Err>(Calc(formula));
    }
}
