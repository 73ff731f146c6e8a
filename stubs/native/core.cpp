// Stand-in for the native camera runtime, which cannot be had here.
// Core: error records, owned strings and arrays, info property bags, versions, library
// init/terminate, value correction and the pixel-type exports.
#include "common.h"
#include <algorithm>
#include <cstdio>

#ifndef STUB_VERSION
#error "STUB_VERSION must be defined (make VERSION=a.b.c.d)"
#endif

void fail(int type, const std::string& message, const char* file, int line) { throw Error(type, message, file, line); }

void* makeException(int type, const std::string& description, const std::string& file, int line) {
    auto* r = static_cast<ExceptionRecord*>(malloc(sizeof(ExceptionRecord)));
    r->type = type;
    r->description = strdup(description.c_str());
    r->sourceFileName = strdup(file.c_str());
    r->sourceLine = line;
    return r;
}

void rethrowManaged(void* record, void (*destroy)(void*)) {
    if (!record) return;
    auto* r = static_cast<ExceptionRecord*>(record);
    Error e(r->type, r->description ? r->description : "", r->sourceFileName ? r->sourceFileName : "", r->sourceLine);
    if (destroy) destroy(record);
    throw e;
}

char* dupString(const std::string& s) { return strdup(s.c_str()); }

char** dupStrings(const std::vector<std::string>& items) {
    auto** p = static_cast<char**>(malloc(sizeof(char*) * (items.empty() ? 1 : items.size())));
    for (size_t i = 0; i < items.size(); ++i) p[i] = dupString(items[i]);
    return p;
}

bool Properties::has(const std::string& name) const {
    for (auto& kv : items)
        if (kv.first == name) return true;
    return false;
}
std::string Properties::get(const std::string& name) const {
    for (auto& kv : items)
        if (kv.first == name) return kv.second;
    return "";
}
void Properties::set(const std::string& name, const std::string& value) {
    for (auto& kv : items)
        if (kv.first == name) { kv.second = value; return; }
    items.emplace_back(name, value);
}
bool Properties::isSubsetOf(const Properties& other) const {
    for (auto& kv : items)
        if (!other.has(kv.first) || other.get(kv.first) != kv.second) return false;
    return true;
}

API void ExceptionDetails__Free(void* p) {
    if (!p) return;
    auto* r = static_cast<ExceptionRecord*>(p);
    free(r->description);
    free(r->sourceFileName);
    free(r);
}
API void NativeString__Free(void* p) { free(p); }
API void NativeStringArray__Free(void* arr, uint64_t count) {
    if (!arr) return;
    for (uint64_t i = 0; i < count; ++i) free(static_cast<char**>(arr)[i]);
    free(arr);
}
API void NativeArray__Free(void* arr) { free(arr); }
API void NativeArray_FreeValueArray(void* arr) { free(arr); }
API void NativeArray_FreeDeviceInfoArray(void* arr) { free(arr); }
API void NativeArray_FreeEnumEntryArray(void* arr) { free(arr); }
API void NativeArray_FreeNodeArray(void* arr) { free(arr); }
API void NativeArray_FreeInterfaceInfoArray(void* arr) { free(arr); }
API void NativeArray_FreeTlInfoArray(void* arr) { free(arr); }

API const char* LibraryVersion_GetVersion() { return STUB_VERSION; }

// Versions: the runtime's own version is STUB_VERSION ("major.minor.subminor.build").
struct VersionInfo : Object {
    uint32_t v[4] = {0, 0, 0, 0};
};
static void ownVersion(uint32_t v[4]) {
    v[0] = v[1] = v[2] = v[3] = 0;
    sscanf(STUB_VERSION, "%u.%u.%u.%u", &v[0], &v[1], &v[2], &v[3]);
}
API void* VersionInfo__New_1(BOOL checkBuild) {
    auto* p = new VersionInfo;
    ownVersion(p->v); // checkBuild only matters for comparisons, which nothing here does
    return static_cast<Object*>(p);
}
API void* VersionInfo__New_2(uint32_t major, uint32_t minor, uint32_t subminor) {
    auto* p = new VersionInfo;
    p->v[0] = major, p->v[1] = minor, p->v[2] = subminor;
    return static_cast<Object*>(p);
}
API void* VersionInfo__New_3(uint32_t major, uint32_t minor, uint32_t subminor, uint32_t build) {
    auto* p = new VersionInfo;
    p->v[0] = major, p->v[1] = minor, p->v[2] = subminor, p->v[3] = build;
    return static_cast<Object*>(p);
}
API uint32_t VersionInfo_getMajor(void* self, void** ex) { return guard(ex, [&] { return as<VersionInfo>(self)->v[0]; }); }
API uint32_t VersionInfo_getMinor(void* self, void** ex) { return guard(ex, [&] { return as<VersionInfo>(self)->v[1]; }); }
API uint32_t VersionInfo_getSubminor(void* self, void** ex) { return guard(ex, [&] { return as<VersionInfo>(self)->v[2]; }); }
API uint32_t VersionInfo_getBuild(void* self, void** ex) { return guard(ex, [&] { return as<VersionInfo>(self)->v[3]; }); }
API void VersionInfo__Free(void* self) { delete static_cast<Object*>(self); }

// Library lifetime and settings.
static std::mutex globalLock;
static int initCount = 0;

API void Global_PylonInitialize(void** ex) {
    guard(ex, [&] { std::lock_guard<std::mutex> l(globalLock); ++initCount; });
}
API void Global_PylonTerminate(BOOL shutDownLogging, void** ex) {
    guard(ex, [&] {
        std::lock_guard<std::mutex> l(globalLock);
        if (initCount == 0) fail(LogicalErrorException, "PylonTerminate called without PylonInitialize");
        --initCount;
    });
}
API void Global_GetPylonVersion(uint32_t* major, uint32_t* minor, uint32_t* subminor, uint32_t* build, void** ex) {
    guard(ex, [&] {
        uint32_t v[4];
        ownVersion(v);
        *major = v[0], *minor = v[1], *subminor = v[2], *build = v[3];
    });
}
API char* Global_GetPylonVersionString(void** ex) { // freed by the CLR marshaller with free()
    return guard(ex, [&] { return strdup(STUB_VERSION); });
}
API void* Global_GetVersionString(uint32_t major, uint32_t minor, uint32_t subminor, uint32_t build, void** ex) {
    return guard(ex, [&]() -> void* {
        return dupString(std::to_string(major) + "." + std::to_string(minor) + "." + std::to_string(subminor) + "." +
                         std::to_string(build));
    });
}
// No transport layer here takes GenTL properties: the data are checked and dropped.
API void Global_SetProperty(int32_t propertyId, void* pData, int64_t size, void** ex) {
    guard(ex, [&] {
        if (size < 0 || (size > 0 && !pData)) fail(InvalidArgumentException, "invalid property data");
    });
}

// Value correction (ValueCorrection: None 0, RoundUp 1, RoundDown 2, ToNearestValue 3) onto the grid min + k*inc.
API int64_t Global_CorrectIntValue(int64_t min, int64_t max, int64_t inc, int64_t value, int32_t correction, void** ex) {
    return guard(ex, [&]() -> int64_t {
        if (inc <= 0 || min > max || correction < 0 || correction > 3) fail(InvalidArgumentException, "invalid min, max, increment or correction");
        // Offsets from min, unsigned so that no span of int64 overflows.
        uint64_t u = uint64_t(inc), off = uint64_t(value) - uint64_t(min), top = (uint64_t(max) - uint64_t(min)) / u * u;
        if (correction == 0) {
            if (value < min || value > max || off % u != 0)
                fail(OutOfRangeException, "value " + std::to_string(value) + " is out of range or not on the increment");
            return value;
        }
        if (value <= min) return min;
        uint64_t down = std::min(off, top) / u * u, up = down + u;
        if (down == off || off >= top || correction == 2) return int64_t(uint64_t(min) + down);
        return int64_t(uint64_t(min) + (correction == 1 || up - off <= off - down ? up : down));
    });
}
API double Global_CorrectDoubleValue(double min, double max, double value, void** ex) {
    return guard(ex, [&] {
        if (!(min <= max)) fail(InvalidArgumentException, "min is greater than max");
        return value < min ? min : value > max ? max : value;
    });
}

// Pixel-type exports over pixel.cpp.
API uint32_t Global_BitPerPixel(int64_t pixelType, void** ex) { return guard(ex, [&] { return pixelBitsPerPixel(pixelType); }); }
API uint32_t Global_SamplesPerPixel(int64_t pixelType, void** ex) { return guard(ex, [&] { return pixelSamplesPerPixel(pixelType); }); }
API uint32_t Global_BitDepth(int64_t pixelType, void** ex) { return guard(ex, [&] { return pixelBitDepth(pixelType); }); }
API BOOL Global_ComputeStride(int64_t* strideBytes, int64_t pixelType, uint32_t width, int64_t paddingX, void** ex) {
    return guard(ex, [&]() -> BOOL {
        if ((uint64_t(width) * pixelBitsPerPixel(pixelType)) % 8 != 0) return 0;
        *strideBytes = int64_t(pixelStride(pixelType, width, paddingX));
        return 1;
    });
}
API uint64_t Global_ComputeBufferSize(int64_t pixelType, uint32_t width, uint32_t height, int64_t paddingX, void** ex) {
    return guard(ex, [&] { return pixelStride(pixelType, width, paddingX) * height; });
}
