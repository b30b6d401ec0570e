// Functions of numbers: elementary and special. A failure without a prefix gets the
// function's name as prefix from the caller.
#include <chrono>
#include <random>
#include "mu.h"

thread_local int g_ang = 1;
static const double EG = 0.57721566490153286061;  // Euler's constant

static double re(const Num& a) { return toReal(a, ""); }
static Num ratio(const Num& a, const Num& b) {
  if (b.zero()) fail("eng_undefined");
  return dv(a, b);
}

// Angles: an exact angle in degrees or grads becomes an exact multiple of pi.
static Num unit() { return g_ang == 1 ? rat(1) : exact(Num::PI, {1, g_ang == 2 ? 180 : 200}, {0, 1}); }
static Num angle(cd r) {
  Q q;
  return dv(r.imag() == 0 && snap(r.real() / M_PI, q, 12) ? exact(Num::PI, q, {0, 1}) : mk(r), unit());
}
static Num sico(const Num& x, int cosine) {
  Num r = mul(x, unit());
  if (r.k == Num::PI && !r.im.p && r.re.q <= 2) {  // a multiple of pi/2
    ll n = ((r.re.q == 1 ? 2 * (r.re.p % 2) : r.re.p % 4) + cosine + 4) % 4;
    return rat(n == 1 ? 1 : n == 3 ? -1 : 0);
  }
  return mk(cosine ? std::cos(r.c()) : std::sin(r.c()));
}
static cd nz(const Num& a) {
  if (a.zero()) fail("eng_undefined");
  return a.c();
}
static cd inv(const Num& a) { return 1.0 / nz(a); }
static Num lnN(const Num& x) {
  cd v = nz(x);
  return mk(v.imag() == 0 && v.real() > 0 ? cd(std::log(v.real())) : std::log(v));
}

static Num fact(const Num* a) {
  ll n;
  if (!isInt(a[0], &n) || n < 0) fail("eng_need_nat");
  if (n > 20) return mk(std::tgamma(n + 1.0));
  ll r = 1;
  for (ll i = 2; i <= n; i++) r *= i;
  return rat(r);
}
static Num comb(const Num* a, bool c) {
  ll n, r;
  if (!isInt(a[0], &n) || !isInt(a[1], &r) || n < 0 || r < 0) fail("eng_need_nat");
  if (r > n) return rat(0);
  if (c && r > n - r) r = n - r;
  __int128 v = 1;
  for (ll i = 0; i < r && v <= 0x7fffffffffffffffLL; i++) v = v * (n - i) / (c ? i + 1 : 1);
  if (v <= 0x7fffffffffffffffLL) return rat((ll)v);
  return mk(std::exp(std::lgamma(n + 1.0) - std::lgamma(n - r + 1.0) - (c ? std::lgamma(r + 1.0) : 0)));
}
static Num nint(const Num* a) {
  if (a[0].k == Num::RAT) return exact(Num::RAT, {a[0].re.p / a[0].re.q, 1}, {a[0].im.p / a[0].im.q, 1});
  cd v = a[0].c();
  return mk(cd(std::trunc(v.real()), std::trunc(v.imag())));
}
static Num part(const Num& a, bool imag) {
  return a.k == Num::IRR ? mk(imag ? a.z.imag() : a.z.real()) : exact(a.k, imag ? a.im : a.re, {0, 1});
}

// Orthogonal polynomials by their three-term recurrences, exact for exact x.
static Num poly(char f, const Num& nn, const Num& x) {
  ll n;
  if (!isInt(nn, &n) || n < 0) fail("eng_need_nat");
  if (n > 1000000) fail("eng_too_big");
  Num p0 = rat(1), two = rat(2), p1 = f == 'h' || f == 'u' ? mul(two, x) : f == 'l' ? sub(rat(1), x) : x;
  if (!n) return p0;
  for (ll k = 1; k < n; k++) {
    Num K = rat(k), p2 = f == 'h' ? sub(mul(mul(two, x), p1), mul(rat(2 * k), p0))
                  : f == 'l' ? dv(sub(mul(sub(rat(2 * k + 1), x), p1), mul(K, p0)), rat(k + 1))
                  : f == 'p' ? dv(sub(mul(mul(rat(2 * k + 1), x), p1), mul(K, p0)), rat(k + 1))
                             : sub(mul(mul(two, x), p1), p0);
    p0 = p1, p1 = p2;
  }
  return p1;
}

static double digamma(double x) {
  if (x <= 0 && x == std::floor(x)) fail("eng_undefined");
  if (x < 0) return digamma(1 - x) - M_PI / std::tan(M_PI * (x - std::round(x)));
  double r = 0;
  for (; x < 10; x++) r -= 1 / x;
  double f = 1 / (x * x);
  return r + std::log(x) - 0.5 / x -
         f * (1.0 / 12 - f * (1.0 / 120 - f * (1.0 / 252 - f * (1.0 / 240 - f * (1.0 / 132 - f * 691.0 / 32760)))));
}

// Power series of Si and Ci - gamma - ln x, or (hyp) of Shi and Chi - gamma - ln x.
static void trigInt(double x, bool hyp, double& odd, double& even) {
  double t = 1;
  odd = even = 0;
  for (int n = 1; n < 2000; n++) {
    t *= x / n;
    double v = (hyp || (n / 2) % 2 == 0 ? t : -t) / n;
    (n % 2 ? odd : even) += v;
    if (n > std::fabs(x) && std::fabs(v) <= 1e-17 * (std::fabs(odd) + std::fabs(even))) break;
  }
}
// E1(i x) for x > 2 by its continued fraction: -Ci(x) + i (Si(x) - pi/2).
static cd e1i(double x) {
  cd b(1, x), c = 1e300, d = 1.0 / b, h = d;
  for (int i = 2; i < 1000; i++) {
    double a = -(double)(i - 1) * (i - 1);
    b += 2.0, d = 1.0 / (a * d + b), c = b + a / c;
    cd del = c * d;
    h *= del;
    if (std::abs(del - 1.0) < 4e-16) break;
  }
  return h * cd(std::cos(x), -std::sin(x));
}
static double Si(double x) {
  double o, e, ax = std::fabs(x);
  if (ax <= 2) return trigInt(x, false, o, e), o;
  return std::copysign(M_PI_2 + e1i(ax).imag(), x);
}
static double Shi(double x) {
  double o, e;
  return trigInt(x, true, o, e), o;
}
static double Ci(double x, bool hyp) {
  double o, e;
  if (x <= 0) fail("eng_undefined");
  if (x > 2 && !hyp) return -e1i(x).real();
  trigInt(x, hyp, o, e);
  return EG + std::log(x) + e;
}

// C(x) + i S(x), the Fresnel integrals of cos and sin(pi t^2 / 2).
static cd fresnel(double x) {
  double ax = std::fabs(x), t = M_PI_2 * ax * ax;
  cd r, term = 1;
  if (ax < 1.8) {  // x * sum (i t)^n / (n! (2n + 1))
    for (int n = 0; n < 100 && std::abs(term) > 1e-18; n++) r += term / (2.0 * n + 1), term *= cd(0, t) / (n + 1.0);
    r *= ax;
  } else {  // erfc by its continued fraction, C + i S = (1 + i)/2 erf((1 - i) x sqrt(pi)/2)
    cd b(1, -2 * t), c = 1e300, d = 1.0 / b, h = d;
    for (int k = 1; k < 1000; k++) {
      double a = -(2.0 * k - 1) * (2.0 * k);
      b += 4.0, d = 1.0 / (a * d + b), c = b + a / c;
      cd del = c * d;
      h *= del;
      if (std::abs(del - 1.0) < 4e-16) break;
    }
    r = cd(0.5, 0.5) * (1.0 - cd(std::cos(t), std::sin(t)) * h * cd(ax, -ax));
  }
  return x < 0 ? -r : r;
}

// Dawson's integral: series near 0, Rybicki's sum, asymptotic series far out.
static double dawson(double x) {
  double ax = std::fabs(x), s = 0;
  if (ax < 0.5) {
    double t = x;
    for (int n = 1; n < 40; n++) s += t, t *= -2 * x * x / (2 * n + 1);
    return s;
  }
  if (ax > 1e3) return (1 + (1 + 1.5 / (x * x)) / (2 * x * x)) / (2 * x);
  const double H = 0.2;
  int n0 = 2 * (int)(0.5 * ax / H + 0.5);
  double xp = ax - n0 * H, e1 = std::exp(2 * xp * H), e2 = e1 * e1, d1 = n0 + 1, d2 = d1 - 2;
  for (int i = 1; i <= 25; i++, d1 += 2, d2 -= 2, e1 *= e2)
    s += std::exp(-(2 * i - 1) * H * (2 * i - 1) * H) * (e1 / d1 + 1 / (d2 * e1));
  return std::copysign(s * std::exp(-xp * xp) / std::sqrt(M_PI), x);
}

// Airy Ai and Bi from Bessel functions of order 1/3.
static double airy(bool b, double x) {
  if (x == 0) return b ? 0.614926627446000735150922 : 0.355028053887817239260063;
  double y = std::fabs(x), s = std::sqrt(y / 3), z = 2.0 / 3 * y * std::sqrt(y), v = 1.0 / 3;
  if (x > 0) {
    double K = std::cyl_bessel_k(v, z);
    return b ? s * (2 * std::cyl_bessel_i(v, z) + std::sqrt(3.0) / M_PI * K) : s / M_PI * K;
  }
  double J = std::cyl_bessel_j(v, z), Y = std::cyl_neumann(v, z);
  return b ? -s / 2 * (J + std::sqrt(3.0) * Y) : s / 2 * (std::sqrt(3.0) * J - Y);
}

// Bessel functions J, Y, I, K of any real order, for the arguments where they are real.
static double bes(char k, double nu, double x) {
  bool in = nu == std::floor(nu);
  double sg = in && std::fmod(nu, 2) != 0 ? -1 : 1;
  if (nu < 0) {
    if (in) return (k == 'j' || k == 'y' ? sg : 1) * bes(k, -nu, x);
    double s = std::sin(-M_PI * nu), c = std::cos(M_PI * nu);
    if (k == 'k') return bes(k, -nu, x);
    if (k == 'i') return bes('i', -nu, x) + 2 / M_PI * s * bes('k', -nu, x);
    double j = bes('j', -nu, x), y = bes('y', -nu, x);
    return k == 'j' ? c * j - s * y : s * j + c * y;
  }
  if (x < 0) {
    if (!in || k == 'y' || k == 'k') fail("eng_undefined");
    return sg * bes(k, nu, -x);
  }
  if (x == 0 && (k == 'y' || k == 'k')) fail("eng_undefined");
  return k == 'j' ? std::cyl_bessel_j(nu, x) : k == 'y' ? std::cyl_neumann(nu, x)
       : k == 'i' ? std::cyl_bessel_i(nu, x) : std::cyl_bessel_k(nu, x);
}

// Jacobi elliptic sn (w 0), cn (1), dn (2) of modulus k, by the AGM (Abramowitz-Stegun 16.4).
static double jac(int w, double u, double k) {
  double m = k * k;
  if (m > 1) {
    k = std::fabs(k);
    double v = jac(w ? 3 - w : 0, u * k, 1 / k);
    return w ? v : v / k;
  }
  if (m == 1) return w ? 1 / std::cosh(u) : std::tanh(u);
  double a[40], c[40], b = std::sqrt(1 - m);
  int n = 0;
  for (a[0] = 1, c[0] = std::sqrt(m); n < 38 && c[n] > 1e-16; n++)
    a[n + 1] = (a[n] + b) / 2, c[n + 1] = (a[n] - b) / 2, b = std::sqrt(a[n] * b);
  double phi = std::ldexp(a[n] * u, n);
  for (int i = n; i > 0; i--) phi = (phi + std::asin(c[i] / a[i] * std::sin(phi))) / 2;
  double s = std::sin(phi);
  return w == 0 ? s : w == 1 ? std::cos(phi) : std::sqrt(1 - m * s * s);
}

// The Heaviside step: 0 below zero, 1/2 at zero, 1 above.
static Num theta(const Num* a) {
  double x = re(a[0]);
  return x < 0 ? rat(0) : x > 0 ? rat(1) : rat(1, 2);
}

static Num gam(const Num* a) {
  ll n;
  double x = re(a[0]);
  if (isInt(a[0], &n)) {
    if (n <= 0) fail("eng_undefined");
    Num m = rat(n - 1);
    return fact(&m);
  }
  return mk(std::tgamma(x));
}
static Num beta(const Num* a) {
  double x = re(a[0]), y = re(a[1]);
  auto pole = [](double v) { return v <= 0 && v == std::floor(v); };
  if (pole(x) || pole(y)) fail("eng_undefined");
  if (x > 0 && y > 0) return mk(std::beta(x, y));
  return pole(x + y) ? rat(0) : mk(std::tgamma(x) * std::tgamma(y) / std::tgamma(x + y));
}
static Num li(const Num* a) {
  double x = re(a[0]);
  if (x < 0 || x == 1) fail("eng_undefined");
  return x == 0 ? rat(0) : mk(std::expint(std::log(x)));
}
static Num nmod(const Num* a) {
  re(a[0]), re(a[1]);
  return sub(a[0], mul(a[1], floorN(dv(a[0], a[1]))));
}
static Num ei(const Num* a) {
  if (a[0].zero()) fail("eng_undefined");
  return mk(std::expint(re(a[0])));
}
static Num ell(const Num* a, bool second) {
  double k = std::fabs(re(a[0]));
  if (k > 1 || (k == 1 && !second)) fail("eng_undefined");
  return k == 1 ? rat(1) : mk(second ? std::comp_ellint_2(k) : std::comp_ellint_1(k));
}
static Num cheb(const Num* a) {
  ll k;
  if (!isInt(a[0], &k) || k < 1 || k > 2) fail("eng_arg");
  return poly(k == 1 ? 't' : 'u', a[1], a[2]);
}
static Num nrand(const Num*) {
  thread_local std::mt19937_64 g(std::chrono::steady_clock::now().time_since_epoch().count());
  return mk(std::uniform_real_distribution<double>(0, 1)(g));
}

#define F(body) [](const Num* a) -> Num { return body; }
#define R(i) re(a[i])
static const Fn fns[] = {
    {"sin", 1, F(sico(a[0], 0))},
    {"cos", 1, F(sico(a[0], 1))},
    {"tan", 1, F(ratio(sico(a[0], 0), sico(a[0], 1)))},
    {"cot", 1, F(ratio(sico(a[0], 1), sico(a[0], 0)))},
    {"sec", 1, F(ratio(rat(1), sico(a[0], 1)))},
    {"csc", 1, F(ratio(rat(1), sico(a[0], 0)))},
    {"asin", 1, F(angle(std::asin(a[0].c())))},
    {"acos", 1, F(angle(std::acos(a[0].c())))},
    {"atan", 1, F(angle(std::atan(a[0].c())))},
    {"acot", 1, F(angle(a[0].zero() ? cd(M_PI_2) : std::atan(inv(a[0]))))},
    {"asec", 1, F(angle(std::acos(inv(a[0]))))},
    {"acsc", 1, F(angle(std::asin(inv(a[0]))))},
    {"sh", 1, F(mk(std::sinh(a[0].c())))},
    {"ch", 1, F(mk(std::cosh(a[0].c())))},
    {"th", 1, F(mk(std::tanh(a[0].c())))},
    {"sech", 1, F(ratio(rat(1), mk(std::cosh(a[0].c()))))},
    {"csch", 1, F(ratio(rat(1), mk(std::sinh(a[0].c()))))},
    {"ash", 1, F(mk(std::asinh(a[0].c())))},
    {"ach", 1, F(mk(std::acosh(a[0].c())))},
    {"ath", 1, F(mk(std::atanh(a[0].c())))},
    {"asech", 1, F(mk(std::acosh(inv(a[0]))))},
    {"acsch", 1, F(mk(std::asinh(inv(a[0]))))},
    {"ln", 1, F(lnN(a[0]))},
    {"lg", 1, F(ratio(lnN(a[0]), mk(std::log(10.0))))},
    {"log", 2, F(ratio(lnN(a[1]), lnN(a[0])))},
    {"exp", 1, F(mk(std::exp(a[0].c())))},
    {"sqrt", 1, F(nsqrt(a[0]))},
    {"abs", 1, F(nabs(a[0]))},
    {"arg", 1, F(angle(std::arg(nz(a[0]))))},
    {"re", 1, F(part(a[0], false))},
    {"im", 1, F(part(a[0], true))},
    {"conj", 1, F(conj(a[0]))},
    {"sign", 1, F(a[0].zero() ? rat(0) : dv(a[0], nabs(a[0])))},
    {"int", 1, F(nint(a))},
    {"frac", 1, F(sub(a[0], nint(a)))},
    {"mod", 2, nmod},
    {"factor", 1, fact},
    {"nPr", 2, F(comb(a, false))},
    {"nCr", 2, F(comb(a, true))},
    {"rand", 1, nrand},
    {"GaMmA", 1, gam, 0, "Gamma"},
    {"BeTa", 2, beta, 0, "Beta"},
    {"psi", 1, F(mk(digamma(R(0))))},
    {"erf", 1, F(mk(std::erf(R(0))))},
    {"ei", 1, ei},
    {"li", 1, li},
    {"si", 1, F(mk(Si(R(0))))},
    {"ci", 1, F(mk(Ci(R(0), false)))},
    {"shi", 1, F(mk(Shi(R(0))))},
    {"chi", 1, F(mk(Ci(R(0), true)))},
    {"sf", 1, F(mk(fresnel(R(0)).imag()))},
    {"cf", 1, F(mk(fresnel(R(0)).real()))},
    {"daw", 1, F(mk(dawson(R(0))))},
    {"ai", 1, F(mk(airy(false, R(0))))},
    {"bi", 1, F(mk(airy(true, R(0))))},
    {"jb", 2, F(mk(bes('j', R(0), R(1))))},
    {"yb", 2, F(mk(bes('y', R(0), R(1))))},
    {"ib", 2, F(mk(bes('i', R(0), R(1))))},
    {"kb", 2, F(mk(bes('k', R(0), R(1))))},
    {"hi", 2, F(poly('h', a[0], a[1]))},
    {"lag", 2, F(poly('l', a[0], a[1]))},
    {"leg", 2, F(poly('p', a[0], a[1]))},
    {"cheb", 3, cheb},
    {"ke", 1, F(ell(a, false))},
    {"ee", 1, F(ell(a, true))},
    {"sn", 2, F(mk(jac(0, R(0), R(1))))},
    {"cn", 2, F(mk(jac(1, R(0), R(1))))},
    {"dn", 2, F(mk(jac(2, R(0), R(1))))},
    {"TeTa", 1, theta, 0, "theta"},
};

const Fn* scalarFn(const std::string& name) {
  for (const Fn& f : fns)
    if (name == f.name) return &f;
  return nullptr;
}
