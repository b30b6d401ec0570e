// Exact and approximate scalar arithmetic, and the text forms of numbers.
#include <cctype>
#include <charconv>
#include <climits>
#include <cstdlib>
#include "mu.h"

typedef __int128 L;
struct Ovf {};  // an exact result does not fit in 64 bits: fall back to doubles

void fail(const char* name, const std::string& prefix) { throw Fail{prefix, name}; }

static Q mq(L p, L q) {
  if (q < 0) p = -p, q = -q;
  L a = p < 0 ? -p : p, b = q;
  while (b) { L t = a % b; a = b; b = t; }
  if (a > 1) p /= a, q /= a;
  if (p > LLONG_MAX || p < -LLONG_MAX || q > LLONG_MAX) throw Ovf();
  return {(ll)p, (ll)q};
}
static Q qa(Q a, Q b) { return mq((L)a.p * b.q + (L)b.p * a.q, (L)a.q * b.q); }
static Q qs(Q a, Q b) { return qa(a, {-b.p, b.q}); }
static Q qm(Q a, Q b) { return mq((L)a.p * b.p, (L)a.q * b.q); }
static Q qd(Q a, Q b) { return mq((L)a.p * b.q, (L)a.q * b.p); }
static double qv(Q a) { return (double)a.p / (double)a.q; }

cd Num::c() const {
  if (k == IRR) return z;
  cd v(qv(re), qv(im));
  return k == PI ? v * M_PI : v;
}
bool Num::zero() const { return k == IRR ? z == 0.0 : re.p == 0 && im.p == 0; }
bool Num::real() const { return k == IRR ? z.imag() == 0 : im.p == 0; }

Num exact(Num::Kind k, Q re, Q im) {
  Num n;
  n.k = re.p || im.p ? k : Num::RAT;
  n.re = re, n.im = im;
  return n;
}
Num rat(ll p, ll q) { return exact(Num::RAT, mq(p, q), {0, 1}); }

// Finds p/q within rounding of x by continued fractions. q stays small enough (at most qmax)
// that a chance match of a value that is not such a fraction is rare.
bool snap(double x, Q& r, ll qmax) {
  double y0 = std::fabs(x), y = y0;
  if (x == 0) { r = {0, 1}; return true; }
  if (y0 > 2.5e7) return false;
  qmax = std::min<ll>(qmax, std::sqrt(2.5e7 / y0));
  ll h0 = 0, h1 = 1, k0 = 1, k1 = 0;
  for (int i = 0; i < 40; i++) {
    double a = std::floor(y);
    if (k1 && a > qmax) return false;
    ll k = (ll)a * k1 + k0;
    if (k > qmax) return false;
    ll h = (ll)a * h1 + h0;
    if (std::fabs(y0 - (double)h / k) <= 4e-14 * y0) { r = {x < 0 ? -h : h, k}; return true; }
    h0 = h1, h1 = h, k0 = k1, k1 = k;
    if (y == a) return false;
    y = 1 / (y - a);
  }
  return false;
}

Num mk(cd z) {
  double r = z.real(), i = z.imag();
  if (std::isnan(r) || std::isnan(i)) fail("eng_undefined");
  if (std::isinf(r) || std::isinf(i)) fail("eng_overflow");
  double m = std::max(std::fabs(r), std::fabs(i));
  if (std::fabs(r) < 1e-14 * m) r = 0;
  if (std::fabs(i) < 1e-14 * m) i = 0;
  Q a, b;
  if (snap(r, a) && snap(i, b)) return exact(Num::RAT, a, b);
  Num n;
  n.k = Num::IRR;
  n.z = cd(r + 0.0, i + 0.0);
  return n;
}

Num neg(const Num& a) {
  Num n = a;
  n.re.p = -a.re.p, n.im.p = -a.im.p, n.z = -a.z;
  return n;
}
Num conj(const Num& a) {
  Num n = a;
  n.im.p = -a.im.p, n.z = std::conj(a.z);
  return n;
}

Num add(const Num& a, const Num& b) {
  if (a.zero()) return b;
  if (b.zero()) return a;
  if (a.k == b.k && a.k != Num::IRR) try {
      return exact(a.k, qa(a.re, b.re), qa(a.im, b.im));
    } catch (Ovf&) {}
  return mk(a.c() + b.c());
}
Num sub(const Num& a, const Num& b) { return add(a, neg(b)); }

Num mul(const Num& a, const Num& b) {
  if (a.zero() || b.zero()) return rat(0);
  if (a.k != Num::IRR && b.k != Num::IRR && !(a.k == Num::PI && b.k == Num::PI)) try {
      return exact(a.k == Num::PI || b.k == Num::PI ? Num::PI : Num::RAT, qs(qm(a.re, b.re), qm(a.im, b.im)),
                   qa(qm(a.re, b.im), qm(a.im, b.re)));
    } catch (Ovf&) {}
  return mk(a.c() * b.c());
}

Num dv(const Num& a, const Num& b) {
  if (b.zero()) fail("eng_div_zero");
  if (a.zero()) return rat(0);
  if (a.k != Num::IRR && b.k != Num::IRR && !(a.k == Num::RAT && b.k == Num::PI)) try {
      Q d = qa(qm(b.re, b.re), qm(b.im, b.im));
      return exact(a.k == b.k ? Num::RAT : Num::PI, qd(qa(qm(a.re, b.re), qm(a.im, b.im)), d),
                   qd(qs(qm(a.im, b.re), qm(a.re, b.im)), d));
    } catch (Ovf&) {}
  return mk(a.c() / b.c());
}

bool isInt(const Num& a, ll* n) {
  if (a.k != Num::RAT || a.im.p || a.re.q != 1) return false;
  if (n) *n = a.re.p;
  return true;
}

Num pw(const Num& a, const Num& b) {
  ll n;
  if (isInt(b, &n)) {
    if (a.zero()) {
      if (n > 0) return rat(0);
      fail(n ? "eng_div_zero" : "eng_undefined");
    }
    Num r = rat(1), x = n < 0 ? dv(rat(1), a) : a;
    for (unsigned long long m = n < 0 ? -n : n; m; m >>= 1) {
      if (m & 1) r = mul(r, x);
      if (m > 1) x = mul(x, x);
    }
    return r;
  }
  if (a.zero()) {
    if (b.c().real() > 0) return rat(0);
    fail("eng_undefined");
  }
  cd x = a.c(), y = b.c();
  if (x.imag() == 0 && y.imag() == 0 && x.real() > 0) return mk(std::pow(x.real(), y.real()));
  return mk(std::pow(x, y));
}

Num nabs(const Num& a) {
  if (a.k != Num::IRR && a.real()) return exact(a.k, {a.re.p < 0 ? -a.re.p : a.re.p, a.re.q}, {0, 1});
  return mk(std::abs(a.c()));
}

Num nsqrt(const Num& a) {
  cd x = a.c();
  return mk(x.imag() == 0 && x.real() >= 0 ? cd(std::sqrt(x.real())) : std::sqrt(x));
}

Num floorN(const Num& a) {
  if (a.k == Num::RAT) {
    ll p = a.re.p, q = a.re.q;
    return rat(p >= 0 ? p / q : -((-p + q - 1) / q));
  }
  return mk(std::floor(a.c().real()));
}

double toReal(const Num& a, const std::string& f) {
  if (!a.real()) fail("eng_real", f);
  return a.c().real();
}

// One part of a stored number: "p/q", "p" or a decimal. Returns true when exact.
static bool part(const std::string& s, Q& q, double& d) {
  size_t sl = s.find('/');
  std::string a = s.substr(0, sl), b = sl == std::string::npos ? "1" : s.substr(sl + 1);
  ll x, y;
  auto num = [](const std::string& t, ll& v) {
    auto r = std::from_chars(t.data(), t.data() + t.size(), v);
    return r.ec == std::errc() && r.ptr == t.data() + t.size();
  };
  try {
    if (num(a, x) && num(b, y) && y) { q = mq(x, y); return true; }
  } catch (Ovf&) {}
  auto dbl = [](const std::string& t) {
    double v = NAN;
    const char* p = t.c_str() + (t[0] == '+');
    auto r = std::from_chars(p, t.c_str() + t.size(), v);
    if (r.ec != std::errc() || r.ptr != t.c_str() + t.size()) fail("eng_data");
    return v;
  };
  d = dbl(a) / (sl == std::string::npos ? 1 : dbl(b));
  return false;
}

Num parseNum(const std::string& r, const std::string& i, int t) {
  Q a, b;
  double x = 0, y = 0;
  bool ea = part(r, a, x), eb = part(i, b, y);
  if (t != 1 && t != 3 && ea && eb) return exact(t == 2 ? Num::PI : Num::RAT, a, b);
  cd v(ea ? qv(a) : x, eb ? qv(b) : y);
  return mk(t == 2 ? v * M_PI : v);
}

// A decimal number of the expression, exact when it fits in 64 bits.
Num parseLiteral(const char*& s) {
  const char* b = s;
  std::string dig;
  long frac = 0, ex = 0;
  bool dot = false;
  for (; isdigit((unsigned char)*s) || (*s == '.' && !dot); s++)
    if (*s == '.') dot = true;
    else {
      if (dig.size() || *s != '0') dig += *s;
      frac += dot;
    }
  if (s == b || (s == b + 1 && dot)) fail("eng_syntax");
  if ((*s == 'e' || *s == 'E') && (isdigit((unsigned char)s[1]) || ((s[1] == '+' || s[1] == '-') && isdigit((unsigned char)s[2])))) {
    char* e;
    ex = std::max(-100000L, std::min(100000L, strtol(s + 1, &e, 10)));
    s = e;
  }
  ex -= frac;
  if (dig.empty()) return rat(0);
  if (dig.size() <= 18 && ex >= -18 && ex <= 18) try {
      L m = std::stoll(dig), p = 1;
      for (long i = 0; i < (ex < 0 ? -ex : ex); i++) p *= 10;
      return exact(Num::RAT, ex < 0 ? mq(m, p) : mq(m * p, 1), {0, 1});
    } catch (Ovf&) {}
  double v;
  if (std::from_chars(b, s, v).ec != std::errc()) fail("eng_overflow");
  return mk(v);
}

static std::string dbl(double v, int digits) {
  char b[64];
  for (int p = std::min(digits, 15);; p++) {
    auto r = std::to_chars(b, b + 63, v, std::chars_format::general, p);
    *r.ptr = 0;
    double back;
    std::from_chars(b, r.ptr, back);
    if (p >= digits || back == v) return b;
  }
}
static std::string fq(Q a) { return std::to_string(a.p) + "/" + std::to_string(a.q); }

std::string fmt(const Num& n, int digits) {
  if (n.k == Num::IRR)
    return "{\"r\":\"" + dbl(n.z.real(), digits) + "\",\"i\":\"" + dbl(n.z.imag(), digits) + "\",\"t\":1}";
  return "{\"r\":\"" + fq(n.re) + "\",\"i\":\"" + fq(n.im) + "\",\"t\":" + (n.k == Num::PI ? "2}" : "0}");
}
