// Lists and matrices: arithmetic and their functions.
#include "mu.h"

typedef std::vector<Num> V;
typedef std::vector<cd> CV;

static Val num(const Num& n) {
  Val v;
  v.n = n;
  return v;
}
static Val lst(V a) {
  Val v;
  v.t = 1, v.a = std::move(a);
  return v;
}
static Val mat(int r, int c, V a) {
  Val v;
  v.t = 2, v.r = r, v.c = c, v.a = std::move(a);
  return v;
}
static Val eye(int n) {
  Val m = mat(n, n, V(n * n));
  for (int i = 0; i < n; i++) m.a[i * n + i] = rat(1);
  return m;
}

static Num op(char o, const Num& a, const Num& b) {
  return o == '+' ? add(a, b) : o == '-' ? sub(a, b) : o == '*' ? mul(a, b) : o == '/' ? dv(a, b) : pw(a, b);
}
static Val matmul(const Val& x, const Val& y) {
  if (x.c != y.r) fail("eng_size", "*");
  Val m = mat(x.r, y.c, V(x.r * y.c));
  for (int i = 0; i < x.r; i++)
    for (int j = 0; j < y.c; j++)
      for (int k = 0; k < x.c; k++) m.a[i * y.c + j] = add(m.a[i * y.c + j], mul(x.a[i * x.c + k], y.a[k * y.c + j]));
  return m;
}

// Reduced row echelon form over the first n columns; returns the rank, and the determinant if asked.
static int rref(Val& m, int n, Num* det = nullptr) {
  double mx = 0;
  for (auto& e : m.a) mx = std::max(mx, std::abs(e.c()));
  auto at = [&](int i, int j) -> Num& { return m.a[i * m.c + j]; };
  Num d = rat(1);
  int r = 0;
  for (int j = 0; j < n && r < m.r; j++) {
    int p = r;
    for (int i = r + 1; i < m.r; i++)
      if (std::abs(at(i, j).c()) > std::abs(at(p, j).c())) p = i;
    if (at(p, j).k == Num::IRR ? std::abs(at(p, j).z) <= 1e-11 * mx : at(p, j).zero()) continue;
    if (p != r) {
      for (int k = 0; k < m.c; k++) std::swap(at(p, k), at(r, k));
      d = neg(d);
    }
    Num pv = at(r, j);
    d = mul(d, pv);
    for (int k = 0; k < m.c; k++) at(r, k) = dv(at(r, k), pv);
    for (int i = 0; i < m.r; i++)
      if (i != r && !at(i, j).zero()) {
        Num f = at(i, j);
        for (int k = 0; k < m.c; k++) at(i, k) = sub(at(i, k), mul(f, at(r, k)));
        at(i, j) = rat(0);
      }
    r++;
  }
  if (det) *det = r == n ? d : rat(0);
  return r;
}
static Val minv(const Val& x) {
  int n = x.r;
  Val m = mat(n, 2 * n, V(2 * n * n));
  for (int i = 0; i < n; i++) {
    for (int j = 0; j < n; j++) m.a[i * 2 * n + j] = x.a[i * n + j];
    m.a[i * 2 * n + n + i] = rat(1);
  }
  if (rref(m, n) < n) fail("eng_singular");
  Val r = mat(n, n, V(n * n));
  for (int i = 0; i < n; i++)
    for (int j = 0; j < n; j++) r.a[i * n + j] = m.a[i * 2 * n + n + j];
  return r;
}
static Val mpow(Val x, const Num& e) {
  ll n;
  if (!isInt(e, &n)) fail("eng_need_int", "^");
  if (x.r != x.c) fail("eng_square", "^");
  if (n < 0) x = minv(x), n = -n;
  Val r = eye(x.r);
  for (; n; n >>= 1) {
    if (n & 1) r = matmul(r, x);
    if (n > 1) x = matmul(x, x);
  }
  return r;
}

Val binop(char o, const Val& x, const Val& y) {
  std::string s(1, o);
  if (x.t != 2 && y.t != 2) {  // numbers and lists, item by item
    if (!x.t && !y.t) return num(op(o, x.n, y.n));
    if (x.t && y.t && x.a.size() != y.a.size()) fail("eng_size", s);
    V a(std::max(x.a.size(), y.a.size()));
    for (size_t i = 0; i < a.size(); i++) a[i] = op(o, x.t ? x.a[i] : x.n, y.t ? y.a[i] : y.n);
    return lst(a);
  }
  if (o == '*' && x.t && y.t)  // a list is a row on the left, a column on the right
    return matmul(x.t == 1 ? mat(1, x.a.size(), x.a) : x, y.t == 1 ? mat(y.a.size(), 1, y.a) : y);
  if (x.t == 2 && y.t == 2 && (o == '+' || o == '-')) {
    if (x.r != y.r || x.c != y.c) fail("eng_size", s);
    Val v = x;
    for (size_t i = 0; i < v.a.size(); i++) v.a[i] = op(o, x.a[i], y.a[i]);
    return v;
  }
  if ((o == '*' && (!x.t || !y.t)) || (o == '/' && x.t == 2 && !y.t)) {
    Val v = x.t ? x : y;
    for (auto& e : v.a) e = x.t ? op(o, e, y.n) : op(o, x.n, e);
    return v;
  }
  if (o == '^' && x.t == 2 && !y.t) return mpow(x, y.n);
  fail("eng_operand", s);
}

static CV toC(const Val& x) {
  CV a;
  for (auto& e : x.a) a.push_back(e.c());
  return a;
}
static double fro(const CV& a) {
  double s = 0;
  for (auto& z : a) s += std::norm(z);
  return std::sqrt(s);
}
static Num clean(cd z, double tiny) {
  return mk(cd(std::fabs(z.real()) < tiny ? 0 : z.real(), std::fabs(z.imag()) < tiny ? 0 : z.imag()));
}
static Val fromC(int r, int c, const CV& a, double scale) {
  V v;
  for (auto& z : a) v.push_back(clean(z, 1e-14 * scale));
  return mat(r, c, v);
}

// Applies the reflection I - 2 v v* / |v|^2 (v zero before index b) from the left to rows b.. of
// the r x c matrix a, or from the right to its columns b...
static void reflect(CV& a, int r, int c, const CV& v, int b, bool right) {
  double vv = 0;
  for (size_t i = b; i < v.size(); i++) vv += std::norm(v[i]);
  if (vv == 0) return;
  for (int k = 0; k < (right ? r : c); k++) {
    cd s = 0;
    for (size_t i = b; i < v.size(); i++) s += right ? a[k * c + i] * v[i] : std::conj(v[i]) * a[i * c + k];
    for (size_t i = b; i < v.size(); i++) (right ? a[k * c + i] : a[i * c + k]) -= right ? 2.0 * s * std::conj(v[i]) / vv : 2.0 * v[i] * s / vv;
  }
}
// The Householder vector that maps column j of a (rows b..) onto a multiple of row b.
static CV house(const CV& a, int r, int c, int j, int b) {
  CV v(r);
  double al = 0;
  for (int i = b; i < r; i++) v[i] = a[i * c + j], al += std::norm(v[i]);
  v[b] += (std::abs(v[b]) > 0 ? v[b] / std::abs(v[b]) : 1.0) * std::sqrt(al);
  return v;
}

static Val qr(const Val& x, int which) {
  int m = x.r, n = x.c;
  CV R = toC(x), Qm(m * m);
  for (int i = 0; i < m; i++) Qm[i * m + i] = 1;
  for (int j = 0; j < std::min(m - 1, n); j++) {
    CV v = house(R, m, n, j, j);
    reflect(R, m, n, v, j, false), reflect(Qm, m, m, v, j, true);
  }
  for (int i = 0; i < std::min(m, n); i++) {  // a real, non-negative diagonal in R
    cd d = R[i * n + i], ph = std::abs(d) > 0 ? d / std::abs(d) : 1.0;
    for (int k = 0; k < n; k++) R[i * n + k] *= std::conj(ph);
    for (int k = 0; k < m; k++) Qm[k * m + i] *= ph;
    for (int k = 0; k < i && k < n; k++) R[i * n + k] = 0;
  }
  for (int i = n; i < m; i++)
    for (int k = 0; k < n; k++) R[i * n + k] = 0;
  return which == 1 ? fromC(m, m, Qm, 1) : fromC(m, n, R, fro(R));
}

// PA = LU by elimination, pivoting on the largest entry when the matrix has decimals.
static Val lu(const Val& x, int which) {
  int m = x.r, n = x.c;
  Val U = x, L = eye(m), P = eye(m);
  bool irr = false;
  for (auto& e : x.a) irr |= e.k == Num::IRR;
  auto at = [](Val& v, int i, int j) -> Num& { return v.a[i * v.c + j]; };
  for (int j = 0; j < std::min(m, n); j++) {
    int p = j;
    for (int i = j + 1; i < m; i++)
      if (irr ? std::abs(at(U, i, j).c()) > std::abs(at(U, p, j).c()) : at(U, p, j).zero() && !at(U, i, j).zero()) p = i;
    if (at(U, p, j).zero()) continue;
    for (int k = 0; k < std::max(m, n); k++) {
      if (k < n) std::swap(at(U, j, k), at(U, p, k));
      if (k < m) std::swap(at(P, j, k), at(P, p, k));
      if (k < j) std::swap(at(L, j, k), at(L, p, k));
    }
    for (int i = j + 1; i < m; i++) {
      Num f = dv(at(U, i, j), at(U, j, j));
      at(L, i, j) = f;
      for (int k = j; k < n; k++) at(U, i, k) = sub(at(U, i, k), mul(f, at(U, j, k)));
      at(U, i, j) = rat(0);
    }
  }
  return which == 1 ? L : which == 2 ? U : P;
}

// Eigenvalues: Hessenberg form, then shifted QR steps by Givens rotations with deflation.
static CV eigvals(int n, CV H, double scale) {
  for (int k = 0; k + 2 < n; k++) {
    CV v = house(H, n, n, k, k + 1);
    reflect(H, n, n, v, k + 1, false), reflect(H, n, n, v, k + 1, true);
  }
  auto h = [&](int i, int j) -> cd& { return H[i * n + j]; };
  CV ev, cs(n), sn(n);
  for (int m = n, it = 0; m > 0;) {
    int l = m - 1;
    while (l > 0 && std::abs(h(l, l - 1)) > std::max(1e-15 * (std::abs(h(l, l)) + std::abs(h(l - 1, l - 1))), 1e-17 * scale)) l--;
    if (l == m - 1) {
      ev.push_back(h(l, l)), m--, it = 0;
      continue;
    }
    if (++it > 1000) fail("eng_no_conv");
    cd a = h(m - 2, m - 2), b = h(m - 2, m - 1), c = h(m - 1, m - 2), d = h(m - 1, m - 1);
    cd hm = (a + d) / 2.0, disc = std::sqrt((a - d) * (a - d) / 4.0 + b * c);
    cd mu = std::abs(hm + disc - d) < std::abs(hm - disc - d) ? hm + disc : hm - disc;
    if (it % 10 == 0) mu += std::abs(c);
    for (int i = l; i < m; i++) h(i, i) -= mu;
    for (int k = l; k < m - 1; k++) {
      cd x = h(k, k), y = h(k + 1, k);
      double r = std::sqrt(std::norm(x) + std::norm(y));
      cs[k] = r > 0 ? x / r : 1.0, sn[k] = r > 0 ? y / r : 0.0;
      for (int j = k; j < m; j++) {
        cd t1 = h(k, j), t2 = h(k + 1, j);
        h(k, j) = std::conj(cs[k]) * t1 + std::conj(sn[k]) * t2, h(k + 1, j) = -sn[k] * t1 + cs[k] * t2;
      }
    }
    for (int k = l; k < m - 1; k++)
      for (int i = l; i <= k + 1; i++) {
        cd t1 = h(i, k), t2 = h(i, k + 1);
        h(i, k) = t1 * cs[k] + t2 * sn[k], h(i, k + 1) = -t1 * std::conj(sn[k]) + t2 * std::conj(cs[k]);
      }
    for (int i = l; i < m; i++) h(i, i) += mu;
  }
  return ev;
}
// A basis of the null space of A - lam I, by elimination with the given tolerance.
static std::vector<CV> nullsp(int n, CV B, cd lam, double tol) {
  std::vector<int> pc;
  for (int i = 0; i < n; i++) B[i * n + i] -= lam;
  for (int j = 0, r = 0; j < n && r < n; j++) {
    int p = r;
    for (int i = r + 1; i < n; i++)
      if (std::abs(B[i * n + j]) > std::abs(B[p * n + j])) p = i;
    if (std::abs(B[p * n + j]) <= tol) continue;
    for (int k = 0; k < n; k++) std::swap(B[p * n + k], B[r * n + k]);
    cd pv = B[r * n + j];
    for (int k = 0; k < n; k++) B[r * n + k] /= pv;
    for (int i = 0; i < n; i++) {
      cd f = B[i * n + j];
      if (i != r && f != 0.0)
        for (int k = 0; k < n; k++) B[i * n + k] -= f * B[r * n + k];
    }
    pc.push_back(j), r++;
  }
  std::vector<CV> out;
  for (int f = 0; f < n; f++)
    if (std::find(pc.begin(), pc.end(), f) == pc.end()) {
      CV v(n);
      v[f] = 1;
      for (size_t i = 0; i < pc.size(); i++) v[pc[i]] = -B[i * n + f];
      out.push_back(v);
    }
  return out;
}
// Eigenvalues (a list, largest real part first) or unit eigenvectors (the matching columns).
static Val eig(const Val& x, bool vec) {
  int n = x.r;
  CV A = toC(x);
  double s = fro(A);
  V vals;
  for (cd z : eigvals(n, A, s)) vals.push_back(clean(std::abs(z) < 1e-13 * s ? 0 : z, 0));
  std::sort(vals.begin(), vals.end(), [](const Num& a, const Num& b) {
    cd p = a.c(), q = b.c();
    return p.real() != q.real() ? p.real() > q.real() : p.imag() > q.imag();
  });
  if (!vec) return lst(vals);
  Val out = mat(n, n, V(n * n));
  for (int i = 0, j; i < n; i = j) {
    cd lam = vals[i].c();
    for (j = i; j < n && std::abs(vals[j].c() - lam) <= 1e-8 * s;) j++;
    std::vector<CV> b;
    for (double t = 1e-10; b.empty() && t < 1e-3; t *= 100) b = nullsp(n, A, lam, t * s * n);
    if (b.empty()) fail("eng_no_conv");
    for (int k = i; k < j; k++) {
      CV v = b[std::min<size_t>(k - i, b.size() - 1)];
      int big = 0;
      for (int q = 0; q < n; q++)
        if (std::abs(v[q]) > std::abs(v[big])) big = q;
      cd scale = fro(v) * v[big] / std::abs(v[big]);
      for (int q = 0; q < n; q++) out.a[q * n + k] = clean(v[q] / scale, 1e-14);
    }
  }
  return out;
}

static Num sum(const V& v) {
  Num s;
  for (auto& e : v) s = add(s, e);
  return s;
}
static Num prod(const V& v) {
  Num p = rat(1);
  for (auto& e : v) p = mul(p, e);
  return p;
}
static Num var(const V& v) {
  if (v.size() < 2) fail("eng_few");
  Num m = dv(sum(v), rat(v.size())), s;
  for (auto& e : v) {
    Num d = sub(e, m);
    s = add(s, mul(d, conj(d)));
  }
  return dv(s, rat(v.size() - 1));
}
static V sorted(const V& v, bool desc) {
  V s = v;
  std::stable_sort(s.begin(), s.end(), [desc](const Num& x, const Num& y) {
    cd a = desc ? y.c() : x.c(), b = desc ? x.c() : y.c();
    return a.real() != b.real() ? a.real() < b.real() : a.imag() < b.imag();
  });
  return s;
}
static V realSorted(const V& v) {
  for (auto& e : v) toReal(e, "");
  return sorted(v, false);
}
static Num median(const V& v, size_t b, size_t e) {
  size_t h = b + (e - b) / 2;
  return (e - b) % 2 ? v[h] : dv(add(v[h - 1], v[h]), rat(2));
}
// Q1 (part 0), Q3 (1) or the median (2) of real values.
static Num quart(const V& l, int part) {
  V v = realSorted(l);
  size_t n = v.size(), h = n / 2;
  if (part == 2 || n == 1) return median(v, 0, n);
  return part ? median(v, n - h, n) : median(v, 0, h);
}
static Num per(const Val& x) {
  int n = x.r;
  if (n > 14) fail("eng_too_big");
  Num tot;
  for (unsigned S = 1; S < (1u << n); S++) {
    Num p = rat(1);
    for (int i = 0; i < n && !p.zero(); i++) {
      Num rs;
      for (int j = 0; j < n; j++)
        if (S >> j & 1) rs = add(rs, x.a[i * n + j]);
      p = mul(p, rs);
    }
    tot = (n - __builtin_popcount(S)) % 2 ? sub(tot, p) : add(tot, p);
  }
  return tot;
}
static Val diag(const Val& x) {
  if (x.t == 1 || ((x.r == 1 || x.c == 1) && x.a.size() > 1)) {  // a vector becomes a diagonal matrix
    int n = x.a.size();
    Val m = mat(n, n, V(n * n));
    for (int i = 0; i < n; i++) m.a[i * n + i] = x.a[i];
    return m;
  }
  V d;
  for (int i = 0; i < std::min(x.r, x.c); i++) d.push_back(x.a[i * x.c + i]);
  return lst(d);
}

static const Val& M(const Val* a) {
  if (a[0].t != 2) fail("eng_need_matrix");
  return a[0];
}
static const Val& SQ(const Val* a) {
  if (M(a).r != a[0].c) fail("eng_square");
  return a[0];
}
static const V& L(const Val* a) {
  if (a[0].t != 1) fail("eng_need_list");
  if (a[0].a.empty()) fail("eng_empty");
  return a[0].a;
}
static int which(const Val& k, ll most) {
  ll n;
  if (k.t || !isInt(k.n, &n) || n < 1 || n > most) fail("eng_arg");
  return n;
}

static Val trn(const Val& x) {
  Val m = mat(x.c, x.r, V(x.a.size()));
  for (int i = 0; i < x.r; i++)
    for (int j = 0; j < x.c; j++) m.a[j * x.r + i] = x.a[i * x.c + j];
  return m;
}
static int rank(Val m) { return rref(m, m.c); }
static Num det(const Val& x) {
  Val m = x;
  Num d;
  rref(m, m.c, &d);
  return d;
}
static Num trace(const Val& x) {
  Num s;
  for (int i = 0; i < x.r; i++) s = add(s, x.a[i * x.c + i]);
  return s;
}
static Num norm(const Val& x) {
  Num s;
  for (auto& e : x.a) s = add(s, mul(e, conj(e)));
  return nsqrt(s);
}
static Num extreme(const V& l, bool most) {
  V v = realSorted(l);
  return most ? v.back() : v[0];
}

#define G(body) [](const Val* a) -> Val { return body; }
static const Fn fns[] = {
    {"trn", 1, 0, G(trn(M(a)))},
    {"det", 1, 0, G(num(det(SQ(a))))},
    {"inv", 1, 0, G(minv(SQ(a)))},
    {"tr", 1, 0, G(num(trace(SQ(a))))},
    {"rows", 1, 0, G(num(rat(M(a).r)))},
    {"cols", 1, 0, G(num(rat(M(a).c)))},
    {"rank", 1, 0, G(num(rat(rank(M(a)))))},
    {"norm", 1, 0, G(num(norm(M(a))))},
    {"diag", 1, 0, G(diag(a[0].t == 1 ? a[0] : M(a)))},
    {"per", 1, 0, G(num(per(SQ(a))))},
    {"eigVl", 1, 0, G(eig(SQ(a), false))},
    {"eigVc", 1, 0, G(eig(SQ(a), true))},
    {"LU", 2, 0, G(lu(M(a), which(a[1], 3)))},
    {"QR", 2, 0, G(qr(M(a), which(a[1], 2)))},
    {"dim", 1, 0, G(num(rat(L(a).size())))},
    {"min", 1, 0, G(num(extreme(L(a), false)))},
    {"max", 1, 0, G(num(extreme(L(a), true)))},
    {"SuMmA", 1, 0, G(num(sum(L(a)))), "Sum"},
    {"PrOiZv", 1, 0, G(num(prod(L(a)))), "Prod"},
    {"mean", 1, 0, G(num(dv(sum(L(a)), rat(a[0].a.size()))))},
    {"med", 1, 0, G(num(quart(L(a), 2)))},
    {"sortA", 1, 0, G(lst(sorted(L(a), false)))},
    {"sortD", 1, 0, G(lst(sorted(L(a), true)))},
    {"std", 1, 0, G(num(nsqrt(var(L(a)))))},
    {"var", 1, 0, G(num(var(L(a))))},
    {"Q1", 1, 0, G(num(quart(L(a), 0)))},
    {"Q3", 1, 0, G(num(quart(L(a), 1)))},
};

const Fn* valFn(const std::string& name) {
  for (const Fn& f : fns)
    if (name == f.name) return &f;
  return nullptr;
}
