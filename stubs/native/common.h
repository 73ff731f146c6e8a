// Stand-in for the native camera runtime (libBasler.Pylon.ExternC.so), which cannot be had here.
// Shared declarations of the stand-in's files: error records, strings and arrays handed out,
// the object model (every handle is an Object*; casts to a parent give the same pointer),
// info property bags, node maps and simulated cameras.
#pragma once
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <functional>
#include <map>
#include <memory>
#include <mutex>
#include <stdexcept>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))
typedef int32_t BOOL;

// Codes of Internals/Exceptions/ExceptionType.cs.
enum ErrorType {
    GenericException = 0, AccessException, BadAllocException, DynamicCastException, InvalidArgumentException,
    LogicalErrorException, OutOfRangeException, PropertyException, RuntimeException, TimeoutException
};

// Values of Internals/Enums/Enums.cs AccessMode.
enum AccessMode { NI = 0, NA = 1, WO = 2, RO = 3, RW = 4 };

struct Error : std::runtime_error {
    int type;
    std::string file; // where it was raised
    int line;
    Error(int t, const std::string& m, const std::string& f, int l) : std::runtime_error(m), type(t), file(f), line(l) {}
};
// Throws an Error that records the caller's file and line.
[[noreturn]] void fail(int type, const std::string& message, const char* file = __builtin_FILE(), int line = __builtin_LINE());

// The record that PInvoker.HandleExceptions reads and frees with ExceptionDetails__Free, and that
// managed callbacks hand back (built by ExceptionDetailsPointerBuilder, freed by their destroy delegate).
struct ExceptionRecord {
    int32_t type;
    char* description;
    char* sourceFileName;
    int32_t sourceLine;
};
void* makeException(int type, const std::string& description, const std::string& file, int line);
// Turns the record a managed callback wrote into an Error (after freeing it through destroy) and throws it.
void rethrowManaged(void* record, void (*destroy)(void*));

// Runs f, writing NULL or a new ExceptionRecord to *ex; returns f's value or a zero value.
template <class F> auto guard(void** ex, F f) -> decltype(f()) {
    if (ex) *ex = nullptr;
    try {
        return f();
    } catch (const Error& e) {
        if (ex) *ex = makeException(e.type, e.what(), e.file, e.line);
    } catch (const std::exception& e) {
        if (ex) *ex = makeException(GenericException, e.what(), "", 0);
    }
    return decltype(f())();
}

// Owned strings (freed by NativeString__Free), string arrays (NativeStringArray__Free) and plain
// arrays of handles or numbers (freed with free() by the NativeArray_* exports).
char* dupString(const std::string& s);
char** dupStrings(const std::vector<std::string>& items);
template <class T> T* dupArray(const std::vector<T>& items) {
    T* p = static_cast<T*>(malloc(sizeof(T) * (items.empty() ? 1 : items.size())));
    for (size_t i = 0; i < items.size(); ++i) p[i] = items[i];
    return p;
}

struct Object {
    virtual ~Object() = default;
};
template <class T> T* as(void* self) {
    T* p = dynamic_cast<T*>(static_cast<Object*>(self));
    if (!p) fail(DynamicCastException, "wrong object type");
    return p;
}

// CTlInfo, CInterfaceInfo, CDeviceInfo: ordered name/value pairs (IProperties).
struct Properties : Object {
    std::vector<std::pair<std::string, std::string>> items;
    bool has(const std::string& name) const;
    std::string get(const std::string& name) const; // "" when missing
    void set(const std::string& name, const std::string& value);
    bool isSubsetOf(const Properties& other) const;  // every pair of this one is in other
};
struct TlInfo : Properties {};
struct InterfaceInfo : Properties {};
struct DeviceInfo : Properties {};

// Node maps (nodemap.cpp). Node kinds follow the node wrappers in Internals/Native.
struct NodeMap;
enum NodeKind { KValue, KInteger, KFloat, KEnumeration, KEnumEntry, KBoolean, KCommand, KString, KRegister, KPort, KCategory };
struct Node : Object {
    NodeMap* map = nullptr;
    std::string name, displayName, toolTip, description;
    NodeKind kind = KValue;
    int access = RW;           // access while the map is open (see NodeMap::open)
    bool needsOpen = true;     // NA while the map is closed
    int64_t intValue = 0, intMin = 0, intMax = 0, intInc = 1;
    double floatValue = 0, floatMin = 0, floatMax = 0;
    std::string stringValue, unit;
    int64_t maxLength = 0;
    bool boolValue = false;
    bool commandDone = true;
    std::vector<uint8_t> bytes;      // register and port contents
    std::vector<Node*> children;     // enum entries, category features, selected features
    std::vector<Node*> parents;
    std::vector<std::function<void(Node*)>> onChange; // hooks run after a value is written or a command executed
    int accessNow() const;
};
struct NodeMap : Object {
    std::string deviceName;
    std::vector<std::unique_ptr<Node>> nodes;
    bool open = true;
    std::recursive_mutex lock;
    Node* find(const std::string& name) const;  // nullptr when missing
    Node* get(const std::string& name) const;   // fails (InvalidArgumentException) when missing
    Node* add(NodeKind kind, const std::string& name);
    // Helpers for the engine's own users (camera, grabbing, converter, writers).
    int64_t getInt(const std::string& name) const;
    void setInt(const std::string& name, int64_t v);
    Node* addInt(const std::string& name, int64_t v, int64_t min, int64_t max, int64_t inc = 1);
    Node* addFloat(const std::string& name, double v, double min, double max);
    Node* addEnum(const std::string& name, const std::vector<std::pair<std::string, int64_t>>& entries, int64_t v);
    Node* addBool(const std::string& name, bool v);
    Node* addCommand(const std::string& name, std::function<void()> action);
    Node* addString(const std::string& name, const std::string& v, int64_t maxLength);
};

// Simulated cameras (devices.cpp): one table row each, with their device node map.
struct SimCamera {
    DeviceInfo info;                 // DeviceClass, FriendlyName, FullName, VendorName, SerialNumber, ...
    std::unique_ptr<NodeMap> deviceMap;
    bool present = true;             // false after DeviceReset until the camera is enumerated again
    std::map<std::string, std::vector<uint8_t>> files; // device file store
    std::function<void()> onRemoved; // set by the instant camera that uses it
};
std::vector<SimCamera*> simCameras();                     // all simulated cameras
std::unique_ptr<NodeMap> makeDeviceNodeMap(SimCamera* cam); // nodes.cpp builds the device's features
std::unique_ptr<NodeMap> makeSmallNodeMap(const std::string& kind); // "TL", "StreamGrabber", "EventGrabber", "InstantCamera", "Interface", "Converter", "VideoWriter"

// Pixel type arithmetic decoded from the PixelType value (pixel.cpp; layout in src/Native.cs).
uint32_t pixelBitsPerPixel(int64_t pixelType);
uint32_t pixelSamplesPerPixel(int64_t pixelType);
uint32_t pixelBitDepth(int64_t pixelType);
uint64_t pixelStride(int64_t pixelType, uint32_t width, int64_t paddingX);

// ABI notes for every file: PixelType values cross as int64_t (the managed enum is long); other enums
// as int32_t; bool returns and parameters are BOOL (int32_t) unless the DllImport says I1/byte (then uint8_t);
// strings in are UTF-8; every exported symbol uses the exact EntryPoint (or method name) of its DllImport.
