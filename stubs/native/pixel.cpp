// Stand-in for the native camera runtime, which cannot be had here.
// Pixel-type arithmetic decoded from the PixelType value: bits 16-22 bit count, bit 24 mono (also
// Bayer), bit 25 color, bit 31 custom, id in bits 0-15 (layout of src/Native.cs).
#include "common.h"

namespace {
const uint32_t M = 1u << 24, C = 1u << 25, X = 1u << 31;

// Known types by kind bits + id; depth 0 means bit count / samples.
struct Row { uint32_t key; uint8_t samples, depth; };
const Row rows[] = {
    // Mono1/2/4packed, Mono8, Mono8signed, Mono10, Mono10packed, Mono12, Mono12packed, Mono16, Mono10p, Mono12p
    {M | 0x37, 1, 0}, {M | 0x38, 1, 0}, {M | 0x39, 1, 0}, {M | 0x01, 1, 0}, {M | 0x02, 1, 0}, {M | 0x03, 1, 10},
    {M | 0x04, 1, 10}, {M | 0x05, 1, 12}, {M | 0x06, 1, 0}, {M | 0x07, 1, 0}, {M | 0x46, 1, 0}, {M | 0x47, 1, 0},
    // Bayer 8, 10, 12, 12Packed, 16, 12p
    {M | 0x08, 1, 0}, {M | 0x09, 1, 0}, {M | 0x0A, 1, 0}, {M | 0x0B, 1, 0},
    {M | 0x0C, 1, 10}, {M | 0x0D, 1, 10}, {M | 0x0E, 1, 10}, {M | 0x0F, 1, 10},
    {M | 0x10, 1, 12}, {M | 0x11, 1, 12}, {M | 0x12, 1, 12}, {M | 0x13, 1, 12},
    {M | 0x2A, 1, 0}, {M | 0x2B, 1, 0}, {M | 0x2C, 1, 0}, {M | 0x2D, 1, 0},
    {M | 0x2E, 1, 0}, {M | 0x2F, 1, 0}, {M | 0x30, 1, 0}, {M | 0x31, 1, 0},
    {M | 0x53, 1, 0}, {M | 0x55, 1, 0}, {M | 0x57, 1, 0}, {M | 0x59, 1, 0},
    // RGB/BGR8, RGBA/BGRA8, RGB/BGR10, RGB/BGR12, RGB16, BGR10V1/V2, RGB12V1 packed; RGB 8/10/12/16 planar
    {C | 0x14, 3, 0}, {C | 0x15, 3, 0}, {C | 0x16, 4, 0}, {C | 0x17, 4, 0}, {C | 0x18, 3, 10}, {C | 0x19, 3, 10},
    {C | 0x1A, 3, 12}, {C | 0x1B, 3, 12}, {C | 0x33, 3, 0}, {C | 0x1C, 3, 10}, {C | 0x1D, 3, 10}, {C | 0x34, 3, 0},
    {C | 0x21, 3, 0}, {C | 0x22, 3, 10}, {C | 0x23, 3, 12}, {C | 0x24, 3, 0},
    // YUV411, YUV422, YUV444, YUV422_YUYV packed; YUV420/422/444 planar
    {C | 0x1E, 2, 8}, {C | 0x1F, 2, 0}, {C | 0x20, 3, 0}, {C | 0x32, 2, 0},
    {X | C | 0x01, 2, 8}, {X | C | 0x02, 2, 0}, {X | C | 0x03, 3, 0},
    // Double, Data32f, Coord3D_ABC32f
    {X | M | 0x04, 1, 0}, {M | 0x11C, 1, 0}, {C | 0xC0, 3, 0},
};

const Row& decode(int64_t pixelType, uint32_t& bits) {
    const uint32_t layout = X | M | C | 0x7F0000u | 0xFFFFu;
    if (pixelType < 0 || pixelType > 0xFFFFFFFFll || (uint64_t(pixelType) & ~uint64_t(layout)))
        fail(InvalidArgumentException, "undefined or unknown pixel type");
    uint32_t v = uint32_t(pixelType);
    bits = (v >> 16) & 0x7F;
    for (const Row& r : rows)
        if (r.key == (v & ~0x7F0000u) && bits) return r;
    fail(InvalidArgumentException, "unknown pixel type " + std::to_string(pixelType));
}
} // namespace

uint32_t pixelBitsPerPixel(int64_t pixelType) {
    uint32_t bits;
    decode(pixelType, bits);
    return bits;
}

uint32_t pixelSamplesPerPixel(int64_t pixelType) {
    uint32_t bits;
    return decode(pixelType, bits).samples;
}

uint32_t pixelBitDepth(int64_t pixelType) {
    uint32_t bits;
    const Row& r = decode(pixelType, bits);
    return r.depth ? r.depth : bits / r.samples;
}

// Bytes per row: whole bytes of width * bits (sub-byte packed rows rounded up) plus the padding.
uint64_t pixelStride(int64_t pixelType, uint32_t width, int64_t paddingX) {
    return (uint64_t(width) * pixelBitsPerPixel(pixelType) + 7) / 8 + paddingX;
}
