// Stand-in for the native camera runtime, which cannot be had here.
// Images: the image object, pixel conversion between a few 8-bit formats, shared by images.cpp
// (image, converter, BMP persistence, image window) and writers.cpp (AVI and video writers).
#pragma once
#include "common.h"

namespace px { // managed PixelType values (src/Public/PixelType.cs)
constexpr int64_t Undefined = -1, Mono8 = 0x01080001, RGB8 = 0x02180014, BGR8 = 0x02180015,
                  RGBA8 = 0x02200016, BGRA8 = 0x02200017;
}
enum Orientation { TopDown = 0, BottomUp = 1 }; // managed ImageOrientation

// Bytes per pixel of a format the converter handles; 0 for any other format.
uint32_t convBytes(int64_t pixelType);
void checkOrientation(int32_t orientation);
// Converts w x h pixels between handled formats. Rows carry pad extra bytes; rows are flipped
// when the orientations differ. Grey from colour: (R*77 + G*150 + B*29) >> 8; alpha written as
// the source alpha, or 255 when the source has none.
void convertPixels(uint8_t* dst, int64_t dstType, uint64_t dstPad, int32_t dstOrientation, const uint8_t* src,
                   int64_t srcType, uint64_t srcPad, int32_t srcOrientation, uint32_t w, uint32_t h);

// CPylonImage (also reached as IImage and IReusableImage): owns its buffer or lays over a user buffer.
struct PylonImage : Object {
    int64_t pixelType = px::Undefined;
    uint32_t width = 0, height = 0;
    uint64_t paddingX = 0;
    int32_t orientation = TopDown;
    std::vector<uint8_t> owned;
    uint8_t* user = nullptr;
    uint64_t userSize = 0;
    uint8_t* data() { return user ? user : owned.empty() ? nullptr : owned.data(); }
    uint64_t capacity() const { return user ? userSize : owned.size(); }
    bool valid() { return pixelType != px::Undefined && data(); }
    uint64_t imageSize() const;
    void reset(int64_t type, uint32_t w, uint32_t h); // owned, TopDown, no padding
};

// A source frame as a writer or the BMP saver sees it (checked: handled format, orientation, size).
struct ImageFrame {
    const uint8_t* data;
    uint64_t size;
    int64_t pixelType;
    uint32_t width, height;
    uint64_t paddingX;
    int32_t orientation;
};
ImageFrame checkedFrame(const ImageFrame& f);
ImageFrame imageFrame(void* image); // a valid CPylonImage, checked
