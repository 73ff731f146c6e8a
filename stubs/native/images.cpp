// Stand-in for the native camera runtime, which cannot be had here.
// Images: CPylonImage (IImage, IReusableImage), the pixel format converter, BMP save/load with
// its options, and the image window. There is no screen here: image windows are a table keyed by
// window index that keeps each window's shown state and the last displayed image's description.
#include "images.h"
#include <cstdio>

uint32_t convBytes(int64_t t) {
    switch (t) {
    case px::Mono8: return 1;
    case px::RGB8: case px::BGR8: return 3;
    case px::RGBA8: case px::BGRA8: return 4;
    }
    return 0;
}

void checkOrientation(int32_t o) {
    if (o != TopDown && o != BottomUp) fail(InvalidArgumentException, "invalid image orientation");
}

static void readPixel(int64_t t, const uint8_t* p, uint8_t* rgba) {
    rgba[3] = 255;
    switch (t) {
    case px::Mono8: rgba[0] = rgba[1] = rgba[2] = p[0]; break;
    case px::RGB8: rgba[0] = p[0]; rgba[1] = p[1]; rgba[2] = p[2]; break;
    case px::BGR8: rgba[0] = p[2]; rgba[1] = p[1]; rgba[2] = p[0]; break;
    case px::RGBA8: rgba[0] = p[0]; rgba[1] = p[1]; rgba[2] = p[2]; rgba[3] = p[3]; break;
    case px::BGRA8: rgba[0] = p[2]; rgba[1] = p[1]; rgba[2] = p[0]; rgba[3] = p[3]; break;
    }
}

static void writePixel(int64_t t, uint8_t* p, const uint8_t* rgba) {
    switch (t) {
    case px::Mono8: p[0] = uint8_t((rgba[0] * 77 + rgba[1] * 150 + rgba[2] * 29) >> 8); break;
    case px::RGB8: p[0] = rgba[0]; p[1] = rgba[1]; p[2] = rgba[2]; break;
    case px::BGR8: p[0] = rgba[2]; p[1] = rgba[1]; p[2] = rgba[0]; break;
    case px::RGBA8: p[0] = rgba[0]; p[1] = rgba[1]; p[2] = rgba[2]; p[3] = rgba[3]; break;
    case px::BGRA8: p[0] = rgba[2]; p[1] = rgba[1]; p[2] = rgba[0]; p[3] = rgba[3]; break;
    }
}

void convertPixels(uint8_t* dst, int64_t dt, uint64_t dpad, int32_t dor, const uint8_t* src, int64_t st,
                   uint64_t spad, int32_t sor, uint32_t w, uint32_t h) {
    uint32_t db = convBytes(dt), sb = convBytes(st);
    if (!db || !sb) fail(InvalidArgumentException, "pixel type not supported by the converter");
    uint64_t dstride = uint64_t(w) * db + dpad, sstride = uint64_t(w) * sb + spad;
    for (uint32_t y = 0; y < h; ++y) {
        const uint8_t* s = src + (sor == dor ? y : h - 1 - y) * sstride;
        uint8_t* d = dst + y * dstride;
        uint8_t rgba[4];
        for (uint32_t x = 0; x < w; ++x, s += sb, d += db) {
            readPixel(st, s, rgba);
            writePixel(dt, d, rgba);
        }
        memset(d, 0, dpad);
    }
}

uint64_t PylonImage::imageSize() const { return pixelStride(pixelType, width, int64_t(paddingX)) * height; }

void PylonImage::reset(int64_t type, uint32_t w, uint32_t h) {
    user = nullptr;
    userSize = 0;
    pixelType = type;
    width = w;
    height = h;
    paddingX = 0;
    orientation = TopDown;
    owned.assign(type == px::Undefined ? 0 : imageSize(), 0);
}

ImageFrame checkedFrame(const ImageFrame& f) {
    uint32_t b = convBytes(f.pixelType);
    if (!b) fail(InvalidArgumentException, "pixel type not supported");
    checkOrientation(f.orientation);
    if (!f.data) fail(InvalidArgumentException, "no buffer");
    if (f.size < (uint64_t(f.width) * b + f.paddingX) * f.height) fail(InvalidArgumentException, "buffer too small for the image");
    return f;
}

ImageFrame imageFrame(void* image) {
    auto* im = as<PylonImage>(image);
    if (!im->valid()) fail(InvalidArgumentException, "the image is not valid");
    return checkedFrame({im->data(), im->capacity(), im->pixelType, im->width, im->height, im->paddingX, im->orientation});
}

// ---- CPylonImage, IImage, IReusableImage (all the same object; the managed PylonImage owns it)
API void* CPylonImage__New_1() { return static_cast<Object*>(new PylonImage); }
API void CPylonImage__Free(void* self) { delete static_cast<Object*>(self); }
API void IImage__Free(void* self) { delete static_cast<Object*>(self); }
API void IReusableImage__Free(void* self) { delete static_cast<Object*>(self); }
API void* CPylonImage__CastToParent(void* self) { return self; }
API void* IReusableImage__CastToParent(void* self) { return self; }

API void CPylonImage_AttachUserBuffer(void* self, void* buffer, uint64_t size, int64_t pixelType, uint32_t width,
                                      uint32_t height, uint64_t paddingX, int32_t orientation, void** ex) {
    guard(ex, [&] {
        auto* im = as<PylonImage>(self);
        if (pixelType == px::Undefined || !pixelBitsPerPixel(pixelType)) fail(InvalidArgumentException, "invalid pixel type");
        checkOrientation(orientation);
        if (!buffer) fail(InvalidArgumentException, "no buffer");
        if (size < pixelStride(pixelType, width, int64_t(paddingX)) * height) fail(OutOfRangeException, "buffer too small for the image");
        im->owned.clear();
        im->user = static_cast<uint8_t*>(buffer);
        im->userSize = size;
        im->pixelType = pixelType;
        im->width = width;
        im->height = height;
        im->paddingX = paddingX;
        im->orientation = orientation;
    });
}

API void IReusableImage_Release(void* self, void** ex) {
    guard(ex, [&] {
        auto* im = as<PylonImage>(self);
        im->reset(px::Undefined, 0, 0);
        im->owned.shrink_to_fit();
    });
}

API BOOL IImage_IsValid(void* self, void** ex) { return guard(ex, [&] { return BOOL(as<PylonImage>(self)->valid()); }); }
API int64_t IImage_GetPixelType(void* self, void** ex) { return guard(ex, [&] { return as<PylonImage>(self)->pixelType; }); }
API uint32_t IImage_GetWidth(void* self, void** ex) { return guard(ex, [&] { return as<PylonImage>(self)->width; }); }
API uint32_t IImage_GetHeight(void* self, void** ex) { return guard(ex, [&] { return as<PylonImage>(self)->height; }); }
API int64_t IImage_GetPaddingX(void* self, void** ex) { return guard(ex, [&] { return int64_t(as<PylonImage>(self)->paddingX); }); }
API int32_t IImage_GetOrientation(void* self, void** ex) { return guard(ex, [&] { return as<PylonImage>(self)->orientation; }); }
API void* IImage_GetBuffer_2(void* self, void** ex) { return guard(ex, [&] { return static_cast<void*>(as<PylonImage>(self)->data()); }); }
API int64_t IImage_GetImageSize(void* self, void** ex) {
    return guard(ex, [&] { auto* im = as<PylonImage>(self); return im->valid() ? int64_t(im->imageSize()) : int64_t(0); });
}
// Unique: the image owns its buffer, so no one else holds it (a user buffer is held by the caller too).
API BOOL IImage_IsUnique(void* self, void** ex) {
    return guard(ex, [&] { auto* im = as<PylonImage>(self); return BOOL(im->valid() && !im->user); });
}
API BOOL IImage_GetStride(void* self, int64_t* stride, void** ex) {
    return guard(ex, [&] {
        auto* im = as<PylonImage>(self);
        if (!im->valid()) return BOOL(0);
        *stride = int64_t(pixelStride(im->pixelType, im->width, int64_t(im->paddingX)));
        return BOOL(1);
    });
}

// ---- CImageFormatConverter (owned by the managed wrapper; its node map is lent)
// Output: the node map's OutputPixelFormat and OutputOrientation (entry values = ImageOrientation), no padding.
namespace {
struct Converter : Object {
    std::unique_ptr<NodeMap> map = makeSmallNodeMap("Converter");
    int64_t initializedFor = px::Undefined;
    int64_t out() { return map->getInt("OutputPixelFormat"); }
    int64_t target() {
        if (!convBytes(out())) fail(InvalidArgumentException, "output pixel type not supported by the converter");
        return out();
    }
    int32_t outOrientation() { return int32_t(map->getInt("OutputOrientation")); }
};
}

static void checkInput(int64_t t) {
    if (!convBytes(t)) fail(InvalidArgumentException, "source pixel type not supported by the converter");
}

API void* CImageFormatConverter__New() { return static_cast<Object*>(new Converter); }
API void CImageFormatConverter__Free(void* self) { delete static_cast<Object*>(self); }

API void CImageFormatConverter_Initialize(void* self, int64_t src, void** ex) {
    guard(ex, [&] { auto* c = as<Converter>(self); checkInput(src); c->initializedFor = src; });
}
API uint8_t CImageFormatConverter_IsInitialized(void* self, int64_t src, void** ex) {
    return guard(ex, [&] { return uint8_t(as<Converter>(self)->initializedFor == src); });
}
API void CImageFormatConverter_Uninitialize(void* self, void** ex) {
    guard(ex, [&] { as<Converter>(self)->initializedFor = px::Undefined; });
}
API uint8_t CImageFormatConverter_ImageHasDestinationFormat_2(void* self, int64_t src, uint64_t srcPad, int32_t srcOrientation, void** ex) {
    return guard(ex, [&] {
        auto* c = as<Converter>(self);
        checkOrientation(srcOrientation);
        return uint8_t(src == c->out() && srcPad == 0 && c->outOrientation() == srcOrientation);
    });
}
API uint64_t CImageFormatConverter_GetBufferSizeForConversion_2(void* self, int64_t src, uint32_t w, uint32_t h, void** ex) {
    return guard(ex, [&] {
        auto* c = as<Converter>(self);
        checkInput(src);
        return uint64_t(w) * convBytes(c->target()) * h;
    });
}
API void CImageFormatConverter_Convert_4(void* self, void* dst, uint64_t dstSize, void* src, uint64_t srcSize, int64_t srcType,
                                         uint32_t w, uint32_t h, uint64_t srcPad, int32_t srcOrientation, void** ex) {
    guard(ex, [&] {
        auto* c = as<Converter>(self);
        ImageFrame f = checkedFrame({static_cast<uint8_t*>(src), srcSize, srcType, w, h, srcPad, srcOrientation});
        int64_t out = c->target();
        if (!dst || dstSize < uint64_t(w) * convBytes(out) * h) fail(InvalidArgumentException, "destination buffer too small");
        convertPixels(static_cast<uint8_t*>(dst), out, 0, c->outOrientation(), f.data, srcType, srcPad, srcOrientation, w, h);
    });
}
API uint8_t CImageFormatConverter_IsSupportedInputFormat(int64_t t, void** ex) { return guard(ex, [&] { return uint8_t(convBytes(t) != 0); }); }
API uint8_t CImageFormatConverter_IsSupportedOutputFormat(int64_t t, void** ex) { return guard(ex, [&] { return uint8_t(convBytes(t) != 0); }); }
API void* CImageFormatConverter_GetNodeMap(void* self, void** ex) {
    return guard(ex, [&] { return static_cast<void*>(static_cast<Object*>(as<Converter>(self)->map.get())); });
}
API int64_t CImageFormatConverter_GetOutputPixelFormat(void* self, void** ex) { return guard(ex, [&] { return as<Converter>(self)->out(); }); }
API void CImageFormatConverter_SetOutputPixelFormat(void* self, int64_t t, void** ex) {
    guard(ex, [&] {
        auto* c = as<Converter>(self);
        if (!convBytes(t)) fail(InvalidArgumentException, "output pixel type not supported by the converter");
        c->map->setInt("OutputPixelFormat", t);
    });
}

// ---- CImagePersistenceOptions (owned by the managed wrapper)
namespace {
struct PersistenceOptions : Object {
    int32_t quality = 90;
};
}
API void* CImagePersistenceOptions__New() { return static_cast<Object*>(new PersistenceOptions); }
API void CImagePersistenceOptions__Free(void* self) { delete static_cast<Object*>(self); }
API void* CImagePersistenceOptions__CastToParent(void* self) { return self; }
API void CImagePersistenceOptions_SetQuality(void* self, int32_t q, void** ex) {
    guard(ex, [&] {
        auto* o = as<PersistenceOptions>(self);
        if (q < 0 || q > 100) fail(OutOfRangeException, "quality must be 0..100");
        o->quality = q;
    });
}
API int32_t CImagePersistenceOptions_GetQuality(void* self, void** ex) { return guard(ex, [&] { return as<PersistenceOptions>(self)->quality; }); }

// ---- CImagePersistence: BMP only (ImageFileFormat Bmp = 0; Tiff 1, Jpeg 2, Png 3, Raw 4 fail).
// Mono8 is written as 8 bits with a grey palette, every other handled format as 24-bit BGR;
// rows bottom-up, each padded to 4 bytes.
static void put16(std::vector<uint8_t>& b, uint32_t v) { b.push_back(uint8_t(v)); b.push_back(uint8_t(v >> 8)); }
static void put32(std::vector<uint8_t>& b, uint32_t v) { put16(b, v & 0xFFFF); put16(b, v >> 16); }
static uint32_t get32(const uint8_t* p) { return p[0] | p[1] << 8 | p[2] << 16 | uint32_t(p[3]) << 24; }

static void saveBmp(int32_t format, const char* filename, const ImageFrame& f, void* options) {
    if (format != 0) fail(InvalidArgumentException, "only the BMP file format can be written here");
    if (!filename) fail(InvalidArgumentException, "no file name");
    if (options) as<PersistenceOptions>(options);
    bool mono = f.pixelType == px::Mono8;
    uint32_t bits = mono ? 8 : 24, rowBytes = f.width * bits / 8, pad = (4 - rowBytes % 4) % 4;
    uint32_t imageBytes = (rowBytes + pad) * f.height, palette = mono ? 1024 : 0, offset = 54 + palette;
    std::vector<uint8_t> b = {'B', 'M'};
    put32(b, offset + imageBytes); put32(b, 0); put32(b, offset);
    put32(b, 40); put32(b, f.width); put32(b, f.height); put16(b, 1); put16(b, bits); put32(b, 0);
    put32(b, imageBytes); put32(b, 2835); put32(b, 2835); put32(b, mono ? 256 : 0); put32(b, 0);
    for (uint32_t i = 0; mono && i < 256; ++i) put32(b, i * 0x010101);
    b.resize(offset + imageBytes);
    convertPixels(b.data() + offset, mono ? px::Mono8 : px::BGR8, pad, BottomUp, f.data, f.pixelType, f.paddingX, f.orientation, f.width, f.height);
    FILE* fp = fopen(filename, "wb");
    if (!fp) fail(RuntimeException, std::string("cannot create ") + filename);
    bool ok = fwrite(b.data(), 1, b.size(), fp) == b.size();
    if (fclose(fp) != 0 || !ok) fail(RuntimeException, std::string("cannot write ") + filename);
}

API void CImagePersistence_Save_1(int32_t format, const char* filename, void* buffer, uint64_t size, int64_t pixelType, uint32_t width,
                                  uint32_t height, uint64_t paddingX, int32_t orientation, void* options, void** ex) {
    guard(ex, [&] { saveBmp(format, filename, checkedFrame({static_cast<uint8_t*>(buffer), size, pixelType, width, height, paddingX, orientation}), options); });
}
API void CImagePersistence_Save_2(int32_t format, const char* filename, void* image, void* options, void** ex) {
    guard(ex, [&] { saveBmp(format, filename, imageFrame(image), options); });
}

// Loads an uncompressed 8-, 24- or 32-bit BMP into the image, which then owns a TopDown buffer:
// Mono8 for an 8-bit file with a grey palette, BGR8packed otherwise.
API void CImagePersistence_Load(const char* filename, void* image, void** ex) {
    guard(ex, [&] {
        auto* im = as<PylonImage>(image);
        FILE* fp = filename ? fopen(filename, "rb") : nullptr;
        if (!fp) fail(RuntimeException, std::string("cannot open ") + (filename ? filename : ""));
        std::vector<uint8_t> b;
        uint8_t chunk[65536];
        for (size_t n; (n = fread(chunk, 1, sizeof chunk, fp)) > 0;) b.insert(b.end(), chunk, chunk + n);
        fclose(fp);
        if (b.size() < 54 || b[0] != 'B' || b[1] != 'M' || get32(&b[14]) < 40) fail(InvalidArgumentException, "not a BMP file");
        int32_t w = int32_t(get32(&b[18])), hs = int32_t(get32(&b[22]));
        uint32_t bits = b[28] | b[29] << 8, h = hs < 0 ? 0u - uint32_t(hs) : uint32_t(hs), offset = get32(&b[10]);
        if (get32(&b[30]) != 0 || w <= 0 || h == 0 || (bits != 8 && bits != 24 && bits != 32))
            fail(InvalidArgumentException, "unsupported BMP layout");
        uint64_t stride = (uint64_t(w) * bits + 31) / 32 * 4;
        if (offset > b.size() || h > (b.size() - offset) / stride || 14 + get32(&b[14]) > offset) fail(InvalidArgumentException, "truncated BMP file");
        const uint8_t* pal = &b[14 + get32(&b[14])];
        uint32_t colours = bits == 8 ? (get32(&b[46]) ? get32(&b[46]) : 256) : 0;
        if (colours > 256 || pal + 4 * colours > &b[0] + offset) fail(InvalidArgumentException, "bad BMP palette");
        bool grey = bits == 8;
        for (uint32_t i = 0; i < colours; ++i) grey = grey && pal[4 * i] == pal[4 * i + 1] && pal[4 * i] == pal[4 * i + 2];
        im->reset(grey ? px::Mono8 : px::BGR8, uint32_t(w), h);
        for (uint32_t y = 0; y < h; ++y) {
            const uint8_t* s = &b[offset + stride * (hs < 0 ? y : h - 1 - y)];
            uint8_t* d = im->owned.data() + uint64_t(y) * w * (grey ? 1 : 3);
            for (int32_t x = 0; x < w; ++x) {
                const uint8_t* p = bits == 8 ? pal + 4 * (s[x] < colours ? s[x] : 0) : s + x * bits / 8;
                if (grey) *d++ = p[0];
                else { *d++ = p[0]; *d++ = p[1]; *d++ = p[2]; }
            }
        }
    });
}

// ---- CPylonImageWindow and Global_DisplayImage: no screen. The table keeps, per window index,
// whether a window object is attached, the show mode (ShowMode values: Hide 0 ... Show 5 ... 11,
// shown when not 0) and the last displayed image's description. The window handle is a fake,
// never dereferenced value: index + 1.
namespace {
struct WindowState {
    bool attached = false;
    int32_t showMode = 0;
    int64_t pixelType = px::Undefined;
    uint32_t width = 0, height = 0;
};
static std::mutex windowLock;
static std::map<uint64_t, WindowState> windows;

struct ImageWindow : Object {
    bool attached = false;
    uint64_t index = 0;
    ~ImageWindow() override {
        std::lock_guard<std::mutex> l(windowLock);
        if (attached) windows.erase(index);
    }
};
}
static ImageWindow* attachedWindow(void* self) {
    auto* w = as<ImageWindow>(self);
    if (!w->attached) fail(LogicalErrorException, "the image window is not attached");
    return w;
}

API void* CPylonImageWindow__New_1() { return static_cast<Object*>(new ImageWindow); }
API void CPylonImageWindow__Free(void* self) { delete static_cast<Object*>(self); } // closes an attached window

API void* CPylonImageWindow_GetWindowHandle(void* self, void** ex) {
    return guard(ex, [&] {
        auto* w = as<ImageWindow>(self);
        return w->attached ? reinterpret_cast<void*>(uintptr_t(w->index + 1)) : nullptr;
    });
}
API void CPylonImageWindow_Attach(void* self, uint64_t index, void** ex) {
    guard(ex, [&] {
        auto* w = as<ImageWindow>(self);
        std::lock_guard<std::mutex> l(windowLock);
        if (w->attached) fail(LogicalErrorException, "the image window is already attached");
        if (windows[index].attached) fail(LogicalErrorException, "window index " + std::to_string(index) + " is already attached");
        windows[index].attached = true;
        w->attached = true;
        w->index = index;
    });
}
API uint64_t CPylonImageWindow_Detach(void* self, void** ex) {
    return guard(ex, [&] {
        auto* w = attachedWindow(self);
        std::lock_guard<std::mutex> l(windowLock);
        windows[w->index].attached = false;
        w->attached = false;
        return w->index;
    });
}
API void CPylonImageWindow_Show(void* self, int32_t mode, void** ex) {
    guard(ex, [&] {
        auto* w = attachedWindow(self);
        if (mode < 0 || mode > 11) fail(InvalidArgumentException, "invalid show mode");
        std::lock_guard<std::mutex> l(windowLock);
        windows[w->index].showMode = mode;
    });
}
// Closes the attached window; false when nothing was attached.
API BOOL CPylonImageWindow_Close(void* self, void** ex) {
    return guard(ex, [&] {
        auto* w = as<ImageWindow>(self);
        std::lock_guard<std::mutex> l(windowLock);
        if (!w->attached) return BOOL(0);
        windows.erase(w->index);
        w->attached = false;
        return BOOL(1);
    });
}

// Opens the window at winIndex if needed, shows it and keeps the image's description.
API void Global_DisplayImage(int64_t index, void* image, void** ex) {
    guard(ex, [&] {
        if (index < 0) fail(OutOfRangeException, "negative window index");
        auto* im = as<PylonImage>(image);
        if (!im->valid()) fail(InvalidArgumentException, "the image is not valid");
        std::lock_guard<std::mutex> l(windowLock);
        WindowState& s = windows[uint64_t(index)];
        s.showMode = 5;
        s.pixelType = im->pixelType;
        s.width = im->width;
        s.height = im->height;
    });
}

// For tests only, in place of looking at a screen: the state of the window at index; false when
// there is none.
API BOOL StandIn_GetImageWindow(int64_t index, int32_t* showMode, int64_t* pixelType, uint32_t* width, uint32_t* height) {
    std::lock_guard<std::mutex> l(windowLock);
    auto it = windows.find(uint64_t(index));
    if (it == windows.end()) return 0;
    *showMode = it->second.showMode, *pixelType = it->second.pixelType;
    *width = it->second.width, *height = it->second.height;
    return 1;
}
