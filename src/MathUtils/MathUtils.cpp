// Entry point of libMathUtils.so: reads the stored values and the expression, evaluates it and
// writes the result as the JSON the app reads (Mth.MthFromStr in MatrixSetup.cs).
#include <cctype>
#include <cstring>
#include "mu.h"

namespace {

// The app's JSON of a number {"r":"..","i":"..","t":n}, lists of them and lists of lists;
// a number may also come as a JSON string holding that text.
struct Json {
  const char* s;
  void ws() {
    while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
  }
  bool eat(char c) {
    ws();
    return *s == c ? (s++, true) : false;
  }
  void need(char c) {
    if (!eat(c)) fail("eng_data");
  }
  std::string str() {
    std::string r;
    for (need('"'); *s && *s != '"'; r += *s++)
      if (*s == '\\' && s[1]) s++;
    need('"');
    return r;
  }
  Num num() {
    ws();
    if (*s == '"') {
      std::string t = str();
      Json j{t.c_str()};
      Num n = j.num();
      j.end();
      return n;
    }
    static const char* kinds[] = {"RATIONAL", "IRRATIONAL", "PI", "EXP"};
    std::string r = "?", i = "?";
    int t = -1;
    need('{');
    do {
      std::string k = str(), v;
      need(':'), ws();
      if (*s == '"') v = str();
      else
        while (*s && *s != ',' && *s != '}' && *s != ' ') v += *s++;
      if (k == "r") r = v;
      if (k == "i") i = v;
      for (int n = 0; k == "t" && n < 4; n++)
        if (v == kinds[n] || v == std::to_string(n)) t = n;
    } while (eat(','));
    need('}');
    if (r == "?" || i == "?" || t < 0) fail("eng_data");
    return parseNum(r, i, t);
  }
  std::vector<Num> list() {
    std::vector<Num> v;
    need('[');
    if (eat(']')) return v;
    do v.push_back(num());
    while (eat(','));
    need(']');
    return v;
  }
  void end() {
    ws();
    if (*s) fail("eng_data");
  }
};

// The five '%'-separated sections of vars: variables (ans last), lists (List ans last),
// matrices (Mat ans at 26), list literals, matrix literals; items are '|'-separated.
struct Data {
  std::vector<std::string> sec[5];
  explicit Data(const char* v) {
    int k = 0;
    for (std::string cur;; v++) {
      if (*v && (*v != '%' || k == 4)) {
        cur += *v;
        continue;
      }
      for (size_t b = 0, e = 0; !cur.empty() && e != std::string::npos; b = e + 1)
        e = cur.find('|', b), sec[k].push_back(cur.substr(b, e - b));
      cur.clear();
      if (!*v) break;
      k++;
    }
  }
  Val get(int k, int i, const std::string& shown) {
    Val v;
    try {
      if (i < 0 || i >= (int)sec[k].size()) fail("eng_empty");
      Json j{sec[k][i].c_str()};
      if (k == 0) v.n = j.num();
      else if (k % 2) v.t = 1, v.a = j.list();
      else if (j.eat('n')) fail("eng_empty");
      else {
        v.t = 2;
        j.need('[');
        do {
          std::vector<Num> row = j.list();
          if (v.r && (int)row.size() != v.c) fail("eng_data");
          v.c = row.size(), v.r++, v.a.insert(v.a.end(), row.begin(), row.end());
        } while (j.eat(','));
        j.need(']');
      }
      j.end();
      if (v.t && v.a.empty()) fail("eng_empty");
    } catch (Fail& f) {
      if (f.prefix.empty()) f.prefix = shown;
      throw;
    }
    return v;
  }
};

Val num(const Num& n) {
  Val v;
  v.n = n;
  return v;
}

// Recursive descent: + - below * / below unary signs below ^ (right-associative).
struct Parser {
  Data& d;
  const char* s;
  int depth = 0;

  void ws() {
    while (*s == ' ') s++;
  }
  bool eat(char c) {
    ws();
    return *s == c ? (s++, true) : false;
  }
  Val expr() {
    Val v = term();
    for (ws(); *s == '+' || *s == '-'; ws()) {
      char o = *s++;
      v = binop(o, v, term());
    }
    return v;
  }
  Val term() {
    Val v = unary();
    for (ws(); *s == '*' || *s == '/'; ws()) {
      char o = *s++;
      v = binop(o, v, unary());
    }
    return v;
  }
  Val unary() {
    if (++depth > 200) fail("eng_too_big");
    Val v;
    ws();
    if (*s == '-' || *s == '+') {
      char o = *s++;
      v = unary();
      if (o == '-') v = binop('*', num(rat(-1)), v);
    } else {
      v = primary();
      if (eat('^')) v = binop('^', v, unary());
    }
    depth--;
    return v;
  }
  Val primary() {
    ws();
    if (eat('(')) {
      Val v = expr();
      if (!eat(')')) fail("eng_syntax");
      return v;
    }
    if (isdigit((unsigned char)*s) || *s == '.') return num(parseLiteral(s));
    if (!isalpha((unsigned char)*s)) fail("eng_syntax");
    std::string id;
    while (isalnum((unsigned char)*s) || *s == '_') id += *s++;
    if (id.size() > 20) fail("eng_unknown");
    if (!eat('(')) return name(id);
    std::vector<Val> args;
    if (!eat(')')) {
      do args.push_back(expr());
      while (eat(','));
      if (!eat(')')) fail("eng_syntax");
    }
    return call(id, args);
  }
  Val name(const std::string& id) {
    char x = id.back();
    int n = x - 'A';
    bool letter = x >= 'A' && x <= 'Z';
    if (id == "pi") return num(exact(Num::PI, {1, 1}, {0, 1}));
    if (id == "e") return num(mk(M_E));
    if (id == "ii") return num(exact(Num::RAT, {0, 1}, {1, 1}));
    if (id == "ans") return d.get(0, (int)d.sec[0].size() - 1, "ans");
    if (id == "Mat_Ans") return d.get(2, 26, "Mat(ans)");
    if (id == "List_Ans") return d.get(1, (int)d.sec[1].size() - 1, "List(ans)");
    if (letter && id.size() == 1) return d.get(0, n, id);
    std::string stem = id.substr(0, id.size() - 1), shown = "(" + id.substr(id.size() - 1) + ")";
    if (letter && stem == "Mat") return d.get(2, n, "Mat" + shown);
    if (letter && stem == "List") return d.get(1, n, "List" + shown);
    if (letter && stem == "Matr") return d.get(4, n, "[[ ]]");
    if (letter && stem == "Listr") return d.get(3, n, "{ }");
    fail("eng_unknown", id);
  }
  Val call(const std::string& id, std::vector<Val>& a) {
    const Fn* f = scalarFn(id);
    if (!f && !(f = valFn(id))) fail("eng_unknown", id);
    std::string shown = f->shown ? f->shown : f->name;
    if ((int)a.size() != f->arity) fail("eng_args", shown);
    try {
      if (f->v) return f->v(a.data());
      // a function of numbers takes lists item by item
      Val r;
      size_t n = 1;
      for (auto& x : a) {
        if (x.t == 2 || (x.t && r.t && x.a.size() != n)) fail(x.t == 2 ? "eng_operand" : "eng_size");
        if (x.t) r.t = 1, n = x.a.size();
      }
      for (size_t k = 0; k < n; k++) {
        Num v[3];
        for (size_t i = 0; i < a.size(); i++) v[i] = a[i].t ? a[i].a[k] : a[i].n;
        Num y = f->s(v);
        r.t ? r.a.push_back(y) : (void)(r.n = y);
      }
      return r;
    } catch (Fail& e) {
      if (e.prefix.empty()) e.prefix = shown;
      throw;
    } catch (std::exception&) {
      fail("eng_undefined", shown);
    }
  }
};

std::string render(const Val& v, int digits) {
  if (!v.t) return fmt(v.n, digits);
  if (v.a.empty()) fail("eng_empty");
  std::string s = v.t == 1 ? "l[" : "m[[";
  for (size_t i = 0; i < v.a.size(); i++) {
    if (i) s += v.t == 2 && i % v.c == 0 ? "],[" : ",";
    s += fmt(v.a[i], digits);
  }
  return s + (v.t == 1 ? "]" : "]]");
}

}  // namespace

// equ: the expression; vars: the stored values; out: 10000 bytes for the result;
// ang_mode: 1 radians, 2 degrees, 3 grads.
extern "C" __attribute__((visibility("default"))) void MyMathCalculate(const char* equ, const char* vars, char* out,
                                                                       int ang_mode) {
  if (!out) return;
  std::string res;
  try {
    try {
      g_ang = ang_mode == 2 || ang_mode == 3 ? ang_mode : 1;
      Data d(vars ? vars : "");
      Parser p{d, equ ? equ : ""};
      Val v = p.expr();
      if (*p.s) fail("eng_syntax");
      for (int digits : {17, 12, 8})
        if ((res = render(v, digits)).size() < 9999) break;
      if (res.size() >= 9999) fail("eng_too_long");
    } catch (Fail& f) {
      res = "{\"error\":\"" + f.prefix + "|" + f.name + "\",\"title\":\"Error\"}";
    } catch (std::bad_alloc&) {
      res = "{\"error\":\"|eng_too_big\",\"title\":\"Error\"}";
    }
  } catch (...) {
    res.clear();
  }
  if (res.empty() || res.size() >= 9999) {
    strcpy(out, "{\"error\":\"|eng_undefined\",\"title\":\"Error\"}");
    return;
  }
  memcpy(out, res.c_str(), res.size() + 1);
}
