// Stand-in for the native camera runtime, which cannot be had here.
// Data containers and components (CPylonDataContainer_*, CPylonDataComponent_*,
// DataContainerFactory_CreateFromFile) and file access on a camera's file store
// (IDevFileStream_*, ODevFileStream_*, mirroring std::istream / std::ostream state).
//
// Container file (Save/Load/CreateFromFile), little-endian: char[4] "SDCF", uint32 version 1,
// uint32 component count; per component: int32 component type, int64 pixel type, uint32 width,
// height, offsetX, offsetY, uint64 paddingX, timestamp, source id, data size, then the data bytes.
#include "camera.h"
#include <algorithm>
#include <cstdio>

struct Component {
    std::shared_ptr<void> keep; // holds the bytes data points into
    const uint8_t* data = nullptr;
    uint64_t size = 0;
    int32_t type = ComponentUndefined;
    int64_t pixelType = 0;
    uint32_t width = 0, height = 0, offsetX = 0, offsetY = 0;
    uint64_t paddingX = 0, timestamp = 0, sourceId = 0;
};
struct DataContainer : Object {
    std::vector<Component> parts;
};
struct DataComponent : Object {
    bool valid = false;
    Component c;
};

// An image result gives one intensity component over its buffer; failed or compressed ones none.
void* newDataContainer(const std::shared_ptr<GrabData>& d) {
    auto* c = new DataContainer;
    if (d->ok && d->payloadType == PayloadImage && d->buffer)
        c->parts.push_back({d, d->buffer, d->payloadSize, ComponentIntensity, d->pixelType, d->width, d->height,
                            d->offsetX, d->offsetY, d->paddingX, d->timestamp, 0});
    return static_cast<Object*>(c);
}

// ---- container file --------------------------------------------------------------------------

static void saveContainer(const DataContainer& c, const char* fileName) {
    if (!fileName) fail(InvalidArgumentException, "The file name is NULL.");
    FILE* f = fopen(fileName, "wb");
    if (!f) fail(RuntimeException, std::string("Cannot write ") + fileName);
    auto put = [&](const void* p, size_t n) { return fwrite(p, 1, n, f) == n; };
    uint32_t head[2] = {1, uint32_t(c.parts.size())};
    bool ok = put("SDCF", 4) && put(head, sizeof head);
    for (const Component& p : c.parts) {
        uint32_t dims[4] = {p.width, p.height, p.offsetX, p.offsetY};
        uint64_t rest[4] = {p.paddingX, p.timestamp, p.sourceId, p.size};
        ok = ok && put(&p.type, 4) && put(&p.pixelType, 8) && put(dims, sizeof dims) && put(rest, sizeof rest) && put(p.data, p.size);
    }
    if (fclose(f) != 0 || !ok) fail(RuntimeException, std::string("Cannot write ") + fileName);
}

// Reads the components; their data are kept one after another in bytes (offsets in data).
static std::vector<Component> loadContainer(const char* fileName, std::vector<uint8_t>& bytes) {
    if (!fileName) fail(InvalidArgumentException, "The file name is NULL.");
    FILE* f = fopen(fileName, "rb");
    if (!f) fail(RuntimeException, std::string("Cannot read ") + fileName);
    std::unique_ptr<FILE, int (*)(FILE*)> closer(f, fclose);
    auto get = [&](void* p, size_t n) {
        if (fread(p, 1, n, f) != n) fail(RuntimeException, std::string("Not a data container file: ") + fileName);
    };
    char magic[4];
    uint32_t head[2];
    get(magic, 4), get(head, sizeof head);
    if (memcmp(magic, "SDCF", 4) || head[0] != 1) fail(RuntimeException, std::string("Not a data container file: ") + fileName);
    std::vector<Component> parts(head[1]);
    for (Component& p : parts) {
        uint32_t dims[4];
        uint64_t rest[4];
        get(&p.type, 4), get(&p.pixelType, 8), get(dims, sizeof dims), get(rest, sizeof rest);
        p.width = dims[0], p.height = dims[1], p.offsetX = dims[2], p.offsetY = dims[3];
        p.paddingX = rest[0], p.timestamp = rest[1], p.sourceId = rest[2], p.size = rest[3];
        if (p.size > (1ull << 32)) fail(RuntimeException, std::string("Not a data container file: ") + fileName);
        p.data = reinterpret_cast<const uint8_t*>(bytes.size());
        bytes.resize(bytes.size() + p.size);
        get(bytes.data() + uintptr_t(p.data), p.size);
    }
    return parts;
}
static void placeParts(std::vector<Component>& parts, std::shared_ptr<void> keep, const uint8_t* base) {
    for (Component& p : parts) p.keep = keep, p.data = base + uintptr_t(p.data);
}

// ---- container and component exports --------------------------------------------------------

static DataContainer* C(void* self) { return as<DataContainer>(self); }
static Component& P(void* self) { return as<DataComponent>(self)->c; }
static void* newComponent(const Component* c) {
    auto* d = new DataComponent;
    if (c) d->valid = true, d->c = *c;
    return static_cast<Object*>(d);
}

API void* CPylonDataContainer__New() { return static_cast<Object*>(new DataContainer); }
API void CPylonDataContainer__Free(void* self) { delete static_cast<Object*>(self); }
API int64_t CPylonDataContainer_GetDataComponentCount(void* self, void** ex) { return guard(ex, [&] { return int64_t(C(self)->parts.size()); }); }
API void* CPylonDataContainer_GetDataComponent(void* self, int64_t index, void** ex) {
    return guard(ex, [&]() -> void* {
        auto& parts = C(self)->parts;
        if (index < 0 || index >= int64_t(parts.size())) fail(OutOfRangeException, "No data component " + std::to_string(index));
        return newComponent(&parts[index]);
    });
}
API void CPylonDataContainer_Save(void* self, const char* fileName, void** ex) { guard(ex, [&] { saveContainer(*C(self), fileName); }); }
API void CPylonDataContainer_Load(void* self, const char* fileName, void** ex) {
    guard(ex, [&] {
        auto bytes = std::make_shared<std::vector<uint8_t>>();
        auto parts = loadContainer(fileName, *bytes);
        placeParts(parts, bytes, bytes->data());
        C(self)->parts = std::move(parts);
    });
}
// Image components match any type but Undefined (type -1) and any source (sourceId ~0).
static void* firstImage(void* self, int32_t type, uint64_t sourceId, uint8_t throwIfNotFound) {
    for (const Component& p : C(self)->parts)
        if (p.type != ComponentUndefined && (type == -1 || p.type == type) && (sourceId == ~0ull || p.sourceId == sourceId)) return newComponent(&p);
    if (throwIfNotFound) fail(RuntimeException, "The container has no matching image component.");
    return newComponent(nullptr);
}
API void* CPylonDataContainer_GetFirstImageDataComponent(void* self, uint8_t throwIfNotFound, void** ex) {
    return guard(ex, [&] { return firstImage(self, -1, ~0ull, throwIfNotFound); });
}
API void* CPylonDataContainer_GetFirstImageDataComponentByTypeAndSource(void* self, int32_t type, uint64_t sourceId, uint8_t throwIfNotFound, void** ex) {
    return guard(ex, [&] { return firstImage(self, type, sourceId, throwIfNotFound); });
}

API void CPylonDataComponent__Free(void* self) { delete static_cast<Object*>(self); }
API BOOL CPylonDataComponent_IsValid(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return as<DataComponent>(self)->valid; }); }
API int32_t CPylonDataComponent_GetComponentType(void* self, void** ex) { return guard(ex, [&] { return P(self).type; }); }
API int64_t CPylonDataComponent_GetPixelType(void* self, void** ex) { return guard(ex, [&] { return P(self).pixelType; }); }
API uint32_t CPylonDataComponent_GetWidth(void* self, void** ex) { return guard(ex, [&] { return P(self).width; }); }
API uint32_t CPylonDataComponent_GetHeight(void* self, void** ex) { return guard(ex, [&] { return P(self).height; }); }
API uint32_t CPylonDataComponent_GetOffsetX(void* self, void** ex) { return guard(ex, [&] { return P(self).offsetX; }); }
API uint32_t CPylonDataComponent_GetOffsetY(void* self, void** ex) { return guard(ex, [&] { return P(self).offsetY; }); }
API uint64_t CPylonDataComponent_GetPaddingX(void* self, void** ex) { return guard(ex, [&] { return P(self).paddingX; }); }
API void* CPylonDataComponent_GetData(void* self, void** ex) { return guard(ex, [&]() -> void* { return const_cast<uint8_t*>(P(self).data); }); }
API int64_t CPylonDataComponent_GetDataSize(void* self, void** ex) { return guard(ex, [&] { return int64_t(P(self).size); }); }
API uint64_t CPylonDataComponent_GetTimeStamp(void* self, void** ex) { return guard(ex, [&] { return P(self).timestamp; }); }
API uint64_t CPylonDataComponent_GetSourceId(void* self, void** ex) { return guard(ex, [&] { return P(self).sourceId; }); }

// Loads a container file into a grab result whose buffer holds the component data one after
// another (described by the first component) with the caller's buffer context; the container
// (C# owns it) shares that buffer. *bufferAddress is the buffer.
API void DataContainerFactory_CreateFromFile(const char* fileName, void* context, void** container, void** grabResultPtr, void** bufferAddress, void** ex) {
    guard(ex, [&] {
        auto d = std::make_shared<GrabData>();
        auto parts = loadContainer(fileName, d->own);
        d->buffer = d->own.empty() ? nullptr : d->own.data();
        d->payloadSize = d->own.size();
        d->context = context;
        if (parts.empty()) d->payloadType = PayloadUndefined;
        else {
            const Component& p = parts[0];
            d->pixelType = p.pixelType, d->width = p.width, d->height = p.height, d->offsetX = p.offsetX;
            d->offsetY = p.offsetY, d->paddingX = p.paddingX, d->timestamp = p.timestamp;
        }
        placeParts(parts, d, d->buffer);
        auto* c = new DataContainer;
        c->parts = std::move(parts);
        *container = static_cast<Object*>(c);
        *grabResultPtr = static_cast<Object*>(new GrabResultPtr(d));
        *bufferAddress = d->buffer;
    });
}

// ---- device file streams ---------------------------------------------------------------------

// A stream on one file of a camera's store; the flags mirror std::ios failbit / eofbit.
struct DevFile : Object {
    SimCamera* cam = nullptr;
    std::string name;
    bool isOpen = false, failed = false, eof = false;
    uint64_t pos = 0;
    int64_t count = 0;
    std::vector<uint8_t>* file() {
        auto it = cam->files.find(name);
        return isOpen && it != cam->files.end() ? &it->second : nullptr;
    }
};
static DevFile* F(void* self) { return as<DevFile>(self); }

// Opening fails (failbit) for an unknown file name or a closed camera; a node map that is no
// camera's device map is an InvalidArgumentException.
static void openFile(void* self, void* nodeMap, const char* fileName, bool truncate) {
    DevFile* s = F(self);
    NodeMap* m = as<NodeMap>(nodeMap);
    SimCamera* cam = nullptr;
    for (SimCamera* c : simCameras())
        if (c->deviceMap.get() == m) cam = c;
    if (!cam) fail(InvalidArgumentException, "The node map is not the device node map of a camera.");
    if (!fileName) fail(InvalidArgumentException, "The file name is NULL.");
    if (s->isOpen || !m->open || !cam->files.count(fileName)) {
        s->failed = true;
        return;
    }
    s->cam = cam, s->name = fileName, s->isOpen = true, s->failed = s->eof = false, s->pos = 0, s->count = 0;
    if (truncate) cam->files[fileName].clear();
}
static void closeFile(void* self) {
    DevFile* s = F(self);
    if (!s->isOpen) s->failed = true;
    s->isOpen = false;
}

API void* IDevFileStream__New_5() { return static_cast<Object*>(new DevFile); }
API void IDevFileStream__Free(void* self) { delete static_cast<Object*>(self); }
API BOOL IDevFileStream_is_open(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return F(self)->isOpen; }); }
API BOOL IDevFileStream_good(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return !F(self)->failed && !F(self)->eof; }); }
API BOOL IDevFileStream_fail(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return F(self)->failed; }); }
API void IDevFileStream_open(void* self, void* nodeMap, const char* fileName, void** ex) { guard(ex, [&] { openFile(self, nodeMap, fileName, false); }); }
// Reads up to count bytes; fewer (end of file) set eof and fail, like std::istream::read.
API void IDevFileStream_read(void* self, void* buffer, int64_t count, void** ex) {
    guard(ex, [&] {
        DevFile* s = F(self);
        s->count = 0;
        std::vector<uint8_t>* f = s->file();
        if (!f || s->failed || s->eof || count < 0) {
            s->failed = true;
            return;
        }
        uint64_t n = std::min<uint64_t>(count, f->size() > s->pos ? f->size() - s->pos : 0);
        if (n) memcpy(buffer, f->data() + s->pos, n);
        s->pos += n, s->count = int64_t(n);
        if (int64_t(n) < count) s->eof = s->failed = true;
    });
}
API int64_t IDevFileStream_gcount(void* self, void** ex) { return guard(ex, [&] { return F(self)->count; }); }
API void IDevFileStream_close(void* self, void** ex) { guard(ex, [&] { closeFile(self); }); }

API void* ODevFileStream__New_3() { return static_cast<Object*>(new DevFile); }
API void ODevFileStream__Free(void* self) { delete static_cast<Object*>(self); }
API BOOL ODevFileStream_is_open(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return F(self)->isOpen; }); }
API BOOL ODevFileStream_fail(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return F(self)->failed; }); }
API BOOL ODevFileStream_eof(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return F(self)->eof; }); }
// Opening an existing file for writing empties it; writes append.
API void ODevFileStream_open(void* self, void* nodeMap, const char* fileName, void** ex) { guard(ex, [&] { openFile(self, nodeMap, fileName, true); }); }
API void ODevFileStream_write(void* self, void* buffer, int64_t count, void** ex) {
    guard(ex, [&] {
        DevFile* s = F(self);
        std::vector<uint8_t>* f = s->file();
        if (!f || s->failed || count < 0) {
            s->failed = true;
            return;
        }
        f->insert(f->end(), static_cast<uint8_t*>(buffer), static_cast<uint8_t*>(buffer) + count);
    });
}
API void ODevFileStream_flush(void* self, void** ex) {
    guard(ex, [&] {
        if (!F(self)->file()) F(self)->failed = true;
    });
}
API void ODevFileStream_close(void* self, void** ex) { guard(ex, [&] { closeFile(self); }); }
