// Stand-in for the native camera runtime, which cannot be had here.
// Instant camera and grab engine shared by camera.cpp (camera, grabbing, wait objects), grab.cpp
// (grab results, test pattern, compression, decompressor) and datacontainer.cpp (data containers,
// device file streams). The pattern and the compressed payload are described at the top of grab.cpp.
#pragma once
#include "common.h"
#include <atomic>

// Values of the managed enums these files exchange (the C# enums must use the same numbers).
enum { CleanupNone = 0, CleanupDelete = 1 };                         // Enums.Cleanup
enum { RegistrationAppend = 0, RegistrationReplaceAll = 1 };         // Enums.RegistrationMode
enum { TimeoutReturn = 0, TimeoutThrow = 1 };                        // TimeoutHandling
enum { OneByOne = 0, LatestImageOnly = 1, LatestImages = 2, UpcomingImage = 3 }; // GrabStrategy
enum { LoopProvidedByInstantCamera = 0, LoopProvidedByUser = 1 };    // GrabLoop
enum { PayloadUndefined = -1, PayloadImage = 0, PayloadDeviceSpecific = 0x8000 }; // PayloadType (compressed: DeviceSpecific)
enum { ComponentUndefined = 0, ComponentIntensity = 1 };             // ComponentType
enum { CompressionOff = 0, CompressionOn = 1 };                      // CompressionMode
enum { CompressionOk = 0, CompressionBufferOverflow = 1, CompressionError = 2 }; // CompressionInfo.compressionStatus

// Callback tables that the managed wrappers pass in; each exception slot a
// callback writes is a record released through destroyEx.
typedef void (*DestroyExFn)(void*);
typedef void (*ExFn)(void** ex);
typedef void (*CamFn)(void* camera, void** ex);
struct ConfigurationDelegates {
    CamFn onAttach, onAttached, onDetach, onDetached, onDestroy, onDestroyed, onOpen, onOpened, onClose, onClosed,
        onGrabStart, onGrabStarted, onGrabStop, onGrabStopped;
    void (*onGrabError)(void* camera, const char* text, void** ex);
    CamFn onCameraDeviceRemoved, onRegistered, onDeregistered;
    ExFn destroy;
    DestroyExFn destroyEx;
};
struct ImageDelegates {
    void (*onImagesSkipped)(void* camera, uint64_t count, void** ex);
    void (*onImageGrabbed)(void* camera, void* grabResultPtr, void** ex);
    CamFn onRegistered, onDeregistered;
    ExFn destroy;
    DestroyExFn destroyEx;
};
struct BufferFactoryDelegates {
    void (*allocate)(uint64_t size, void** buffer, void** context, void** ex);
    void (*release)(void* buffer, void* context, void** ex);
    ExFn destroy;
    DestroyExFn destroyEx;
};
struct ExternalLockDelegates {
    ExFn lock, unlock;
    DestroyExFn destroyEx;
};

// A copied callback table, shared by the proxy handle handed to C# and the cameras using it; freed
// is set when C# frees the proxy (its delegates may be gone then).
template <class D> struct Callbacks {
    D d{};
    std::atomic<bool> freed{false};
};
template <class D> struct Proxy : Object {
    std::shared_ptr<Callbacks<D>> s = std::make_shared<Callbacks<D>>();
    ~Proxy() { s->freed = true; }
};
// Runs a callback; a managed exception is thrown on (rethrow) or dropped.
template <class D, class F, class... A> void callManaged(Callbacks<D>& c, F fn, bool rethrow, A... args) {
    if (c.freed || !fn) return;
    void* ex = nullptr;
    fn(args..., &ex);
    if (!ex) return;
    if (rethrow) rethrowManaged(ex, c.d.destroyEx);
    if (c.d.destroyEx) c.d.destroyEx(ex);
}

// The managed buffer factory as set on a camera: every buffer holds it, so DestroyBufferFactory
// (Cleanup Delete) runs once the camera and all buffers are done with it.
struct FactoryUse {
    std::shared_ptr<Callbacks<BufferFactoryDelegates>> s;
    int cleanup = CleanupNone;
    ~FactoryUse() {
        if (cleanup == CleanupDelete) callManaged(*s, s->d.destroy, false);
    }
};

// CGrabResultData: one frame and its buffer (returned to the factory when the last holder goes).
struct GrabData {
    std::shared_ptr<FactoryUse> factory;
    std::vector<uint8_t> own;
    uint8_t* buffer = nullptr;
    void* context = nullptr;
    uint64_t payloadSize = 0;
    bool ok = true;
    std::string error;
    uint32_t errorCode = 0;
    int32_t payloadType = PayloadImage;
    int64_t pixelType = 0;
    uint32_t width = 0, height = 0, offsetX = 0, offsetY = 0;
    uint64_t paddingX = 0;
    int64_t id = 0, imageNumber = 0, skipped = 0;
    uint64_t blockId = 0, timestamp = 0;
    ~GrabData();
};
// CGrabResultPtr: the handle C# owns (CGrabResultPtr__Free); copies share the data.
struct GrabResultPtr : Object {
    std::shared_ptr<GrabData> d;
    explicit GrabResultPtr(std::shared_ptr<GrabData> data) : d(std::move(data)) {}
};

// grab.cpp
void fillPattern(uint8_t* dst, int64_t pixelType, uint32_t width, uint32_t height, int64_t frame);
uint64_t compressedBound(uint64_t rawSize);
// Writes the compressed payload of raw (stride * height bytes, no padding) to dst; returns its size.
uint64_t compressImage(uint8_t* dst, const std::vector<uint8_t>& raw, int64_t pixelType, uint32_t width,
                       uint32_t height, uint32_t offsetX, uint32_t offsetY);
bool addCompressionNodes(NodeMap& deviceMap); // ImageCompressionMode, BslImageCompressionDescriptor; false when present
bool compressionOn(NodeMap& deviceMap);
int64_t enumValue(NodeMap& m, const std::string& name);

// datacontainer.cpp: the data container of a grab result (C# owns it: CPylonDataContainer__Free).
void* newDataContainer(const std::shared_ptr<GrabData>& d);
