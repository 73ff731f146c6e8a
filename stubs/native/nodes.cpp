// Stand-in for the native camera runtime, which cannot be had here.
// The node maps the stand-in hands out (device features of a simulated camera, the small TL/
// grabber/camera/converter/writer maps), feature save/load as text, and a node map factory that
// reads a plain XML description.
#include "nodemap.h"
#include <cerrno>
#include <climits>
#include <cfloat>
#include <fstream>
#include <sstream>

// ---- the maps --------------------------------------------------------------------------------

static const std::vector<std::pair<std::string, int64_t>> outputFormats = {
    {"Mono8", 0x01080001}, {"RGB8packed", 0x02180014}, {"BGR8packed", 0x02180015}, {"BGRA8packed", 0x02200017}}; // PixelType values

std::unique_ptr<NodeMap> makeDeviceNodeMap(SimCamera* cam) {
    auto m = std::make_unique<NodeMap>();
    m->deviceName = "Device";
    m->open = false; // every node is NA until the camera opens the map
    const DeviceInfo& info = cam->info;
    for (auto name : {"VendorName", "ModelName", "SerialNumber"})
        m->addString(std::string("Device") + name, info.get(name), 64)->access = RO;
    for (auto v : {std::make_pair("Major", 2), {"Minor", 0}, {"SubMinor", 0}}) // the SFNC version the features follow
        m->addInt(std::string("DeviceSFNCVersion") + v.first, v.second, 0, 255)->access = RO;
    m->addString("DeviceUserID", info.get("UserDefinedName").substr(0, 16), 16)->onChange.push_back([cam](Node* n) {
        cam->info.set("UserDefinedName", n->stringValue);
    });
    m->addCommand("DeviceReset", [cam] {
        cam->present = false;
        if (cam->onRemoved) cam->onRemoved();
    });
    Node* reg = m->add(KRegister, "TestRegister");
    reg->bytes.assign(8, 0);
    ext(reg)->address = 0x1000;
    m->add(KPort, "DevicePort")->bytes.assign(256, 0);

    Node* width = m->addInt("Width", 640, 16, 1280, 16);
    Node* height = m->addInt("Height", 480, 16, 1024, 2);
    m->addInt("OffsetX", 0, 0, 1264, 16);
    m->addInt("OffsetY", 0, 0, 1022, 2);
    auto formats = outputFormats;
    formats.insert(formats.end(), {{"BayerRG8", 0x01080009}, {"Mono12", 0x01100005}});
    Node* format = m->addEnum("PixelFormat", formats, 0x01080001);
    m->addBool("ReverseX", false);
    m->addFloat("Gain", 0, 0, 24)->unit = "dB";

    Node* selector = m->addEnum("TriggerSelector", {{"FrameStart", 0}, {"AcquisitionStart", 1}}, 0);
    select(selector, m->addEnum("TriggerMode", {{"Off", 0}, {"On", 1}}, 0), true);
    select(selector, m->addEnum("TriggerSource", {{"Software", 0}, {"Line1", 1}, {"Action1", 2}}, 0), true);
    select(selector, m->addCommand("TriggerSoftware", nullptr), false); // the grabbing code adds its hook
    m->addFloat("ExposureTime", 5000, 10, 1000000)->unit = "us";
    m->addFloat("AcquisitionFrameRate", 30, 1, 120)->unit = "Hz";
    for (auto name : {"ActionDeviceKey", "ActionGroupKey", "ActionGroupMask"}) m->addInt(name, 0, 0, 0xFFFFFFFF);

    Node* payload = m->addInt("PayloadSize", 0, 0, INT64_MAX);
    payload->access = RO;
    auto update = [=](Node*) {
        payload->intValue = int64_t(pixelStride(format->intValue, uint32_t(width->intValue), 0) * height->intValue);
        notify(payload);
    };
    update(nullptr);
    for (Node* n : {width, height, format}) n->onChange.push_back(update);

    addCategory(*m, "DeviceControl", {"DeviceVendorName", "DeviceModelName", "DeviceSerialNumber", "DeviceSFNCVersionMajor",
                                      "DeviceSFNCVersionMinor", "DeviceSFNCVersionSubMinor", "DeviceUserID", "DeviceReset", "TestRegister"});
    addCategory(*m, "ImageFormatControl", {"Width", "Height", "OffsetX", "OffsetY", "PixelFormat", "ReverseX"});
    addCategory(*m, "AnalogControl", {"Gain"});
    addCategory(*m, "AcquisitionControl", {"TriggerSelector", "TriggerMode", "TriggerSource", "TriggerSoftware", "ExposureTime", "AcquisitionFrameRate"});
    addCategory(*m, "ActionControl", {"ActionDeviceKey", "ActionGroupKey", "ActionGroupMask"});
    addCategory(*m, "TransportLayerControl", {"PayloadSize"});
    addCategory(*m, "Root", {"DeviceControl", "ImageFormatControl", "AnalogControl", "AcquisitionControl", "ActionControl", "TransportLayerControl"});
    return m;
}

std::unique_ptr<NodeMap> makeSmallNodeMap(const std::string& kind) {
    auto m = std::make_unique<NodeMap>();
    m->deviceName = kind;
    if (kind == "TL") {
        m->addInt("HeartbeatTimeout", 3000, 500, 60000)->unit = "ms";
    } else if (kind == "StreamGrabber") {
        m->addInt("MaxNumBuffer", 10, 1, 1024);
        m->addInt("MaxBufferSize", 16 << 20, 1, INT32_MAX);
    } else if (kind == "EventGrabber") {
        m->addInt("NumBuffer", 20, 1, 1024);
    } else if (kind == "InstantCamera") {
        m->addInt("MaxNumBuffer", 10, 1, 1024);
        m->addInt("OutputQueueSize", 10, 1, 1024);
        m->addBool("GrabCameraEvents", false);
    } else if (kind == "Converter") {
        m->addEnum("OutputPixelFormat", outputFormats, 0x02200017);
        m->addEnum("OutputOrientation", {{"TopDown", 0}, {"BottomUp", 1}}, 0);
    } else if (kind == "VideoWriter") {
        m->addInt("Bitrate", 4000000, 1000, 100000000);
        m->addInt("ThreadCount", 4, 1, 16);
    } else if (kind != "Interface") {
        fail(InvalidArgumentException, "unknown node map kind: " + kind);
    }
    std::vector<std::string> features;
    for (auto& n : m->nodes)
        if (n->kind != KEnumEntry) features.push_back(n->name);
    addCategory(*m, "Root", features);
    for (auto& n : m->nodes) n->needsOpen = false;
    return m;
}

// ---- feature persistence: lines "Name<TAB>Value" ---------------------------------------------

static bool saveable(Node* n) {
    return (n->kind == KInteger || n->kind == KFloat || n->kind == KEnumeration || n->kind == KBoolean || n->kind == KString) &&
           n->accessNow() == RW;
}
static std::string saveText(NodeMap* m) {
    std::lock_guard<std::recursive_mutex> lk(m->lock);
    std::string out;
    auto line = [&](Node* n) { out += n->name + "\t" + valueToString(n) + "\n"; };
    for (auto& p : m->nodes) {
        Node* n = p.get();
        NodeEx* x = ext(n);
        if (!saveable(n) || !x->selecting.empty()) continue;
        if (x->selected.empty() || n->kind != KEnumeration) {
            line(n);
            continue;
        }
        // A selector: its selected features once per available entry, then the selector restored.
        int64_t current = n->intValue;
        for (Node* e : n->children) {
            if (e->accessNow() == NA || e->accessNow() == NI) continue;
            writeEnum(n, e->intValue);
            line(n);
            for (Node* f : x->selected)
                if (saveable(f)) line(f);
        }
        writeEnum(n, current);
        line(n);
    }
    return out;
}
// Applies the lines to m; `create` adds unknown names (integer, float or string by their text).
static void loadText(NodeMap* m, const std::string& text, bool validate, bool create) {
    std::lock_guard<std::recursive_mutex> lk(m->lock);
    std::istringstream in(text);
    std::string l;
    while (std::getline(in, l)) {
        if (!l.empty() && l.back() == '\r') l.pop_back();
        if (l.empty() || l[0] == '#') continue;
        size_t tab = l.find('\t');
        try {
            if (tab == std::string::npos) fail(InvalidArgumentException, "feature line without a tab: " + l);
            std::string name = l.substr(0, tab), value = l.substr(tab + 1);
            Node* n = m->find(name);
            if (!n && create) {
                char* end;
                strtoll(value.c_str(), &end, 10);
                if (!value.empty() && !*end) n = m->addInt(name, 0, INT64_MIN, INT64_MAX);
                else if (strtod(value.c_str(), &end), !value.empty() && !*end) n = m->addFloat(name, 0, -DBL_MAX, DBL_MAX);
                else n = m->addString(name, "", INT64_MAX);
                n->needsOpen = false;
            }
            if (!n) fail(InvalidArgumentException, "unknown feature: " + name);
            checkWritable(n);
            valueFromString(n, value);
        } catch (const Error&) {
            if (validate) throw;
        }
    }
}
static std::string readFile(const std::string& name) {
    std::ifstream f(name, std::ios::binary);
    if (!f) fail(RuntimeException, "cannot open file " + name);
    std::ostringstream s;
    s << f.rdbuf();
    return s.str();
}

API void CFeaturePersistence_Load(const char* filename, void* nodeMap, BOOL validate, void** ex) {
    guard(ex, [&] { loadText(as<NodeMap>(nodeMap), readFile(filename), validate, false); });
}
API void CFeaturePersistence_Save(const char* filename, void* nodeMap, void** ex) {
    guard(ex, [&] {
        std::string text = saveText(as<NodeMap>(nodeMap));
        std::ofstream f(filename, std::ios::binary);
        if (!(f << text)) fail(RuntimeException, std::string("cannot write file ") + filename);
    });
}
// The C# side receives a new node map (owned by its wrapper) holding the features of the text.
API void CFeaturePersistence_LoadFromString(const char* features, void** pNodeMap, BOOL validate, void** ex) {
    guard(ex, [&] {
        auto m = std::make_unique<NodeMap>();
        m->deviceName = "Device";
        loadText(m.get(), features ? features : "", validate, true);
        *pNodeMap = static_cast<Object*>(m.release());
    });
}
API void CFeaturePersistence_SaveToString(void** features, void* nodeMap, void** ex) {
    guard(ex, [&] { *features = dupString(saveText(as<NodeMap>(nodeMap))); });
}

// ---- node map factory: a plain XML description -----------------------------------------------

struct Element {
    std::string tag, text;
    std::map<std::string, std::string> attrs;
    std::vector<Element> kids;
    std::string attr(const std::string& a) const { auto it = attrs.find(a); return it == attrs.end() ? "" : it->second; }
    const Element* kid(const std::string& t) const {
        for (auto& k : kids)
            if (k.tag == t) return &k;
        return nullptr;
    }
};
[[noreturn]] static void unreadable() { fail(InvalidArgumentException, "unreadable description"); }
static std::string decode(const std::string& s) {
    static const std::pair<const char*, char> ents[] = {{"&lt;", '<'}, {"&gt;", '>'}, {"&amp;", '&'}, {"&quot;", '"'}, {"&apos;", '\''}};
    std::string out;
    for (size_t i = 0; i < s.size(); ++i) {
        bool done = false;
        for (auto& e : ents)
            if (!done && s.compare(i, strlen(e.first), e.first) == 0) out += e.second, i += strlen(e.first) - 1, done = true;
        if (!done) out += s[i];
    }
    return out;
}
static std::string encode(const std::string& s) {
    std::string out;
    for (char c : s) out += c == '<' ? "&lt;" : c == '>' ? "&gt;" : c == '&' ? "&amp;" : c == '"' ? "&quot;" : std::string(1, c);
    return out;
}
struct XmlReader {
    const std::string& s;
    size_t i = 0;
    void ws() { while (i < s.size() && isspace((unsigned char)s[i])) ++i; }
    void skip(const char* end) {
        size_t e = s.find(end, i);
        if (e == std::string::npos) unreadable();
        i = e + strlen(end);
    }
    void misc() {
        for (ws();; ws()) {
            if (s.compare(i, 4, "<!--") == 0) skip("-->");
            else if (s.compare(i, 2, "<?") == 0) skip("?>");
            else if (s.compare(i, 2, "<!") == 0) skip(">");
            else return;
        }
    }
    std::string name() {
        size_t b = i;
        while (i < s.size() && (isalnum((unsigned char)s[i]) || strchr("_:-.", s[i]))) ++i;
        if (b == i) unreadable();
        return s.substr(b, i - b);
    }
    Element element() {
        Element el;
        if (i >= s.size() || s[i] != '<') unreadable();
        ++i;
        el.tag = name();
        for (;;) {
            ws();
            if (s.compare(i, 2, "/>") == 0) return i += 2, el;
            if (i < s.size() && s[i] == '>') { ++i; break; }
            std::string a = name();
            ws();
            if (i >= s.size() || s[i] != '=') unreadable();
            ++i, ws();
            char q = i < s.size() ? s[i] : 0;
            size_t e = q == '"' || q == '\'' ? s.find(q, i + 1) : std::string::npos;
            if (e == std::string::npos) unreadable();
            el.attrs[a] = decode(s.substr(i + 1, e - i - 1));
            i = e + 1;
        }
        for (;;) {
            size_t lt = s.find('<', i);
            if (lt == std::string::npos) unreadable();
            el.text += decode(s.substr(i, lt - i));
            i = lt;
            if (s.compare(i, 4, "<!--") == 0) skip("-->");
            else if (s.compare(i, 2, "</") == 0) {
                i += 2;
                if (name() != el.tag) unreadable();
                ws();
                if (i >= s.size() || s[i] != '>') unreadable();
                return ++i, el;
            } else el.kids.push_back(element());
        }
    }
    Element document() {
        misc();
        Element root = element();
        misc();
        if (i != s.size()) unreadable();
        return root;
    }
};
static std::string toXml(const Element& e) {
    std::string out = "<" + e.tag;
    for (auto& a : e.attrs) out += " " + a.first + "=\"" + encode(a.second) + "\"";
    out += ">" + encode(e.text);
    for (auto& k : e.kids) out += toXml(k);
    return out + "</" + e.tag + ">";
}

static std::string trimmed(const std::string& s) {
    size_t b = s.find_first_not_of(" \t\r\n"), e = s.find_last_not_of(" \t\r\n");
    return b == std::string::npos ? "" : s.substr(b, e - b + 1);
}
static std::string text(const Element& e, const std::string& tag, const std::string& def) {
    const Element* k = e.kid(tag);
    return k ? trimmed(k->text) : def;
}
static int64_t xmlInt(const Element& e, const std::string& tag, int64_t def) {
    std::string t = text(e, tag, "");
    if (t.empty()) return def;
    char* end;
    errno = 0;
    long long v = strtoll(t.c_str(), &end, t.size() > 2 && t[0] == '0' && (t[1] | 32) == 'x' ? 16 : 10);
    if (*end || errno) unreadable();
    return v;
}
static double xmlFloat(const Element& e, const std::string& tag, double def) {
    std::string t = text(e, tag, "");
    if (t.empty()) return def;
    char* end;
    double v = strtod(t.c_str(), &end);
    if (*end) unreadable();
    return v;
}

static NodeMap* buildMap(const Element& root, const std::string& deviceName, bool suppressStrings) {
    auto m = std::make_unique<NodeMap>();
    m->deviceName = deviceName;
    for (auto& e : root.kids) {
        std::string name = e.attr("Name");
        Node* n = nullptr;
        if (e.tag == "Integer") n = m->addInt(name, xmlInt(e, "Value", 0), xmlInt(e, "Min", INT64_MIN), xmlInt(e, "Max", INT64_MAX), xmlInt(e, "Inc", 1));
        else if (e.tag == "Float") n = m->addFloat(name, xmlFloat(e, "Value", 0), xmlFloat(e, "Min", -DBL_MAX), xmlFloat(e, "Max", DBL_MAX));
        else if (e.tag == "Boolean") {
            std::string v = text(e, "Value", "0");
            if (v != "0" && v != "1" && v != "true" && v != "false") unreadable();
            n = m->addBool(name, v == "1" || v == "true");
        } else if (e.tag == "String") {
            std::string v = text(e, "Value", "");
            n = m->addString(name, v, xmlInt(e, "MaxLength", std::max<int64_t>(256, v.size())));
        } else if (e.tag == "Enumeration") {
            std::vector<std::pair<std::string, int64_t>> entries;
            for (auto& k : e.kids)
                if (k.tag == "EnumEntry") entries.emplace_back(k.attr("Name"), xmlInt(k, "Value", int64_t(entries.size())));
            if (entries.empty()) unreadable();
            n = m->addEnum(name, entries, xmlInt(e, "Value", entries[0].second));
        } else if (e.tag == "Command") n = m->addCommand(name, nullptr);
        else if (e.tag == "Category") n = m->add(KCategory, name), n->access = RO;
        else continue; // elements this reader does not know
        if (name.empty()) unreadable();
        static const std::map<std::string, int> modes = {{"NA", NA}, {"WO", WO}, {"RO", RO}, {"RW", RW}};
        std::string mode = text(e, "AccessMode", n->kind == KCategory ? "RO" : "RW");
        if (!modes.count(mode)) unreadable();
        n->access = modes.at(mode), n->needsOpen = false, n->unit = text(e, "Unit", "");
        n->displayName = text(e, "DisplayName", "");
        if (!suppressStrings) n->toolTip = text(e, "ToolTip", ""), n->description = text(e, "Description", "");
    }
    for (auto& e : root.kids)
        if (e.tag == "Category")
            for (auto& k : e.kids)
                if (k.tag == "pFeature") {
                    Node* c = m->get(e.attr("Name"));
                    Node* f = m->find(trimmed(k.text));
                    if (!f) unreadable();
                    c->children.push_back(f), f->parents.push_back(c);
                }
    return m.release();
}

struct NodeMapFactoryObj : Object {
    std::string xml, problem; // problem: why no node map can be made
    bool suppressStrings = false;
};
static NodeMapFactoryObj* newFactory(const std::string& xml, const std::string& problem, BOOL suppress) {
    auto* f = new NodeMapFactoryObj;
    f->xml = xml, f->problem = problem, f->suppressStrings = suppress;
    return f;
}
API void* CNodeMapFactory__New_1() { return static_cast<Object*>(newFactory("", "no camera description given", 0)); }
API void* CNodeMapFactory__New_3(int32_t fileType, const char* filename, int32_t, BOOL suppressStrings) {
    std::string xml, problem;
    std::ifstream f(filename ? filename : "", std::ios::binary);
    if (fileType != 0) problem = "zipped descriptions are not supported"; // ContentType.Xml only
    else if (!f) problem = std::string("cannot open file ") + (filename ? filename : "");
    else xml.assign(std::istreambuf_iterator<char>(f), {});
    return static_cast<Object*>(newFactory(xml, problem, suppressStrings));
}
API void* CNodeMapFactory__New_5(const char* xml, int32_t, BOOL suppressStrings) {
    return static_cast<Object*>(newFactory(xml ? xml : "", "", suppressStrings));
}
static Element parsed(NodeMapFactoryObj* f) {
    if (!f->problem.empty()) fail(InvalidArgumentException, f->problem);
    return XmlReader{f->xml}.document();
}
API void* CNodeMapFactory_ExtractSubtree(void* self, const char* rootName, BOOL doRenameToRoot, void** ex) {
    return guard(ex, [&]() -> void* {
        auto* f = as<NodeMapFactoryObj>(self);
        Element doc = parsed(f), out = doc;
        out.kids.clear();
        std::vector<std::string> todo = {rootName ? rootName : ""};
        for (size_t i = 0; i < todo.size(); ++i) {
            const Element* e = nullptr;
            for (auto& k : doc.kids)
                if (k.attr("Name") == todo[i]) e = &k;
            if (!e) fail(InvalidArgumentException, "no node named " + todo[i]);
            bool seen = false;
            for (auto& k : out.kids) seen |= k.attr("Name") == todo[i];
            if (seen) continue;
            out.kids.push_back(*e);
            if (i == 0 && doRenameToRoot) out.kids.back().attrs["Name"] = "Root";
            for (auto& k : e->kids)
                if (k.tag == "pFeature") todo.push_back(trimmed(k.text));
        }
        return static_cast<Object*>(newFactory(toXml(out), "", f->suppressStrings));
    });
}
API void* CNodeMapFactory_CreateNodeMap_1(void* self, const char* deviceName, BOOL doRelease, void** ex) {
    return guard(ex, [&]() -> void* {
        auto* f = as<NodeMapFactoryObj>(self);
        NodeMap* m = buildMap(parsed(f), deviceName ? deviceName : "Device", f->suppressStrings);
        if (doRelease) f->xml.clear(), f->problem = "camera description already released";
        return static_cast<Object*>(m);
    });
}
API void CNodeMapFactory_GetSupportedSchemaVersions(void* self, void** versions, uint64_t* count, void** ex) {
    guard(ex, [&] {
        as<NodeMapFactoryObj>(self);
        *versions = dupStrings({"1.0", "1.1"}), *count = 2;
    });
}
API void CNodeMapFactory__Free(void* self) { delete static_cast<Object*>(self); }
