// Stand-in for the native camera runtime, which cannot be had here.
// Grab results (CGrabResultPtr_*, CGrabResultData_*), the test pattern, the compressed payload and
// the image decompressor (CImageDecompressor_*).
//
// Test pattern of frame n (n = the result's ImageNumber, 1 for the first frame after StartGrabbing)
// at pixel (x, y), counted from the top-left corner of the delivered image (offsets do not enter):
//   v = x + y + n; a sample of colour channel c is (v + 85 * c) masked to the format's bit depth,
//   c = 0 red (and mono, Bayer), 1 green, 2 blue; a fourth (alpha) sample is all ones.
//   Samples are stored little-endian in bytes = bits per pixel / 8 / samples, channels in memory order
//   R,G,B(,A), or B,G,R(,A) for the BGR formats. So Mono8 = (x + y + n) & 0xFF, Mono12 = 16-bit
//   (x + y + n) & 0xFFF, RGB8packed = (v, v + 85, v + 170) & 0xFF, BGRA8packed = (v + 170, v + 85, v, 255).
//   Formats whose samples are not whole bytes (10p, 12p, packed): byte i of row y = (i + y + n) & 0xFF.
//   Rows have no padding (PaddingX 0).
//
// Compressed payload (ImageCompressionMode On; payload type DeviceSpecific), little-endian:
//   0  char[4] "SRLE"        4  uint32 version 1       8  int64 pixel type
//   16 uint32 width          20 uint32 height          24 uint32 offsetX        28 uint32 offsetY
//   32 uint64 FNV-1a 64 hash of the compression descriptor the camera used
//   40 uint64 raw size (stride * height)               48 uint64 size of the run-length data
//   56 run-length data: pairs (count 1..255, byte d) that expand to the differences
//      d[i] = raw[i] - raw[i - 1] (mod 256, raw[-1] = 0) of the raw image bytes.
// Compression descriptor (register BslImageCompressionDescriptor, 16 bytes): char[4] "SDSC",
//   uint32 version 1, uint32 method 1 (byte differences, run-length), uint32 longest run 255.
// CompressionInfo (ref struct of ImageDecompressor), natural alignment, 72 bytes:
//   int32 hasCompressedImage (BOOL), int32 compressionStatus (Ok 0, BufferOverflow 1, Error 2),
//   int32 lossy (BOOL), int64 pixelType @16, uint32 width, height, offsetX, offsetY @24..36,
//   uint64 paddingX @40, uint32 paddingY @48, uint64 decompressedImageSize @56,
//   uint64 decompressedPayloadSize @64.
#include "camera.h"
#include "nodemap.h"

// ---- grab data -------------------------------------------------------------------------------

GrabData::~GrabData() {
    if (factory && (buffer || context)) callManaged(*factory->s, factory->s->d.release, false, static_cast<void*>(buffer), context);
}

int64_t enumValue(NodeMap& m, const std::string& name) { return m.get(name)->intValue; }

void fillPattern(uint8_t* dst, int64_t pt, uint32_t width, uint32_t height, int64_t n) {
    uint32_t bits = pixelBitsPerPixel(pt), spp = pixelSamplesPerPixel(pt), depth = pixelBitDepth(pt);
    uint64_t stride = pixelStride(pt, width, 0);
    bool whole = bits % 8 == 0 && (bits / 8) % spp == 0;
    uint32_t bps = whole ? bits / 8 / spp : 0, id = uint32_t(pt) & 0xFFFF;
    bool bgr = (pt & (1 << 25)) && (id == 0x15 || id == 0x17 || id == 0x19 || id == 0x1B);
    uint64_t mask = depth >= 64 ? ~0ull : (1ull << depth) - 1;
    for (uint32_t y = 0; y < height; ++y) {
        uint8_t* row = dst + y * stride;
        if (!whole) {
            for (uint64_t i = 0; i < stride; ++i) row[i] = uint8_t(i + y + n);
            continue;
        }
        for (uint32_t x = 0; x < width; ++x)
            for (uint32_t s = 0; s < spp; ++s) {
                uint32_t c = bgr && s < 3 ? 2 - s : s;
                uint64_t v = c == 3 ? mask : (x + y + n + 85 * c) & mask;
                uint8_t* p = row + (uint64_t(x) * spp + s) * bps;
                for (uint32_t b = 0; b < bps; ++b) p[b] = uint8_t(v >> (8 * b));
            }
    }
}

// ---- compression -----------------------------------------------------------------------------

struct PayloadHeader {
    char magic[4];
    uint32_t version;
    int64_t pixelType;
    uint32_t width, height, offsetX, offsetY;
    uint64_t descriptorHash, rawSize, dataSize;
};
static_assert(sizeof(PayloadHeader) == 56, "payload header layout");

struct CompressionInfo {
    int32_t hasCompressedImage, compressionStatus, lossy;
    int64_t pixelType;
    uint32_t width, height, offsetX, offsetY;
    uint64_t paddingX;
    uint32_t paddingY;
    uint64_t decompressedImageSize, decompressedPayloadSize;
};
static_assert(sizeof(CompressionInfo) == 72, "compression info layout");

static const std::vector<uint8_t>& descriptorBytes() {
    static const std::vector<uint8_t> d = [] {
        const uint32_t fields[3] = {1, 1, 255};
        std::vector<uint8_t> v{'S', 'D', 'S', 'C'};
        v.resize(16);
        memcpy(v.data() + 4, fields, sizeof fields);
        return v;
    }();
    return d;
}
static uint64_t fnv64(const std::vector<uint8_t>& b) {
    uint64_t h = 1469598103934665603ull;
    for (uint8_t c : b) h = (h ^ c) * 1099511628211ull;
    return h;
}
static void checkDescriptor(const std::vector<uint8_t>& d) {
    if (d != descriptorBytes()) fail(InvalidArgumentException, "The compression descriptor is not one of this runtime.");
}

uint64_t compressedBound(uint64_t rawSize) { return sizeof(PayloadHeader) + 2 * rawSize; }

uint64_t compressImage(uint8_t* dst, const std::vector<uint8_t>& raw, int64_t pt, uint32_t w, uint32_t h, uint32_t ox, uint32_t oy) {
    uint8_t* out = dst + sizeof(PayloadHeader);
    auto diff = [&](size_t i) { return uint8_t(raw[i] - (i ? raw[i - 1] : 0)); };
    for (size_t i = 0; i < raw.size();) {
        size_t run = 1;
        while (i + run < raw.size() && run < 255 && diff(i + run) == diff(i)) ++run;
        *out++ = uint8_t(run), *out++ = diff(i);
        i += run;
    }
    PayloadHeader hd{{'S', 'R', 'L', 'E'}, 1, pt, w, h, ox, oy, fnv64(descriptorBytes()), raw.size(), uint64_t(out - dst) - sizeof(PayloadHeader)};
    memcpy(dst, &hd, sizeof hd);
    return out - dst;
}

bool addCompressionNodes(NodeMap& m) {
    if (m.find("ImageCompressionMode")) return false;
    Node* mode = m.addEnum("ImageCompressionMode", {{"Off", CompressionOff}, {"On", CompressionOn}}, CompressionOff);
    Node* desc = m.add(KRegister, "BslImageCompressionDescriptor");
    desc->access = RO;
    desc->bytes = descriptorBytes();
    if (Node* cat = m.find("ImageFormatControl"))
        for (Node* n : {mode, desc}) cat->children.push_back(n), n->parents.push_back(cat);
    return true;
}
bool compressionOn(NodeMap& m) {
    Node* n = m.find("ImageCompressionMode");
    Node* e = n ? entryOf(n, n->intValue) : nullptr;
    return e && e->stringValue == "On";
}

static bool readHeader(const void* buf, uint64_t size, PayloadHeader& h) {
    if (!buf || size < sizeof h) return false;
    memcpy(&h, buf, sizeof h);
    return !memcmp(h.magic, "SRLE", 4) && h.version == 1;
}
static void fillInfo(CompressionInfo* info, const PayloadHeader& h, uint64_t payloadSize) {
    if (!info) return;
    *info = CompressionInfo{1, sizeof h + h.dataSize <= payloadSize ? CompressionOk : CompressionError, 0, h.pixelType,
                            h.width, h.height, h.offsetX, h.offsetY, 0, 0, h.rawSize, h.rawSize};
}
// Copies bytes to dst (when given, *size being its capacity) and reports their count in *size.
static void copyOut(const std::vector<uint8_t>& src, void* dst, uint64_t* size) {
    if (!size) fail(InvalidArgumentException, "The size pointer is NULL.");
    if (dst) {
        if (*size < src.size()) fail(InvalidArgumentException, "The buffer is too small: " + std::to_string(src.size()) + " bytes are needed.");
        memcpy(dst, src.data(), src.size());
    }
    *size = src.size();
}
static std::vector<uint8_t> hashBytes(uint64_t h) {
    std::vector<uint8_t> v(8);
    memcpy(v.data(), &h, 8);
    return v;
}
static std::vector<uint8_t> mapDescriptor(void* nodeMap) {
    Node* n = as<NodeMap>(nodeMap)->find("BslImageCompressionDescriptor");
    if (!n) fail(LogicalErrorException, "The node map has no compression descriptor.");
    checkReadable(n);
    return n->bytes;
}

// ---- grab result exports ---------------------------------------------------------------------

static GrabData& G(void* self) {
    auto* p = as<GrabResultPtr>(self);
    if (!p->d) fail(LogicalErrorException, "The grab result is empty.");
    return *p->d;
}
static bool compressed(const GrabData& d) { return d.payloadType == PayloadDeviceSpecific; }

API BOOL CGrabResultPtr_IsUnique(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { auto* p = as<GrabResultPtr>(self); return p->d && p->d.use_count() == 1; });
}
API void CGrabResultPtr__Free(void* self) { delete static_cast<Object*>(self); }
API BOOL CGrabResultData_GrabSucceeded(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return G(self).ok; }); }
API void* CGrabResultData_GetErrorDescription(void* self, void** ex) { return guard(ex, [&]() -> void* { return dupString(G(self).error); }); }
API uint32_t CGrabResultData_GetErrorCode(void* self, void** ex) { return guard(ex, [&] { return G(self).errorCode; }); }
API int32_t CGrabResultData_GetPayloadType(void* self, void** ex) { return guard(ex, [&] { return G(self).payloadType; }); }
API int64_t CGrabResultData_GetPixelType(void* self, void** ex) { return guard(ex, [&] { return G(self).pixelType; }); }
API uint32_t CGrabResultData_GetWidth(void* self, void** ex) { return guard(ex, [&] { return G(self).width; }); }
API uint32_t CGrabResultData_GetHeight(void* self, void** ex) { return guard(ex, [&] { return G(self).height; }); }
API uint32_t CGrabResultData_GetOffsetX(void* self, void** ex) { return guard(ex, [&] { return G(self).offsetX; }); }
API uint32_t CGrabResultData_GetOffsetY(void* self, void** ex) { return guard(ex, [&] { return G(self).offsetY; }); }
API uint32_t CGrabResultData_GetPaddingX(void* self, void** ex) { return guard(ex, [&] { return uint32_t(G(self).paddingX); }); }
API uint32_t CGrabResultData_GetPaddingY(void* self, void** ex) { return guard(ex, [&] { G(self); return 0u; }); }
API void* CGrabResultData_GetBuffer(void* self, void** ex) { return guard(ex, [&]() -> void* { return G(self).buffer; }); }
API int64_t CGrabResultData_GetPayloadSize(void* self, void** ex) { return guard(ex, [&] { return int64_t(G(self).payloadSize); }); }
API uint64_t CGrabResultData_GetBlockID(void* self, void** ex) { return guard(ex, [&] { return G(self).blockId; }); }
API uint64_t CGrabResultData_GetTimeStamp(void* self, void** ex) { return guard(ex, [&] { return G(self).timestamp; }); }
// False for failed grabs and compressed payloads, which have no rows.
API BOOL CGrabResultData_GetStride(void* self, int64_t* strideBytes, void** ex) {
    return guard(ex, [&]() -> BOOL {
        GrabData& d = G(self);
        if (!d.ok || compressed(d)) return false;
        *strideBytes = int64_t(pixelStride(d.pixelType, d.width, d.paddingX));
        return true;
    });
}
API int64_t CGrabResultData_GetImageSize(void* self, void** ex) {
    return guard(ex, [&] {
        GrabData& d = G(self);
        return int64_t(!d.ok || compressed(d) ? d.payloadSize : pixelStride(d.pixelType, d.width, d.paddingX) * d.height);
    });
}
API int64_t CGrabResultData_GetID(void* self, void** ex) { return guard(ex, [&] { return G(self).id; }); }
API int64_t CGrabResultData_GetImageNumber(void* self, void** ex) { return guard(ex, [&] { return G(self).imageNumber; }); }
API int64_t CGrabResultData_GetNumberOfSkippedImages(void* self, void** ex) { return guard(ex, [&] { return G(self).skipped; }); }
API BOOL CGrabResultData_IsChunkDataAvailable(void* self, void** ex) { return guard(ex, [&]() -> BOOL { G(self); return false; }); }
API void* CGrabResultData_GetChunkDataNodeMap(void* self, void** ex) {
    return guard(ex, [&]() -> void* { G(self); fail(LogicalErrorException, "The simulated cameras send no chunk data."); });
}
API BOOL CGrabResultData_HasCRC(void* self, void** ex) { return guard(ex, [&]() -> BOOL { G(self); return false; }); }
API BOOL CGrabResultData_CheckCRC(void* self, void** ex) { return guard(ex, [&]() -> BOOL { G(self); return false; }); }
API void* CGrabResultData_GetBufferContext(void* self, void** ex) { return guard(ex, [&]() -> void* { return G(self).context; }); }
API void* CGrabResultData_GetDataContainer(void* self, void** ex) {
    return guard(ex, [&]() -> void* { G(self); return newDataContainer(as<GrabResultPtr>(self)->d); });
}

// ---- image decompressor ----------------------------------------------------------------------

struct Decompressor : Object {
    std::vector<uint8_t> desc; // empty: none set
};
static Decompressor* D(void* self) { return as<Decompressor>(self); }
static Decompressor* withDescriptor(void* self) {
    Decompressor* d = D(self);
    if (d->desc.empty()) fail(LogicalErrorException, "No compression descriptor is set.");
    return d;
}

API void* CImageDecompressor__New_1() { return static_cast<Object*>(new Decompressor); }
API void* CImageDecompressor__New_2(void* other) {
    auto* d = new Decompressor;
    if (auto* o = dynamic_cast<Decompressor*>(static_cast<Object*>(other))) d->desc = o->desc;
    return static_cast<Object*>(d);
}
// No exception slot: a wrong descriptor shows when it is used.
API void* CImageDecompressor__New_3(void* descriptor, uint64_t size) {
    auto* d = new Decompressor;
    if (descriptor) d->desc.assign(static_cast<uint8_t*>(descriptor), static_cast<uint8_t*>(descriptor) + size);
    return static_cast<Object*>(d);
}
API void* CImageDecompressor__New_4(void* nodeMap) {
    auto* d = new Decompressor;
    try {
        d->desc = mapDescriptor(nodeMap);
    } catch (const std::exception&) {
    }
    return static_cast<Object*>(d);
}
API void CImageDecompressor__Free(void* self) { delete static_cast<Object*>(self); }
API BOOL CImageDecompressor_HasCompressionDescriptor(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return !D(self)->desc.empty(); }); }
API void CImageDecompressor_ResetCompressionDescriptor(void* self, void** ex) { guard(ex, [&] { D(self)->desc.clear(); }); }
API void CImageDecompressor_SetCompressionDescriptor_1(void* self, void* descriptor, uint64_t size, void** ex) {
    guard(ex, [&] {
        if (!descriptor) fail(InvalidArgumentException, "The descriptor is NULL.");
        std::vector<uint8_t> v(static_cast<uint8_t*>(descriptor), static_cast<uint8_t*>(descriptor) + size);
        checkDescriptor(v);
        D(self)->desc = v;
    });
}
API void CImageDecompressor_SetCompressionDescriptor_2(void* self, void* nodeMap, void** ex) {
    guard(ex, [&] { D(self)->desc = mapDescriptor(nodeMap); });
}
API int32_t CImageDecompressor_GetCompressionMode(void* self, void* nodeMap, void** ex) {
    return guard(ex, [&]() -> int32_t { D(self); return compressionOn(*as<NodeMap>(nodeMap)) ? CompressionOn : CompressionOff; });
}
API void CImageDecompressor_GetCompressionDescriptor_1(void* self, void* descriptor, uint64_t* size, void** ex) {
    guard(ex, [&] { copyOut(withDescriptor(self)->desc, descriptor, size); });
}
API void CImageDecompressor_GetCompressionDescriptor_2(void* descriptor, uint64_t* size, void* nodeMap, void** ex) {
    guard(ex, [&] { copyOut(mapDescriptor(nodeMap), descriptor, size); });
}
// False when the buffer holds no compressed payload of this runtime (endianness: always little).
API BOOL CImageDecompressor_GetCompressionInfo_1(CompressionInfo* info, void* grabBuffer, uint64_t payloadSize, int32_t, void** ex) {
    return guard(ex, [&]() -> BOOL {
        PayloadHeader h;
        if (!readHeader(grabBuffer, payloadSize, h)) {
            if (info) *info = CompressionInfo{};
            return false;
        }
        fillInfo(info, h, payloadSize);
        return true;
    });
}
API void CImageDecompressor_ComputeCompressionDescriptorHash(void* hash, uint64_t* sizeHash, void* descriptor, uint64_t size, void** ex) {
    guard(ex, [&] {
        if (!descriptor) fail(InvalidArgumentException, "The descriptor is NULL.");
        copyOut(hashBytes(fnv64(std::vector<uint8_t>(static_cast<uint8_t*>(descriptor), static_cast<uint8_t*>(descriptor) + size))), hash, sizeHash);
    });
}
API void CImageDecompressor_GetCompressionDescriptorHash_1(void* self, void* hash, uint64_t* sizeHash, void** ex) {
    guard(ex, [&] { copyOut(hashBytes(fnv64(withDescriptor(self)->desc)), hash, sizeHash); });
}
API void CImageDecompressor_GetCompressionDescriptorHash_2(void* hash, uint64_t* sizeHash, void* nodeMap, void** ex) {
    guard(ex, [&] { copyOut(hashBytes(fnv64(mapDescriptor(nodeMap))), hash, sizeHash); });
}
API void CImageDecompressor_GetCompressionDescriptorHash_3(void* hash, uint64_t* sizeHash, void* grabBuffer, uint64_t payloadSize, int32_t, void** ex) {
    guard(ex, [&] {
        PayloadHeader h;
        if (!readHeader(grabBuffer, payloadSize, h)) fail(InvalidArgumentException, "The buffer holds no compressed image.");
        copyOut(hashBytes(h.descriptorHash), hash, sizeHash);
    });
}
API uint64_t CImageDecompressor_GetImageSizeForDecompression(void* nodeMap, void** ex) {
    return guard(ex, [&] {
        NodeMap& m = *as<NodeMap>(nodeMap);
        return pixelStride(enumValue(m, "PixelFormat"), uint32_t(m.getInt("Width")), 0) * uint64_t(m.getInt("Height"));
    });
}
API void CImageDecompressor_DecompressImage_1(void* self, void* output, CompressionInfo* info, uint64_t* sizeOutput, void* grabBuffer, uint64_t payloadSize, void** ex) {
    guard(ex, [&] {
        Decompressor* d = withDescriptor(self);
        PayloadHeader h;
        if (!readHeader(grabBuffer, payloadSize, h)) fail(InvalidArgumentException, "The buffer holds no compressed image.");
        if (h.descriptorHash != fnv64(d->desc)) fail(InvalidArgumentException, "The image was compressed with another compression descriptor.");
        fillInfo(info, h, payloadSize);
        if (sizeof h + h.dataSize > payloadSize) fail(RuntimeException, "The compressed payload is truncated.");
        if (!output || !sizeOutput || *sizeOutput < h.rawSize) {
            if (info) info->compressionStatus = CompressionBufferOverflow;
            if (sizeOutput) *sizeOutput = h.rawSize;
            fail(InvalidArgumentException, "The output buffer is too small: " + std::to_string(h.rawSize) + " bytes are needed.");
        }
        const uint8_t* in = static_cast<uint8_t*>(grabBuffer) + sizeof h;
        uint8_t* out = static_cast<uint8_t*>(output);
        uint64_t done = 0;
        uint8_t value = 0;
        for (uint64_t i = 0; i < h.dataSize; i += 2) {
            uint64_t run = in[i];
            if (i + 1 >= h.dataSize || !run || done + run > h.rawSize) fail(RuntimeException, "The compressed payload is corrupt.");
            for (uint64_t k = 0; k < run; ++k) out[done++] = value = uint8_t(value + in[i + 1]);
        }
        if (done != h.rawSize) fail(RuntimeException, "The compressed payload is corrupt.");
        *sizeOutput = h.rawSize;
    });
}
