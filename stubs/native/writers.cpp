// Stand-in for the native camera runtime, which cannot be had here.
// Writers: an uncompressed AVI writer, and a video writer. No video codec can be had here, so the
// video writer stores its frames in a plain container file:
//   "RAWVIDEO" magic, uint32 width, uint32 height, int64 pixel type, double fps, uint32 quality,
//   uint64 frame count (offset 36, written at Close), then each frame top-down without padding
// (all little-endian).
#include "images.h"
#include <cmath>
#include <cstdio>

namespace {
// Managed AviCompressionOptions as Marshal.StructureToPtr lays it out (bool fields as 4-byte BOOL).
struct AVICOMPRESSOPTIONS {
    int32_t fccType, fccHandler, dwKeyFrameEvery, dwQuality, dwBytesPerSecond, dwFlags;
    void* lpFormat;
    int32_t cbFormat;
    void* lpParms;
    int32_t cbParms, dwInterleaveEvery;
};
struct AviCompressionOptions {
    void* parentWindow;
    BOOL showDialog, userDialogReturnOk;
    int32_t autoKeyFrameInsertionRate;
    AVICOMPRESSOPTIONS compressionOptions;
};
}

static void writeAll(FILE* fp, const std::vector<uint8_t>& b) {
    if (fwrite(b.data(), 1, b.size(), fp) != b.size()) fail(RuntimeException, "cannot write the video file");
}
static void put(std::vector<uint8_t>& b, const void* p, size_t n) { b.insert(b.end(), (const uint8_t*)p, (const uint8_t*)p + n); }
static void put32(std::vector<uint8_t>& b, uint32_t v) { put(b, &v, 4); }
static void tag(std::vector<uint8_t>& b, const char* t) { put(b, t, 4); }

// ---- CAviWriter (owned by the managed wrapper). Stores Mono8 (8-bit grey palette) or BGR8packed
// (24-bit) DIB frames, bottom-up with rows padded to 4 bytes, as '00db' chunks with an idx1 index.
// A frame is a key frame when asked, or with KeyFrameSelection Auto (2) every dwKeyFrameEvery
// frames (else every autoKeyFrameInsertionRate frames; every frame without options); the first
// frame always is one.
namespace {
struct AviWriter : Object {
    FILE* fp = nullptr;
    int64_t pixelType = px::Mono8;
    uint32_t width = 0, height = 0, keyEvery = 1;
    double fps = 0;
    uint64_t count = 0, bytes = 0;
    std::vector<uint8_t> index;
    uint32_t rowBytes() const { return (width * convBytes(pixelType) + 3) & ~3u; }
    uint32_t frameBytes() const { return rowBytes() * height; }
    uint64_t rowPad() const { return rowBytes() - width * convBytes(pixelType); }
    std::vector<uint8_t> header(uint64_t fileSize) const {
        bool mono = pixelType == px::Mono8;
        uint32_t strf = 40 + (mono ? 1024 : 0), strl = 4 + 8 + 56 + 8 + strf, hdrl = 4 + 8 + 56 + 8 + strl;
        uint32_t moviBytes = uint32_t(4 + count * (8 + frameBytes()));
        std::vector<uint8_t> b;
        tag(b, "RIFF"); put32(b, uint32_t(fileSize ? fileSize - 8 : 0)); tag(b, "AVI ");
        tag(b, "LIST"); put32(b, hdrl); tag(b, "hdrl");
        tag(b, "avih"); put32(b, 56);
        put32(b, uint32_t(std::lround(1e6 / fps))); put32(b, uint32_t(frameBytes() * fps)); put32(b, 0);
        put32(b, 0x10 /* has index */); put32(b, uint32_t(count)); put32(b, 0); put32(b, 1);
        put32(b, frameBytes()); put32(b, width); put32(b, height); for (int i = 0; i < 4; ++i) put32(b, 0);
        tag(b, "LIST"); put32(b, strl); tag(b, "strl");
        tag(b, "strh"); put32(b, 56); tag(b, "vids"); tag(b, "DIB "); put32(b, 0); put32(b, 0); put32(b, 0);
        put32(b, 1000); put32(b, uint32_t(std::lround(fps * 1000))); put32(b, 0); put32(b, uint32_t(count));
        put32(b, frameBytes()); put32(b, 0xFFFFFFFF); put32(b, 0); put32(b, 0); put32(b, width | height << 16);
        tag(b, "strf"); put32(b, strf);
        put32(b, 40); put32(b, width); put32(b, height); put32(b, 1 | (mono ? 8 : 24) << 16); put32(b, 0);
        put32(b, frameBytes()); put32(b, 0); put32(b, 0); put32(b, mono ? 256 : 0); put32(b, 0);
        for (uint32_t i = 0; mono && i < 256; ++i) put32(b, i * 0x010101);
        tag(b, "LIST"); put32(b, moviBytes); tag(b, "movi");
        return b;
    }
    void close() {
        if (!fp) return;
        FILE* f = fp;
        fp = nullptr;
        std::vector<uint8_t> idx;
        tag(idx, "idx1"); put32(idx, uint32_t(index.size())); put(idx, index.data(), index.size());
        bool ok = fwrite(idx.data(), 1, idx.size(), f) == idx.size();
        long size = ftell(f);
        auto h = header(uint64_t(size));
        ok = ok && size > 0 && fseek(f, 0, SEEK_SET) == 0 && fwrite(h.data(), 1, h.size(), f) == h.size();
        if (fclose(f) != 0 || !ok) fail(RuntimeException, "cannot write the AVI file");
    }
    ~AviWriter() override {
        try { close(); } catch (...) {}
    }
    bool canAddAsIs(int64_t t, uint32_t w, uint32_t h, uint64_t pad, int32_t o) const {
        return t == pixelType && w == width && h == height && pad == rowPad() && o == BottomUp;
    }
    void add(const ImageFrame& f, int32_t keySelection) {
        if (!fp) fail(LogicalErrorException, "the AVI writer is not open");
        if (f.width != width || f.height != height) fail(InvalidArgumentException, "image size differs from the AVI writer's");
        if (keySelection < 0 || keySelection > 2) fail(InvalidArgumentException, "invalid key frame selection");
        std::vector<uint8_t> b;
        tag(b, "00db"); put32(b, frameBytes());
        b.resize(8 + frameBytes());
        convertPixels(b.data() + 8, pixelType, rowPad(), BottomUp, f.data, f.pixelType, f.paddingX, f.orientation, width, height);
        bool key = count == 0 || keySelection == 1 || (keySelection == 2 && count % keyEvery == 0);
        uint32_t offset = uint32_t(4 + count * (8 + frameBytes()));
        writeAll(fp, b);
        tag(index, "00db"); put32(index, key ? 0x10 : 0); put32(index, offset); put32(index, frameBytes());
        ++count;
        bytes += frameBytes();
    }
};
}

API void* CAviWriter__New() { return static_cast<Object*>(new AviWriter); }
API void CAviWriter__Free(void* self) { delete static_cast<Object*>(self); } // finishes an open file
API void* CAviWriter__CastToParent(void* self) { return self; }

API void CAviWriter_Open(void* self, const char* filename, double fps, int64_t pixelType, uint32_t width, uint32_t height,
                         int32_t orientation, void* options, void** ex) {
    guard(ex, [&] {
        auto* w = as<AviWriter>(self);
        if (w->fp) fail(LogicalErrorException, "the AVI writer is already open");
        if (pixelType != px::Mono8 && pixelType != px::BGR8) fail(InvalidArgumentException, "the AVI writer stores Mono8 or BGR8packed only");
        if (!(fps > 0) || width == 0 || height == 0 || !filename) fail(InvalidArgumentException, "invalid AVI parameters");
        checkOrientation(orientation); // stored frames are bottom-up whatever the orientation
        uint32_t keyEvery = 1;
        if (options) {
            auto* o = static_cast<AviCompressionOptions*>(options);
            int32_t fcc = o->compressionOptions.fccHandler;
            if (fcc != 0 && memcmp(&fcc, "DIB ", 4) != 0) fail(InvalidArgumentException, "no video compressor is available here");
            keyEvery = o->compressionOptions.dwKeyFrameEvery > 0 ? o->compressionOptions.dwKeyFrameEvery
                     : o->autoKeyFrameInsertionRate > 0 ? o->autoKeyFrameInsertionRate : 1;
        }
        FILE* fp = fopen(filename, "wb+");
        if (!fp) fail(RuntimeException, std::string("cannot create ") + filename);
        w->pixelType = pixelType;
        w->width = width;
        w->height = height;
        w->fps = fps;
        w->keyEvery = keyEvery;
        w->count = w->bytes = 0;
        w->index.clear();
        w->fp = fp;
        writeAll(fp, w->header(0));
    });
}
API uint8_t CAviWriter_IsOpen(void* self, void** ex) { return guard(ex, [&] { return uint8_t(as<AviWriter>(self)->fp != nullptr); }); }
API void CAviWriter_Close(void* self, void** ex) { guard(ex, [&] { as<AviWriter>(self)->close(); }); }
API void CAviWriter_Add_1(void* self, void* image, int32_t keySelection, void** ex) {
    guard(ex, [&] { as<AviWriter>(self)->add(imageFrame(image), keySelection); });
}
API void CAviWriter_Add_2(void* self, void* buffer, uint64_t size, int64_t pixelType, uint32_t width, uint32_t height,
                          uint64_t paddingX, int32_t orientation, int32_t keySelection, void** ex) {
    guard(ex, [&] {
        auto* w = as<AviWriter>(self);
        w->add(checkedFrame({static_cast<uint8_t*>(buffer), size, pixelType, width, height, paddingX, orientation}), keySelection);
    });
}
API uint8_t CAviWriter_CanAddWithoutConversion_1(void* self, int64_t pixelType, uint32_t width, uint32_t height, uint64_t paddingX,
                                                 int32_t orientation, void** ex) {
    return guard(ex, [&] { return uint8_t(as<AviWriter>(self)->canAddAsIs(pixelType, width, height, paddingX, orientation)); });
}
API uint8_t CAviWriter_CanAddWithoutConversion_2(void* self, void* image, void** ex) {
    return guard(ex, [&] {
        auto* w = as<AviWriter>(self);
        ImageFrame f = imageFrame(image);
        return uint8_t(w->canAddAsIs(f.pixelType, f.width, f.height, f.paddingX, f.orientation));
    });
}
API uint64_t CAviWriter_GetCountOfAddedImages(void* self, void** ex) { return guard(ex, [&] { return as<AviWriter>(self)->count; }); }
API uint64_t CAviWriter_GetImageDataBytesWritten(void* self, void** ex) { return guard(ex, [&] { return as<AviWriter>(self)->bytes; }); }

// ---- CVideoWriter (owned by the managed wrapper; its node map is lent).
namespace {
struct VideoWriter : Object {
    std::unique_ptr<NodeMap> map = makeSmallNodeMap("VideoWriter");
    FILE* fp = nullptr;
    uint32_t width = 0, height = 0, quality = 0;
    int64_t pixelType = px::Undefined;
    double fps = 0;
    uint64_t count = 0;
    void close() {
        if (!fp) return;
        FILE* f = fp;
        fp = nullptr;
        bool ok = fseek(f, 36, SEEK_SET) == 0 && fwrite(&count, 8, 1, f) == 1;
        if (fclose(f) != 0 || !ok) fail(RuntimeException, "cannot write the video file");
    }
    ~VideoWriter() override {
        try { close(); } catch (...) {}
    }
    void add(const ImageFrame& f) {
        if (!fp) fail(LogicalErrorException, "the video writer is not open");
        if (f.width != width || f.height != height) fail(InvalidArgumentException, "image size differs from the video writer's");
        std::vector<uint8_t> b(uint64_t(width) * height * convBytes(pixelType));
        convertPixels(b.data(), pixelType, 0, TopDown, f.data, f.pixelType, f.paddingX, f.orientation, width, height);
        writeAll(fp, b);
        ++count;
    }
};
}

API void* CVideoWriter__New() { return static_cast<Object*>(new VideoWriter); }
API void CVideoWriter__Free(void* self) { delete static_cast<Object*>(self); } // finishes an open file
API BOOL CVideoWriter_IsSupported(void** ex) { return guard(ex, [&] { return BOOL(1); }); }

API void CVideoWriter_SetParameter(void* self, uint32_t width, uint32_t height, int64_t pixelType, double fps, uint32_t quality, void** ex) {
    guard(ex, [&] {
        auto* w = as<VideoWriter>(self);
        if (w->fp) fail(LogicalErrorException, "the video writer is open");
        if (width == 0 || height == 0 || !(fps > 0)) fail(InvalidArgumentException, "invalid video parameters");
        if (!convBytes(pixelType)) fail(InvalidArgumentException, "pixel type not supported by the video writer");
        if (quality > 100) fail(OutOfRangeException, "quality must be 0..100");
        w->width = width;
        w->height = height;
        w->pixelType = pixelType;
        w->fps = fps;
        w->quality = quality;
    });
}
API void CVideoWriter_Open(void* self, const char* filename, void** ex) {
    guard(ex, [&] {
        auto* w = as<VideoWriter>(self);
        if (w->fp) fail(LogicalErrorException, "the video writer is already open");
        if (!w->width) fail(LogicalErrorException, "SetParameter must be called before Open");
        FILE* fp = filename ? fopen(filename, "wb+") : nullptr;
        if (!fp) fail(RuntimeException, std::string("cannot create ") + (filename ? filename : ""));
        std::vector<uint8_t> b;
        put(b, "RAWVIDEO", 8); put32(b, w->width); put32(b, w->height); put(b, &w->pixelType, 8);
        put(b, &w->fps, 8); put32(b, w->quality);
        uint64_t zero = 0;
        put(b, &zero, 8);
        w->fp = fp;
        w->count = 0;
        writeAll(fp, b);
    });
}
API BOOL CVideoWriter_IsOpen(void* self, void** ex) { return guard(ex, [&] { return BOOL(as<VideoWriter>(self)->fp != nullptr); }); }
API void CVideoWriter_Close(void* self, void** ex) { guard(ex, [&] { as<VideoWriter>(self)->close(); }); }
API void CVideoWriter_Add_1(void* self, void* buffer, uint64_t size, int64_t pixelType, uint32_t width, uint32_t height,
                            uint64_t paddingX, int32_t orientation, void** ex) {
    guard(ex, [&] {
        auto* w = as<VideoWriter>(self);
        w->add(checkedFrame({static_cast<uint8_t*>(buffer), size, pixelType, width, height, paddingX, orientation}));
    });
}
API void CVideoWriter_Add_2(void* self, void* image, void** ex) { guard(ex, [&] { as<VideoWriter>(self)->add(imageFrame(image)); }); }
API BOOL CVideoWriter_CanAddWithoutConversion_1(void* self, int64_t pixelType, uint32_t width, uint32_t height, uint64_t paddingX,
                                                int32_t orientation, void** ex) {
    return guard(ex, [&] {
        auto* w = as<VideoWriter>(self);
        return BOOL(pixelType == w->pixelType && width == w->width && height == w->height && paddingX == 0 && orientation == TopDown);
    });
}
API void* CVideoWriter_GetNodeMap(void* self, void** ex) {
    return guard(ex, [&] { return static_cast<void*>(static_cast<Object*>(as<VideoWriter>(self)->map.get())); });
}
