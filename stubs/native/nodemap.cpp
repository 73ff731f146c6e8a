// Stand-in for the native camera runtime, which cannot be had here.
// Node-map engine: node values with access modes and limits, enumerations, selectors,
// categories, registers and ports, change callbacks, and the node/node-map exports.
#include "nodemap.h"
#include <algorithm>
#include <cerrno>
#include <cstdio>
#include <set>

// ---- engine ----------------------------------------------------------------------------------

int Node::accessNow() const { return map && !map->open && needsOpen ? NA : access; }

Node* NodeMap::find(const std::string& name) const {
    for (auto& n : nodes)
        if (n->name == name) return n.get();
    return nullptr;
}
Node* NodeMap::get(const std::string& name) const {
    Node* n = find(name);
    if (!n) fail(InvalidArgumentException, "node not found: " + name);
    return n;
}
Node* NodeMap::add(NodeKind kind, const std::string& name) {
    if (find(name)) fail(InvalidArgumentException, "node already exists: " + name);
    auto* n = new NodeEx;
    n->map = this, n->kind = kind, n->name = name;
    nodes.emplace_back(n);
    return n;
}
int64_t NodeMap::getInt(const std::string& name) const {
    Node* n = get(name);
    return n->kind == KBoolean ? n->boolValue : n->kind == KFloat ? int64_t(n->floatValue) : n->intValue;
}
void NodeMap::setInt(const std::string& name, int64_t v) {
    std::lock_guard<std::recursive_mutex> g(lock);
    Node* n = get(name);
    n->kind == KEnumeration ? writeEnum(n, v) : n->kind == KBoolean ? writeBool(n, v) : writeInt(n, v);
}
Node* NodeMap::addInt(const std::string& name, int64_t v, int64_t min, int64_t max, int64_t inc) {
    Node* n = add(KInteger, name);
    n->intValue = v, n->intMin = min, n->intMax = max, n->intInc = inc;
    return n;
}
Node* NodeMap::addFloat(const std::string& name, double v, double min, double max) {
    Node* n = add(KFloat, name);
    n->floatValue = v, n->floatMin = min, n->floatMax = max;
    return n;
}
Node* NodeMap::addEnum(const std::string& name, const std::vector<std::pair<std::string, int64_t>>& entries, int64_t v) {
    Node* n = add(KEnumeration, name);
    n->intValue = v;
    for (auto& e : entries) {
        Node* x = add(KEnumEntry, "EnumEntry_" + name + "_" + e.first);
        x->stringValue = e.first, x->intValue = e.second, x->access = RO;
        n->children.push_back(x);
        x->parents.push_back(n);
    }
    return n;
}
Node* NodeMap::addBool(const std::string& name, bool v) {
    Node* n = add(KBoolean, name);
    n->boolValue = v;
    return n;
}
Node* NodeMap::addCommand(const std::string& name, std::function<void()> action) {
    Node* n = add(KCommand, name);
    if (action) n->onChange.push_back([action](Node*) { action(); });
    return n;
}
Node* NodeMap::addString(const std::string& name, const std::string& v, int64_t maxLength) {
    Node* n = add(KString, name);
    n->stringValue = v, n->maxLength = maxLength;
    return n;
}

NodeEx* ext(Node* n) {
    auto* x = dynamic_cast<NodeEx*>(n);
    if (!x) fail(LogicalErrorException, "node not made by a node map");
    return x;
}
void* handle(Node* n) { return static_cast<Object*>(n); }

bool readableNow(Node* n) { int a = n->accessNow(); return a == RO || a == RW; }
bool writableNow(Node* n) { int a = n->accessNow(); return a == WO || a == RW; }
void checkReadable(Node* n) { if (!readableNow(n)) fail(AccessException, "node is not readable: " + n->name); }
void checkWritable(Node* n) { if (!writableNow(n)) fail(AccessException, "node is not writable: " + n->name); }

void notify(Node* n) {
    auto hooks = n->onChange; // a hook may (de)register callbacks
    for (auto& h : hooks) h(n);
}

void writeInt(Node* n, int64_t v) {
    if (v < n->intMin || v > n->intMax)
        fail(OutOfRangeException, n->name + ": " + std::to_string(v) + " is outside [" + std::to_string(n->intMin) + ", " + std::to_string(n->intMax) + "]");
    if (n->intInc > 1 && (uint64_t(v) - uint64_t(n->intMin)) % uint64_t(n->intInc))
        fail(OutOfRangeException, n->name + ": " + std::to_string(v) + " is not on the increment " + std::to_string(n->intInc));
    n->intValue = v;
    notify(n);
}
void writeFloat(Node* n, double v) {
    if (!(v >= n->floatMin && v <= n->floatMax)) fail(OutOfRangeException, n->name + ": value outside [min, max]");
    n->floatValue = v;
    notify(n);
}
Node* entryOf(Node* en, int64_t v) {
    for (Node* e : en->children)
        if (e->kind == KEnumEntry && e->intValue == v) return e;
    return nullptr;
}
Node* entryByName(Node* en, const std::string& symbolic) {
    for (Node* e : en->children)
        if (e->kind == KEnumEntry && e->stringValue == symbolic) return e;
    return nullptr;
}
void writeEnum(Node* n, int64_t v) {
    Node* e = entryOf(n, v);
    if (!e) fail(InvalidArgumentException, n->name + ": no entry with value " + std::to_string(v));
    if (e->accessNow() == NA || e->accessNow() == NI) fail(AccessException, n->name + ": entry not available: " + e->stringValue);
    n->intValue = v;
    notify(n);
}
void writeBool(Node* n, bool v) {
    n->boolValue = v;
    notify(n);
}
void writeString(Node* n, const std::string& v) {
    if (int64_t(v.size()) > n->maxLength) fail(OutOfRangeException, n->name + ": string longer than " + std::to_string(n->maxLength));
    n->stringValue = v;
    notify(n);
}
void execute(Node* n) {
    n->commandDone = false;
    try {
        notify(n);
    } catch (...) {
        n->commandDone = true;
        throw;
    }
    n->commandDone = true;
}

static void bytesAt(Node* n, int64_t address, int64_t length) {
    if (address < 0 || length < 0 || address > int64_t(n->bytes.size()) || length > int64_t(n->bytes.size()) - address)
        fail(OutOfRangeException, n->name + ": access outside the " + std::to_string(n->bytes.size()) + " bytes");
}
static void readBytes(Node* n, void* buffer, int64_t address, int64_t length) {
    if (Node* c = ext(n)->connected) return readBytes(c, buffer, address, length);
    bytesAt(n, address, length);
    if (length) memcpy(buffer, n->bytes.data() + address, length);
}
static void writeBytes(Node* n, const void* buffer, int64_t address, int64_t length) {
    if (Node* c = ext(n)->connected) return writeBytes(c, buffer, address, length);
    bytesAt(n, address, length);
    if (length) memcpy(n->bytes.data() + address, buffer, length);
    notify(n);
}

static std::string trim(const std::string& s) {
    size_t b = s.find_first_not_of(" \t\r\n"), e = s.find_last_not_of(" \t\r\n");
    return b == std::string::npos ? "" : s.substr(b, e - b + 1);
}
static int64_t parseInt(const std::string& text) {
    std::string s = trim(text);
    bool hex = s.size() > 2 && s[0] == '0' && (s[1] == 'x' || s[1] == 'X');
    char* end = nullptr;
    errno = 0;
    long long v = strtoll(s.c_str(), &end, hex ? 16 : 10);
    if (s.empty() || *end || errno) fail(InvalidArgumentException, "not an integer: " + text);
    return v;
}
static double parseFloat(const std::string& text) {
    std::string s = trim(text);
    char* end = nullptr;
    double v = strtod(s.c_str(), &end);
    if (s.empty() || *end) fail(InvalidArgumentException, "not a number: " + text);
    return v;
}
static std::string formatFloat(double v) {
    char b[40];
    for (int p = 6; p <= 17; ++p) {
        snprintf(b, sizeof b, "%.*g", p, v);
        if (strtod(b, nullptr) == v) break;
    }
    return b;
}

std::string valueToString(Node* n) {
    switch (n->kind) {
    case KInteger: return std::to_string(n->intValue);
    case KFloat: return formatFloat(n->floatValue);
    case KEnumeration: {
        Node* e = entryOf(n, n->intValue);
        if (!e) fail(LogicalErrorException, n->name + ": current value has no entry");
        return e->stringValue;
    }
    case KEnumEntry: case KString: return n->stringValue;
    case KBoolean: return n->boolValue ? "1" : "0";
    case KRegister: case KPort: {
        std::string s;
        char b[3];
        for (uint8_t c : n->bytes) snprintf(b, sizeof b, "%02X", c), s += b;
        return s;
    }
    default: fail(LogicalErrorException, n->name + " has no value as text");
    }
}
void valueFromString(Node* n, const std::string& s) {
    switch (n->kind) {
    case KInteger: return writeInt(n, parseInt(s));
    case KFloat: return writeFloat(n, parseFloat(s));
    case KEnumeration: {
        Node* e = entryByName(n, trim(s));
        if (!e) fail(InvalidArgumentException, n->name + ": no entry named " + s);
        return writeEnum(n, e->intValue);
    }
    case KBoolean: {
        std::string t = trim(s);
        if (t == "1" || t == "true" || t == "True") return writeBool(n, true);
        if (t == "0" || t == "false" || t == "False") return writeBool(n, false);
        fail(InvalidArgumentException, n->name + ": not a boolean: " + s);
    }
    case KString: return writeString(n, s);
    case KRegister: case KPort: {
        std::string t = trim(s);
        if (t.size() != n->bytes.size() * 2) fail(InvalidArgumentException, n->name + ": expected " + std::to_string(n->bytes.size()) + " hex bytes");
        std::vector<uint8_t> data;
        for (size_t i = 0; i < t.size(); i += 2) data.push_back(uint8_t(parseInt("0x" + t.substr(i, 2))));
        return writeBytes(n, data.data(), 0, data.size());
    }
    default: fail(LogicalErrorException, n->name + " cannot be set from text");
    }
}

void select(Node* selector, Node* feature, bool perEntry) {
    ext(selector)->selected.push_back(feature);
    ext(feature)->selecting.push_back(selector);
    if (!perEntry) return;
    struct Saved { int64_t i; double f; bool b; std::string s; };
    auto saved = std::make_shared<std::map<int64_t, Saved>>();
    auto save = [saved, selector](Node* f) { (*saved)[selector->intValue] = {f->intValue, f->floatValue, f->boolValue, f->stringValue}; };
    for (Node* e : selector->children) (*saved)[e->intValue] = {feature->intValue, feature->floatValue, feature->boolValue, feature->stringValue};
    feature->onChange.push_back(save);
    selector->onChange.push_back([saved, feature](Node* s) {
        auto it = saved->find(s->intValue);
        if (it == saved->end()) return;
        feature->intValue = it->second.i, feature->floatValue = it->second.f;
        feature->boolValue = it->second.b, feature->stringValue = it->second.s;
        notify(feature);
    });
}

Node* addCategory(NodeMap& m, const std::string& name, const std::vector<std::string>& features) {
    Node* c = m.add(KCategory, name);
    c->access = RO;
    for (auto& f : features)
        if (Node* x = m.find(f)) c->children.push_back(x), x->parents.push_back(c);
    return c;
}

// ---- node exports ----------------------------------------------------------------------------

static Node* nodeOf(void* self, int kind = -1) {
    Node* n = as<Node>(self);
    if (kind >= 0 && n->kind != kind) fail(DynamicCastException, n->name + " has another node type");
    return n;
}
#define NODE(k) Node* n = nodeOf(self, k); std::lock_guard<std::recursive_mutex> lk(n->map->lock)
static void* handles(const std::vector<Node*>& v, uint64_t* count) {
    *count = v.size();
    std::vector<void*> h;
    for (Node* n : v) h.push_back(handle(n));
    return dupArray(h);
}

API void* INode__CastToParent(void* self) { return self; }
API void* IValue__CastToParent(void* self) { return self; }
API void* IInteger__CastToParent(void* self) { return self; }
API void* IFloat__CastToParent(void* self) { return self; }
API void* IEnumeration__CastToParent(void* self) { return self; }
API void* IEnumEntry__CastToParent(void* self) { return self; }
API void* IBoolean__CastToParent(void* self) { return self; }
API void* ICommand__CastToParent(void* self) { return self; }
API void* IString__CastToParent(void* self) { return self; }
API void* IRegister__CastToParent(void* self) { return self; }
API void* IPort__CastToParent(void* self) { return self; }
API void* ICategory__CastToParent(void* self) { return self; }
API void* ISelector__CastToParent(void* self) { return self; }
// Nodes belong to their node map: the wrappers' frees leave them alone.
API void IBase__Free(void*) {}
API void IPort__Free(void*) {}
API void ISelector__Free(void*) {}
API void IEnumeration__Free(void*) {}

API int32_t IBase_GetAccessMode(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return n->accessNow(); }); }

API void* INode__DynamictCast(void* self, const char* toType, void** ex) {
    return guard(ex, [&]() -> void* {
        NODE(-1);
        static const std::map<std::string, int> kinds = {
            {"IInteger", KInteger}, {"IFloat", KFloat}, {"IEnumeration", KEnumeration}, {"IEnumEntry", KEnumEntry},
            {"IBoolean", KBoolean}, {"ICommand", KCommand}, {"IString", KString}, {"IRegister", KRegister},
            {"IPort", KPort}, {"ICategory", KCategory}};
        std::string t = toType ? toType : "";
        if (t == "INode" || t == "IBase" || t == "ISelector" || (t == "IValue" && n->kind != KPort)) return self;
        auto it = kinds.find(t);
        return it != kinds.end() && it->second == n->kind ? self : nullptr;
    });
}

API void* INode_GetName(void* self, BOOL fullQualified, void** ex) {
    return guard(ex, [&]() -> void* { NODE(-1); return dupString((fullQualified ? "Std::" : "") + n->name); });
}
API int32_t INode_GetNameSpace(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return 1; }); } // Standard
API int32_t INode_GetVisibility(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return ext(n)->visibility; }); }
API void INode_InvalidateNode(void* self, void** ex) { guard(ex, [&] { NODE(-1); }); }
API BOOL INode_IsCachable(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return 0; }); }
API int32_t INode_IsAccessModeCacheable(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return 1; }); }
API int32_t INode_GetCachingMode(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return 0; }); } // NoCache
API int64_t INode_GetPollingTime(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return int64_t(-1); }); }
API void* INode_GetToolTip(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return dupString(n->toolTip); }); }
API void* INode_GetDescription(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return dupString(n->description); }); }
API void* INode_GetDisplayName(void* self, void** ex) {
    return guard(ex, [&]() -> void* { NODE(-1); return dupString(n->displayName.empty() ? n->name : n->displayName); });
}
API void* INode_GetDeviceName(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return dupString(n->map->deviceName); }); }
API void INode_GetChildren(void* self, void** children, uint64_t* count, int32_t linkType, void** ex) {
    guard(ex, [&] { NODE(-1); *children = handles(linkType == 0 ? n->parents : n->children, count); });
}
API void INode_GetParents(void* self, void** parents, uint64_t* count, void** ex) {
    guard(ex, [&] { NODE(-1); *parents = handles(n->parents, count); });
}
API void* INode_GetNodeMap(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return static_cast<Object*>(n->map); }); }
API void* INode_GetEventID(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return dupString(""); }); }
API BOOL INode_IsStreamable(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { NODE(-1); return n->kind == KInteger || n->kind == KFloat || n->kind == KEnumeration || n->kind == KBoolean || n->kind == KString; });
}
static std::vector<std::pair<std::string, std::string>> properties(Node* n) {
    std::vector<std::pair<std::string, std::string>> p = {
        {"Name", n->name}, {"DisplayName", n->displayName}, {"ToolTip", n->toolTip}, {"Description", n->description}};
    if (n->kind == KInteger) p.insert(p.end(), {{"Min", std::to_string(n->intMin)}, {"Max", std::to_string(n->intMax)}, {"Inc", std::to_string(n->intInc)}});
    if (n->kind == KFloat) p.insert(p.end(), {{"Min", formatFloat(n->floatMin)}, {"Max", formatFloat(n->floatMax)}, {"Unit", n->unit}});
    if (n->kind == KString) p.emplace_back("MaxLength", std::to_string(n->maxLength));
    if (n->kind == KRegister || n->kind == KPort) p.emplace_back("Length", std::to_string(n->bytes.size()));
    return p;
}
API void INode_GetPropertyNames(void* self, void** names, uint64_t* count, void** ex) {
    guard(ex, [&] {
        NODE(-1);
        std::vector<std::string> v;
        for (auto& p : properties(n)) v.push_back(p.first);
        *count = v.size();
        *names = dupStrings(v);
    });
}
API BOOL INode_GetProperty(void* self, const char* name, void** value, void** attribute, void** ex) {
    return guard(ex, [&]() -> BOOL {
        NODE(-1);
        for (auto& p : properties(n))
            if (p.first == name) return *value = dupString(p.second), *attribute = dupString(""), 1;
        *value = dupString(""), *attribute = dupString("");
        return 0;
    });
}
API void INode_ImposeAccessMode(void* self, int32_t mode, void** ex) {
    guard(ex, [&] {
        NODE(-1);
        int a = n->access;
        n->access = a == NI || mode == NI ? NI : a == NA || mode == NA ? NA : a == RW ? mode : mode == RW || mode == a ? a : NA;
    });
}
API void INode_ImposeVisibility(void* self, int32_t v, void** ex) {
    guard(ex, [&] { NODE(-1); ext(n)->visibility = std::max(ext(n)->visibility, int(v)); });
}
API void* INode_GetAlias(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return nullptr; }); }
API void* INode_GetCastAlias(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return nullptr; }); }
API void* INode_GetDocuURL(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return dupString(""); }); }
API BOOL INode_IsDeprecated(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return 0; }); }
API int32_t INode_GetPrincipalInterfaceType(void* self, void** ex) {
    return guard(ex, [&] {
        NODE(-1);
        static const int types[] = {0, 2, 5, 9, 10, 3, 4, 6, 7, 11, 8}; // NodeKind -> Enums.InterfaceType
        return types[n->kind];
    });
}
API BOOL INode_IsFeature(void* self, void** ex) { return guard(ex, [&]() -> BOOL { NODE(-1); return n->kind != KEnumEntry; }); }

// IValue
API void* IValue_GetNode(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(-1); return self; }); }
API void* IValue_ToString(void* self, BOOL, BOOL, void** ex) {
    return guard(ex, [&]() -> void* { NODE(-1); checkReadable(n); return dupString(valueToString(n)); });
}
API void IValue_FromString(void* self, const char* value, BOOL, void** ex) {
    guard(ex, [&] { NODE(-1); checkWritable(n); valueFromString(n, value ? value : ""); });
}
API BOOL IValue_IsValueCacheValid(void* self, void** ex) { return guard(ex, [&] { NODE(-1); return 0; }); }

// IInteger
API void IInteger_SetValue(void* self, int64_t v, BOOL, void** ex) { guard(ex, [&] { NODE(KInteger); checkWritable(n); writeInt(n, v); }); }
API int64_t IInteger_GetValue(void* self, BOOL, BOOL, void** ex) { return guard(ex, [&] { NODE(KInteger); checkReadable(n); return n->intValue; }); }
API int64_t IInteger_GetMin(void* self, void** ex) { return guard(ex, [&] { NODE(KInteger); return n->intMin; }); }
API int64_t IInteger_GetMax(void* self, void** ex) { return guard(ex, [&] { NODE(KInteger); return n->intMax; }); }
API int32_t IInteger_GetIncMode(void* self, void** ex) { return guard(ex, [&] { NODE(KInteger); return 1; }); } // FixedIncrement
API int64_t IInteger_GetInc(void* self, void** ex) { return guard(ex, [&] { NODE(KInteger); return n->intInc; }); }
API void IInteger_GetListOfValidValues(void* self, void** items, uint64_t* count, BOOL, void** ex) {
    guard(ex, [&] { NODE(KInteger); *items = dupArray(std::vector<int64_t>()), *count = 0; });
}
API int32_t IInteger_GetRepresentation(void* self, void** ex) { return guard(ex, [&] { NODE(KInteger); return 3; }); } // PureNumber
API void* IInteger_GetUnit(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(KInteger); return dupString(n->unit); }); }
API void IInteger_ImposeMin(void* self, int64_t v, void** ex) { guard(ex, [&] { NODE(KInteger); n->intMin = std::max(n->intMin, v); }); }
API void IInteger_ImposeMax(void* self, int64_t v, void** ex) { guard(ex, [&] { NODE(KInteger); n->intMax = std::min(n->intMax, v); }); }

// IFloat
API void IFloat_SetValue(void* self, double v, BOOL, void** ex) { guard(ex, [&] { NODE(KFloat); checkWritable(n); writeFloat(n, v); }); }
API double IFloat_GetValue(void* self, BOOL, BOOL, void** ex) { return guard(ex, [&] { NODE(KFloat); checkReadable(n); return n->floatValue; }); }
API double IFloat_GetMin(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return n->floatMin; }); }
API double IFloat_GetMax(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return n->floatMax; }); }
API BOOL IFloat_HasInc(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return 0; }); }
API int32_t IFloat_GetIncMode(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return 0; }); } // NoIncrement
API double IFloat_GetInc(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return 0.0; }); }
API void IFloat_GetListOfValidValues(void* self, void** items, uint64_t* count, BOOL, void** ex) {
    guard(ex, [&] { NODE(KFloat); *items = dupArray(std::vector<double>()), *count = 0; });
}
API int32_t IFloat_GetRepresentation(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return 0; }); } // Linear
API void* IFloat_GetUnit(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(KFloat); return dupString(n->unit); }); }
API int32_t IFloat_GetDisplayNotation(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return 0; }); } // Automatic
API int64_t IFloat_GetDisplayPrecision(void* self, void** ex) { return guard(ex, [&] { NODE(KFloat); return int64_t(6); }); }
API void IFloat_ImposeMin(void* self, double v, void** ex) { guard(ex, [&] { NODE(KFloat); n->floatMin = std::max(n->floatMin, v); }); }
API void IFloat_ImposeMax(void* self, double v, void** ex) { guard(ex, [&] { NODE(KFloat); n->floatMax = std::min(n->floatMax, v); }); }

// IEnumeration, IEnumEntry
API void IEnumeration_GetSymbolics(void* self, void** symbolics, uint64_t* count, void** ex) {
    guard(ex, [&] {
        NODE(KEnumeration);
        std::vector<std::string> v;
        for (Node* e : n->children)
            if (e->kind == KEnumEntry && e->accessNow() != NA && e->accessNow() != NI) v.push_back(e->stringValue);
        *count = v.size();
        *symbolics = dupStrings(v);
    });
}
API void IEnumeration_GetEntries(void* self, void** entries, uint64_t* count, void** ex) {
    guard(ex, [&] { NODE(KEnumeration); *entries = handles(n->children, count); });
}
API void IEnumeration_SetIntValue(void* self, int64_t v, BOOL, void** ex) {
    guard(ex, [&] { NODE(KEnumeration); checkWritable(n); writeEnum(n, v); });
}
API int64_t IEnumeration_GetIntValue(void* self, BOOL, BOOL, void** ex) {
    return guard(ex, [&] { NODE(KEnumeration); checkReadable(n); return n->intValue; });
}
API void* IEnumeration_GetEntryByName(void* self, const char* symbolic, void** ex) {
    return guard(ex, [&]() -> void* { NODE(KEnumeration); Node* e = entryByName(n, symbolic ? symbolic : ""); return e ? handle(e) : nullptr; });
}
API void* IEnumeration_GetEntry(void* self, int64_t v, void** ex) {
    return guard(ex, [&]() -> void* { NODE(KEnumeration); Node* e = entryOf(n, v); return e ? handle(e) : nullptr; });
}
API void* IEnumeration_GetCurrentEntry(void* self, BOOL, BOOL, void** ex) {
    return guard(ex, [&]() -> void* {
        NODE(KEnumeration);
        checkReadable(n);
        Node* e = entryOf(n, n->intValue);
        if (!e) fail(LogicalErrorException, n->name + ": current value has no entry");
        return handle(e);
    });
}
API int64_t IEnumEntry_GetValue(void* self, void** ex) { return guard(ex, [&] { NODE(KEnumEntry); return n->intValue; }); }
API void* IEnumEntry_GetSymbolic(void* self, void** ex) { return guard(ex, [&]() -> void* { NODE(KEnumEntry); return dupString(n->stringValue); }); }
API double IEnumEntry_GetNumericValue(void* self, void** ex) { return guard(ex, [&] { NODE(KEnumEntry); return double(n->intValue); }); }
API BOOL IEnumEntry_IsSelfClearing(void* self, void** ex) { return guard(ex, [&] { NODE(KEnumEntry); return 0; }); }

// IBoolean, ICommand, IString
API void IBoolean_SetValue(void* self, BOOL v, BOOL, void** ex) { guard(ex, [&] { NODE(KBoolean); checkWritable(n); writeBool(n, v != 0); }); }
API BOOL IBoolean_GetValue(void* self, BOOL, BOOL, void** ex) { return guard(ex, [&]() -> BOOL { NODE(KBoolean); checkReadable(n); return n->boolValue; }); }
API void ICommand_Execute(void* self, BOOL, void** ex) { guard(ex, [&] { NODE(KCommand); checkWritable(n); execute(n); }); }
API BOOL ICommand_IsDone(void* self, BOOL, void** ex) { return guard(ex, [&]() -> BOOL { NODE(KCommand); return n->commandDone; }); }
API void IString_SetValue(void* self, const char* v, BOOL, void** ex) {
    guard(ex, [&] { NODE(KString); checkWritable(n); writeString(n, v ? v : ""); });
}
API void* IString_GetValue(void* self, BOOL, BOOL, void** ex) {
    return guard(ex, [&]() -> void* { NODE(KString); checkReadable(n); return dupString(n->stringValue); });
}
API int64_t IString_GetMaxLength(void* self, void** ex) { return guard(ex, [&] { NODE(KString); return n->maxLength; }); }

// IRegister, IPort
API void IRegister_Set(void* self, void* buffer, int64_t length, BOOL, void** ex) {
    guard(ex, [&] { NODE(KRegister); checkWritable(n); writeBytes(n, buffer, 0, length); });
}
API void IRegister_Get(void* self, void* buffer, int64_t length, BOOL, BOOL, void** ex) {
    guard(ex, [&] { NODE(KRegister); checkReadable(n); readBytes(n, buffer, 0, length); });
}
API int64_t IRegister_GetLength(void* self, void** ex) { return guard(ex, [&] { NODE(KRegister); return int64_t(n->bytes.size()); }); }
API int64_t IRegister_GetAddress(void* self, void** ex) { return guard(ex, [&] { NODE(KRegister); return ext(n)->address; }); }
API void IPort_Read(void* self, void* buffer, int64_t address, int64_t length, void** ex) {
    guard(ex, [&] { NODE(KPort); checkReadable(n); readBytes(n, buffer, address, length); });
}
API void IPort_Write(void* self, void* buffer, int64_t address, int64_t length, void** ex) {
    guard(ex, [&] { NODE(KPort); checkWritable(n); writeBytes(n, buffer, address, length); });
}

// ICategory, ISelector
API void ICategory_GetFeatures(void* self, void** features, uint64_t* count, void** ex) {
    guard(ex, [&] { NODE(KCategory); *features = handles(n->children, count); });
}
API BOOL ISelector_IsSelector(void* self, void** ex) { return guard(ex, [&]() -> BOOL { NODE(-1); return !ext(n)->selected.empty(); }); }
API void ISelector_GetSelectedFeatures(void* self, void** features, uint64_t* count, void** ex) {
    guard(ex, [&] { NODE(-1); *features = handles(ext(n)->selected, count); });
}
API void ISelector_GetSelectingFeatures(void* self, void** features, uint64_t* count, void** ex) {
    guard(ex, [&] { NODE(-1); *features = handles(ext(n)->selecting, count); });
}

// ---- node map exports ------------------------------------------------------------------------

#define MAP NodeMap* m = as<NodeMap>(self); std::lock_guard<std::recursive_mutex> lk(m->lock)
API void INodeMap_GetNodes(void* self, void** nodes, uint64_t* count, void** ex) {
    guard(ex, [&] {
        MAP;
        std::vector<Node*> v;
        for (auto& n : m->nodes) v.push_back(n.get());
        *nodes = handles(v, count);
    });
}
API void* INodeMap_GetNode(void* self, const char* name, void** ex) {
    return guard(ex, [&]() -> void* { MAP; Node* n = m->find(name ? name : ""); return n ? handle(n) : nullptr; });
}
API void INodeMap_InvalidateNodes(void* self, void** ex) { guard(ex, [&] { MAP; }); }
static BOOL connect(NodeMap* m, void* port, const char* portName) {
    Node* p = nodeOf(port, KPort);
    for (auto& n : m->nodes)
        if (n->kind == KPort && n.get() != p && (!portName || n->name == portName)) return ext(n.get())->connected = p, 1;
    return 0;
}
API BOOL INodeMap_Connect_1(void* self, void* port, const char* portName, void** ex) {
    return guard(ex, [&] { MAP; return connect(m, port, portName ? portName : ""); });
}
API BOOL INodeMap_Connect_2(void* self, void* port, void** ex) { return guard(ex, [&] { MAP; return connect(m, port, nullptr); }); }
API void* INodeMap_GetDeviceName(void* self, void** ex) { return guard(ex, [&]() -> void* { MAP; return dupString(m->deviceName); }); }
API void INodeMap_Poll(void* self, int64_t, void** ex) { guard(ex, [&] { MAP; }); }
API uint64_t INodeMap_GetNumNodes(void* self, void** ex) { return guard(ex, [&] { MAP; return uint64_t(m->nodes.size()); }); }
API BOOL INodeMap_ParseSwissKnifes(void* self, void** errors, uint64_t* count, BOOL, void** ex) {
    return guard(ex, [&]() -> BOOL { MAP; *errors = dupStrings({}), *count = 0; return 1; }); // no formula nodes here
}
API void INodeMap__Free(void* self) { delete static_cast<Object*>(self); }

// ---- node callbacks (Global_Register_1 / Global_Deregister) ----------------------------------

struct CallbackReg {
    Node* node;
    void (*cb)(void*, void**);
    void (*destroy)(void*);
};
static std::mutex regLock;
static std::set<CallbackReg*> regs;
struct CallbackHook {
    CallbackReg* reg;
    void operator()(Node* n) const {
        void (*cb)(void*, void**);
        void (*destroy)(void*);
        {
            std::lock_guard<std::mutex> g(regLock);
            if (!regs.count(reg)) return; // deregistered by an earlier hook of this change
            cb = reg->cb, destroy = reg->destroy;
        }
        void* ex = nullptr;
        cb(handle(n), &ex);
        rethrowManaged(ex, destroy);
    }
};
API void* Global_Register_1(void* node, void (*cb)(void*, void**), void (*destroy)(void*), int32_t, void** ex) {
    return guard(ex, [&]() -> void* {
        Node* n = nodeOf(node);
        if (!cb) fail(InvalidArgumentException, "no callback");
        std::lock_guard<std::recursive_mutex> lk(n->map->lock);
        auto* r = new CallbackReg{n, cb, destroy};
        { std::lock_guard<std::mutex> g(regLock); regs.insert(r); }
        n->onChange.push_back(CallbackHook{r});
        return r;
    });
}
API void Global_Deregister(void* handleIn, void** ex) {
    guard(ex, [&] {
        auto* r = static_cast<CallbackReg*>(handleIn);
        {
            std::lock_guard<std::mutex> g(regLock);
            if (!regs.erase(r)) fail(InvalidArgumentException, "unknown callback handle");
        }
        std::lock_guard<std::recursive_mutex> lk(r->node->map->lock);
        auto& hooks = r->node->onChange;
        for (size_t i = 0; i < hooks.size(); ++i) {
            auto* h = hooks[i].target<CallbackHook>();
            if (h && h->reg == r) { hooks.erase(hooks.begin() + i); break; }
        }
        delete r;
    });
}
