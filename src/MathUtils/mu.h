// Native math core of the calculator (libMathUtils.so): shared types.
// Everything but MyMathCalculate is hidden, so the library exports that one symbol.
#pragma once
#include <algorithm>
#include <cmath>
#include <complex>
#include <string>
#include <vector>
#pragma GCC visibility push(hidden)

typedef long long ll;
typedef std::complex<double> cd;

// An engine error, sent back as "prefix|name"; name is an Android string resource.
struct Fail { std::string prefix, name; };
[[noreturn]] void fail(const char* name, const std::string& prefix = "");

struct Q { ll p, q; };  // reduced fraction, q > 0

// A number as the app stores it: an exact complex fraction (RAT), the same times pi (PI),
// or a complex double (IRR).
struct Num {
  enum Kind { RAT, PI, IRR } k = RAT;
  Q re{0, 1}, im{0, 1};
  cd z;
  cd c() const;  // numeric value
  bool zero() const;
  bool real() const;
};

// A calculation value: a number (t 0), a list (t 1, items in a) or a matrix
// (t 2, r x c items in a, row by row).
struct Val {
  int t = 0;
  Num n;
  std::vector<Num> a;
  int r = 0, c = 0;
};

extern thread_local int g_ang;  // 1 radians, 2 degrees, 3 grads

Num rat(ll p, ll q = 1);
Num exact(Num::Kind k, Q re, Q im);
Num mk(cd z);  // a double result, made exact when it is within rounding of a simple fraction
bool snap(double x, Q& r, ll qmax = 10000);
Num neg(const Num& a);
Num add(const Num& a, const Num& b);
Num sub(const Num& a, const Num& b);
Num mul(const Num& a, const Num& b);
Num dv(const Num& a, const Num& b);
Num pw(const Num& a, const Num& b);
Num conj(const Num& a);
Num nabs(const Num& a);
Num nsqrt(const Num& a);
Num floorN(const Num& a);
bool isInt(const Num& a, ll* n = nullptr);
double toReal(const Num& a, const std::string& f);
Num parseNum(const std::string& r, const std::string& i, int t);
Num parseLiteral(const char*& s);
std::string fmt(const Num& n, int digits);

typedef Num (*SF)(const Num*);
typedef Val (*VF)(const Val*);
struct Fn {
  const char* name;
  int arity;
  SF s;
  VF v = nullptr;
  const char* shown = nullptr;  // the name shown in errors, when not the name itself
};
const Fn* scalarFn(const std::string& name);
const Fn* valFn(const std::string& name);
Val binop(char op, const Val& x, const Val& y);
