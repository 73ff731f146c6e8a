// Stand-in for the native camera runtime, which cannot be had here.
// Instant camera (CInstantCamera_*), its extension interface, the callback proxies, the grab engine
// and the wait objects (WaitObject_*, WaitObjects_*). Pixel pattern and compressed payload: grab.cpp.
//
// Grab engine: frames are made on demand in the calling thread. While grabbing with TriggerMode Off
// the output queue is topped up to its bound whenever grabbing starts, a result is retrieved or the
// trigger mode changes; with TriggerMode On (TriggerSource Software) each TriggerSoftware execution,
// also through ExecuteSoftwareTrigger, makes one frame. Queue bound: MaxNumBuffer of the
// InstantCamera node map for OneByOne (a trigger on a full queue is lost), OutputQueueSize for
// LatestImages and 1 for LatestImageOnly/UpcomingImage (a trigger on a full queue drops the oldest
// frame, counted in the new one's skipped images). Each frame gets a buffer from the managed buffer
// factory when one is set (else from the runtime); the buffer goes back when the last holder of the
// result lets go (results dropped by StopGrabbing at once). Image events run in RetrieveResult; with
// the loop ProvidedByInstantCamera a camera thread retrieves and hands each result to them. After
// maxImages retrieved results grabbing stops by itself.
//
// Wait objects are flags under one process-wide mutex and condition variable: result wait object =
// queue not empty (or the device was removed while grabbing), grab stop wait object = not grabbing,
// camera event wait object = never (no camera events).
#include "camera.h"
#include "devices.h"
#include "nodemap.h"
#include <algorithm>
#include <chrono>
#include <condition_variable>
#include <deque>
#include <thread>

extern "C" void* VersionInfo__New_2(uint32_t major, uint32_t minor, uint32_t subminor);

// ---- wait objects ----------------------------------------------------------------------------

static std::mutex waitLock;
static std::condition_variable waitChanged;
static const uint32_t Infinite = 0xFFFFFFFF;

struct WaitObj : Object {
    bool signaled = false; // under waitLock
};
struct WaitSet : Object {
    std::vector<WaitObj*> items;
};
static void setSignal(WaitObj& w, bool on) {
    std::lock_guard<std::mutex> l(waitLock);
    if (w.signaled != on) w.signaled = on, waitChanged.notify_all();
}
// Any: index of the first signaled object; all: 0 once every one is signaled; -1 on timeout.
static int waitFor(const std::vector<WaitObj*>& items, uint32_t timeoutMs, bool all) {
    if (items.empty()) fail(LogicalErrorException, "There are no wait objects to wait for.");
    std::unique_lock<std::mutex> l(waitLock);
    int index = -1;
    auto ready = [&] {
        index = -1;
        for (size_t i = 0; i < items.size(); ++i) {
            if (!all && items[i]->signaled) return index = int(i), true;
            if (all && !items[i]->signaled) return false;
        }
        if (all) index = 0;
        return all;
    };
    if (timeoutMs == Infinite) waitChanged.wait(l, ready);
    else waitChanged.wait_for(l, std::chrono::milliseconds(timeoutMs), ready);
    return index;
}

// ---- instant camera --------------------------------------------------------------------------

struct InstantCam;
struct CamExtension : Object {
    InstantCam* cam = nullptr;
};
template <class D> struct Reg {
    std::shared_ptr<Callbacks<D>> s;
    int cleanup;
};

// The instant camera attached to each simulated camera, reached by its node hooks.
static std::recursive_mutex usersLock;
static std::map<SimCamera*, InstantCam*> users;
template <class F> static void withUser(SimCamera* s, F f) {
    std::lock_guard<std::recursive_mutex> l(usersLock);
    auto it = users.find(s);
    if (it != users.end()) f(it->second);
}

static bool entryIs(NodeMap& m, const char* name, const char* symbol) {
    Node* n = m.find(name);
    Node* e = n ? entryOf(n, n->intValue) : nullptr;
    return e && e->stringValue == symbol;
}

struct InstantCam : Object {
    // Guards the state below. It is not held while managed configuration/image callbacks run or while
    // the device map is read (buffer factory callbacks do run under it).
    std::recursive_mutex m;
    void* device = nullptr;
    SimCamera* sim = nullptr;
    int cleanup = CleanupNone;
    bool removed = false;
    void* context = nullptr;
    std::unique_ptr<NodeMap> sgMap = makeSmallNodeMap("StreamGrabber"), egMap = makeSmallNodeMap("EventGrabber"),
                             icMap = makeSmallNodeMap("InstantCamera");
    CamExtension ext;
    std::vector<Reg<ConfigurationDelegates>> cfgs;
    std::vector<Reg<ImageDelegates>> imgs;
    std::shared_ptr<FactoryUse> factory;
    std::shared_ptr<Callbacks<ExternalLockDelegates>> extLock;
    // grab engine
    bool grabbing = false;
    int strategy = OneByOne;
    uint64_t session = 0;
    int64_t maxImages = -1, produced = 0, retrieved = 0, pixelType = 0;
    uint32_t width = 0, height = 0, offsetX = 0, offsetY = 0;
    size_t queueMax = 1;
    std::deque<std::shared_ptr<GrabData>> queue;
    std::vector<std::string> grabErrors; // for OnGrabError, fired outside the lock
    std::thread loop;
    WaitObj resultReady, grabStopped, triggerReady, cameraEvent;

    InstantCam() {
        ext.cam = this;
        grabStopped.signaled = true;
    }
    ~InstantCam();
    void* self() { return static_cast<Object*>(this); }
    typedef std::lock_guard<std::recursive_mutex> Lock;

    // The managed external lock around state changes.
    struct ExternalLock {
        std::shared_ptr<Callbacks<ExternalLockDelegates>> s;
        explicit ExternalLock(InstantCam* c) {
            { Lock l(c->m); s = c->extLock; }
            if (s) callManaged(*s, s->d.lock, true);
        }
        ~ExternalLock() {
            if (s) callManaged(*s, s->d.unlock, false);
        }
    };

    // Configuration events; exceptions of the handlers are dropped.
    void fire(CamFn ConfigurationDelegates::*slot) {
        std::vector<Reg<ConfigurationDelegates>> list;
        { Lock l(m); list = cfgs; }
        for (auto& r : list) callManaged(*r.s, r.s->d.*slot, false, self());
    }
    void flushGrabErrors() {
        std::vector<std::string> errors;
        std::vector<Reg<ConfigurationDelegates>> list;
        {
            Lock l(m);
            errors.swap(grabErrors);
            list = cfgs;
        }
        for (auto& e : errors)
            for (auto& r : list) callManaged(*r.s, r.s->d.onGrabError, false, self(), e.c_str());
    }
    template <class D> void drop(const Reg<D>& r, const void* keep = nullptr) {
        callManaged(*r.s, r.s->d.onDeregistered, false, self());
        if (r.cleanup == CleanupDelete && r.s.get() != keep) callManaged(*r.s, r.s->d.destroy, false);
    }
    template <class D> void* registerHandler(std::vector<Reg<D>>& list, const D* d, void* handle, int mode, int cl) {
        ExternalLock g(this);
        Proxy<D>* p = nullptr;
        if (d) {
            p = handle ? as<Proxy<D>>(handle) : new Proxy<D>();
            p->s->d = *d;
        }
        std::vector<Reg<D>> removed;
        {
            Lock l(m);
            if (mode == RegistrationReplaceAll) removed.swap(list);
            if (p) list.push_back({p->s, cl});
        }
        for (auto& r : removed) drop(r, p ? p->s.get() : nullptr);
        if (p) callManaged(*p->s, p->s->d.onRegistered, false, self());
        return p ? static_cast<Object*>(p) : nullptr;
    }
    template <class D> BOOL deregisterHandler(std::vector<Reg<D>>& list, void* handle) {
        if (!handle) return false;
        auto s = as<Proxy<D>>(handle)->s;
        ExternalLock g(this);
        Reg<D> r{};
        {
            Lock l(m);
            auto it = list.begin();
            while (it != list.end() && it->s != s) ++it;
            if (it == list.end()) return false;
            r = *it;
            list.erase(it);
        }
        drop(r);
        return true;
    }

    // ---- device ----
    void* attached() {
        Lock l(m);
        if (!device) fail(LogicalErrorException, "No device is attached.");
        return device;
    }
    bool isOpen() {
        Lock l(m);
        return device && as<SimDevice>(device)->open;
    }
    void attach(void* d, int cl) {
        ExternalLock g(this);
        { Lock l(m); if (d && d == device) return void(cleanup = cl); }
        SimCamera* s = d ? deviceCamera(d) : nullptr;
        releaseDevice();
        if (!d) return;
        fire(&ConfigurationDelegates::onAttach);
        { Lock l(m); device = d, sim = s, cleanup = cl, removed = !s->present; }
        {
            std::lock_guard<std::recursive_mutex> l(usersLock);
            users[s] = this;
            s->onRemoved = [s] { withUser(s, [](InstantCam* c) { c->deviceRemoved(); }); };
        }
        NodeMap& dm = *s->deviceMap;
        if (addCompressionNodes(dm)) { // first use of this device map: hook the trigger nodes
            if (Node* n = dm.find("TriggerSoftware")) n->onChange.push_back([s](Node*) { withUser(s, [](InstantCam* c) { c->softwareTrigger(); }); });
            if (Node* n = dm.find("TriggerMode")) n->onChange.push_back([s](Node*) { withUser(s, [](InstantCam* c) { c->topUp(); }); });
        }
        fire(&ConfigurationDelegates::onAttached);
    }
    void* detach() {
        ExternalLock g(this);
        { Lock l(m); if (!device) return nullptr; }
        stopGrabbing();
        fire(&ConfigurationDelegates::onDetach);
        void* d;
        SimCamera* s;
        { Lock l(m); d = device, s = sim, device = nullptr, sim = nullptr, removed = false; }
        { std::lock_guard<std::recursive_mutex> l(usersLock); if (users.count(s) && users[s] == this) users.erase(s); }
        fire(&ConfigurationDelegates::onDetached);
        return d;
    }
    void destroyAttached() {
        ExternalLock g(this);
        { Lock l(m); if (!device) return; }
        fire(&ConfigurationDelegates::onDestroy);
        close();
        destroyDevice(detach());
        fire(&ConfigurationDelegates::onDestroyed);
    }
    void releaseDevice() {
        int cl;
        {
            Lock l(m);
            if (!device) return;
            cl = cleanup;
        }
        if (cl == CleanupDelete) destroyAttached();
        else detach();
    }
    void open() {
        ExternalLock g(this);
        void* d = attached();
        if (isOpen()) return;
        { Lock l(m); if (removed) fail(RuntimeException, "The camera device has been removed."); }
        fire(&ConfigurationDelegates::onOpen);
        openDevice(d, 0x2 | 0x8 | 0x10); // AccessModeSet Control | Stream | Event
        fire(&ConfigurationDelegates::onOpened);
    }
    void close() {
        ExternalLock g(this);
        if (!isOpen()) return;
        stopGrabbing();
        fire(&ConfigurationDelegates::onClose);
        closeDevice(attached());
        fire(&ConfigurationDelegates::onClosed);
    }
    void deviceRemoved() {
        std::deque<std::shared_ptr<GrabData>> dropped;
        {
            Lock l(m);
            if (removed) return;
            removed = true;
            dropped.swap(queue);
            updateSignals();
        }
        dropped.clear();
        fire(&ConfigurationDelegates::onCameraDeviceRemoved);
    }
    NodeMap& deviceMap() {
        attached();
        Lock l(m);
        return *sim->deviceMap;
    }

    // ---- grab engine ----
    void updateSignals() { // under m
        setSignal(resultReady, !queue.empty() || (grabbing && removed));
        setSignal(triggerReady, grabbing && (queue.size() < queueMax || strategy != OneByOne));
        setSignal(grabStopped, !grabbing);
    }
    void allocate(GrabData& d, uint64_t size) { // under m
        if (!factory) {
            d.own.resize(size);
            d.buffer = d.own.data();
            return;
        }
        auto& s = *factory->s;
        if (s.freed) fail(LogicalErrorException, "The buffer factory has been freed.");
        void *buffer = nullptr, *context = nullptr;
        callManaged(s, s.d.allocate, true, size, &buffer, &context);
        d.factory = factory, d.buffer = static_cast<uint8_t*>(buffer), d.context = context;
        if (!buffer) fail(RuntimeException, "The buffer factory returned no buffer.");
    }
    std::shared_ptr<GrabData> produce(bool compress) { // under m
        auto d = std::make_shared<GrabData>();
        int64_t n = ++produced;
        d->imageNumber = d->id = n, d->blockId = uint64_t(n - 1);
        d->timestamp = uint64_t(std::chrono::duration_cast<std::chrono::nanoseconds>(std::chrono::steady_clock::now().time_since_epoch()).count());
        d->pixelType = pixelType, d->width = width, d->height = height, d->offsetX = offsetX, d->offsetY = offsetY;
        uint64_t raw = pixelStride(pixelType, width, 0) * height;
        try {
            allocate(*d, compress ? compressedBound(raw) : raw);
            if (!compress) {
                fillPattern(d->buffer, pixelType, width, height, n);
                d->payloadSize = raw;
            } else {
                std::vector<uint8_t> image(raw);
                fillPattern(image.data(), pixelType, width, height, n);
                d->payloadSize = compressImage(d->buffer, image, pixelType, width, height, offsetX, offsetY);
                d->payloadType = PayloadDeviceSpecific;
            }
        } catch (const std::exception& e) {
            d->ok = false, d->error = e.what(), d->errorCode = 0xE1000001;
            grabErrors.push_back(d->error);
        }
        return d;
    }
    bool more() { return grabbing && !removed && (maxImages < 0 || produced < maxImages); } // under m
    void topUp() {
        NodeMap* dm;
        {
            Lock l(m);
            if (!grabbing) return;
            dm = sim->deviceMap.get();
        }
        bool triggered, compress;
        {
            std::lock_guard<std::recursive_mutex> g(dm->lock);
            triggered = entryIs(*dm, "TriggerMode", "On"), compress = compressionOn(*dm);
        }
        Lock l(m);
        while (!triggered && more() && queue.size() < queueMax) queue.push_back(produce(compress));
        updateSignals();
    }
    void softwareTrigger() {
        NodeMap* dm;
        {
            Lock l(m);
            if (!grabbing) return;
            dm = sim->deviceMap.get();
        }
        if (!entryIs(*dm, "TriggerMode", "On") || !entryIs(*dm, "TriggerSource", "Software")) return;
        bool compress = compressionOn(*dm);
        Lock l(m);
        if (!more()) return;
        int64_t skipped = 0;
        if (queue.size() >= queueMax) {
            if (strategy == OneByOne) return;
            skipped = queue.front()->skipped + 1;
            queue.pop_front();
        }
        queue.push_back(produce(compress));
        queue.back()->skipped += skipped;
        updateSignals();
    }
    void startGrabbing(int64_t maxImg, int strat, int loopType) {
        if (strat < OneByOne || strat > UpcomingImage) fail(InvalidArgumentException, "Unknown grab strategy " + std::to_string(strat));
        if (loopType != LoopProvidedByInstantCamera && loopType != LoopProvidedByUser) fail(InvalidArgumentException, "Unknown grab loop type");
        ExternalLock g(this);
        attached();
        { Lock l(m); if (grabbing) fail(LogicalErrorException, "The camera is already grabbing."); }
        joinLoop();
        open();
        fire(&ConfigurationDelegates::onGrabStart);
        NodeMap& dm = deviceMap();
        int64_t pt = enumValue(dm, "PixelFormat");
        uint32_t w = uint32_t(dm.getInt("Width")), h = uint32_t(dm.getInt("Height"));
        pixelStride(pt, w, 0); // fails for an unknown format
        int64_t bound = strat == OneByOne ? icMap->getInt("MaxNumBuffer") : strat == LatestImages ? icMap->getInt("OutputQueueSize") : 1;
        {
            Lock l(m);
            grabbing = true, strategy = strat, maxImages = maxImg, produced = retrieved = 0, ++session;
            pixelType = pt, width = w, height = h;
            offsetX = uint32_t(dm.getInt("OffsetX")), offsetY = uint32_t(dm.getInt("OffsetY"));
            queueMax = size_t(std::max<int64_t>(1, bound));
            queue.clear();
            updateSignals();
        }
        topUp();
        if (loopType == LoopProvidedByInstantCamera) loop = std::thread([this, s = session] { grabLoop(s); });
        fire(&ConfigurationDelegates::onGrabStarted);
        flushGrabErrors();
    }
    void grabLoop(uint64_t mySession) {
        for (;;) {
            { Lock l(m); if (!grabbing || session != mySession) return; }
            std::shared_ptr<GrabData> d;
            try {
                retrieve(Infinite, d, TimeoutReturn);
            } catch (const std::exception&) {
                return;
            }
        }
    }
    void joinLoop() {
        if (!loop.joinable()) return;
        if (loop.get_id() == std::this_thread::get_id()) return; // stopped from its own callbacks: joined later
        loop.join();
    }
    void stopGrabbing() {
        std::deque<std::shared_ptr<GrabData>> dropped;
        {
            ExternalLock g(this);
            { Lock l(m); if (!grabbing) return; }
            fire(&ConfigurationDelegates::onGrabStop);
            Lock l(m);
            grabbing = false;
            dropped.swap(queue);
            updateSignals();
        }
        dropped.clear();
        joinLoop(); // outside the external lock: the loop's callbacks may take it
        ExternalLock g(this);
        fire(&ConfigurationDelegates::onGrabStopped);
    }
    void fireImageEvents(const std::shared_ptr<GrabData>& d) {
        std::vector<Reg<ImageDelegates>> list;
        { Lock l(m); list = imgs; }
        for (auto& r : list) {
            Callbacks<ImageDelegates>& s = *r.s;
            if (d->skipped > 0) callManaged(s, s.d.onImagesSkipped, false, self(), uint64_t(d->skipped));
            if (s.d.onImageGrabbed && !s.freed) // a fresh CGrabResultPtr the handler owns
                callManaged(s, s.d.onImageGrabbed, false, self(), static_cast<void*>(static_cast<Object*>(new GrabResultPtr(d))));
        }
    }
    // False on timeout (TimeoutReturn) or when grabbing stopped while waiting.
    bool retrieve(uint32_t timeoutMs, std::shared_ptr<GrabData>& out, int handling) {
        auto start = std::chrono::steady_clock::now();
        for (bool waited = false;; waited = true) {
            {
                Lock l(m);
                if (!grabbing) {
                    if (waited) return false;
                    fail(LogicalErrorException, "The grabbing is not started.");
                }
                if (removed) fail(RuntimeException, "The camera device has been removed.");
            }
            topUp();
            {
                Lock l(m);
                if (grabbing && !queue.empty()) {
                    out = queue.front();
                    queue.pop_front();
                    ++retrieved;
                    updateSignals();
                    break;
                }
            }
            uint32_t left = timeoutMs;
            if (timeoutMs != Infinite) {
                auto spent = std::chrono::duration_cast<std::chrono::milliseconds>(std::chrono::steady_clock::now() - start).count();
                left = spent >= timeoutMs ? 0 : uint32_t(timeoutMs - spent);
            }
            if (waitFor({&resultReady, &grabStopped}, left, false) < 0) {
                if (handling == TimeoutThrow) fail(TimeoutException, "No grab result within " + std::to_string(timeoutMs) + " ms.");
                return false;
            }
        }
        topUp();
        fireImageEvents(out);
        bool last;
        { Lock l(m); last = maxImages >= 0 && retrieved >= maxImages; }
        if (last) stopGrabbing();
        flushGrabErrors();
        return true;
    }
    bool grabOne(uint32_t timeoutMs, std::shared_ptr<GrabData>& out, int handling) {
        { Lock l(m); if (grabbing) fail(LogicalErrorException, "GrabOne cannot be used while the camera is grabbing."); }
        startGrabbing(1, OneByOne, LoopProvidedByUser);
        bool ok;
        try {
            ok = retrieve(timeoutMs, out, handling);
        } catch (...) {
            stopGrabbing();
            throw;
        }
        stopGrabbing();
        return ok;
    }
    bool waitForFrameTriggerReady(uint32_t timeoutMs, int handling) {
        { Lock l(m); if (!grabbing) fail(LogicalErrorException, "The grabbing is not started."); }
        int r = waitFor({&triggerReady, &grabStopped}, timeoutMs, false);
        if (r < 0 && handling == TimeoutThrow) fail(TimeoutException, "The camera was not ready for a frame trigger within " + std::to_string(timeoutMs) + " ms.");
        return r == 0;
    }
    void* setBufferFactory(const BufferFactoryDelegates* d, void* handle, int cl) {
        ExternalLock g(this);
        Proxy<BufferFactoryDelegates>* p = nullptr;
        std::shared_ptr<FactoryUse> old;
        {
            Lock l(m);
            if (grabbing) fail(LogicalErrorException, "The buffer factory cannot be changed while grabbing.");
            if (d) {
                p = handle ? as<Proxy<BufferFactoryDelegates>>(handle) : new Proxy<BufferFactoryDelegates>();
                p->s->d = *d;
            }
            old = std::move(factory);
            if (p) {
                factory = std::make_shared<FactoryUse>();
                factory->s = p->s, factory->cleanup = cl;
                if (old && old->s == p->s) old->cleanup = CleanupNone; // the same factory set again
            }
        }
        old.reset(); // DestroyBufferFactory runs once its last buffer is back
        return p ? static_cast<Object*>(p) : nullptr;
    }
};

InstantCam::~InstantCam() {
    { Lock l(m); extLock.reset(); }
    try {
        stopGrabbing();
        releaseDevice();
    } catch (const std::exception&) {
    }
    if (loop.joinable() && loop.get_id() == std::this_thread::get_id()) loop.detach();
    joinLoop();
    std::vector<Reg<ConfigurationDelegates>> c;
    std::vector<Reg<ImageDelegates>> i;
    {
        Lock l(m);
        c.swap(cfgs), i.swap(imgs);
        factory.reset();
    }
    for (auto& r : c) drop(r);
    for (auto& r : i) drop(r);
    { std::lock_guard<std::recursive_mutex> l(usersLock); for (auto it = users.begin(); it != users.end();) it = it->second == this ? users.erase(it) : std::next(it); }
    joinLoop();
}

// ---- exports ---------------------------------------------------------------------------------

static InstantCam* IC(void* self) { return as<InstantCam>(self); }
static void* obj(Object* o) { return o; }
// A retrieved result goes out as a new CGrabResultPtr (C# owns it); none (timeout, stop) as NULL.
// The pointer passed in is left alone.
static void outResult(void** ptr, std::shared_ptr<GrabData> d) { *ptr = d ? obj(new GrabResultPtr(std::move(d))) : nullptr; }

API void* CInstantCamera__New() { return obj(new InstantCam); }
API void CInstantCamera__Free(void* self) { delete static_cast<Object*>(self); }
API void CInstantCamera_Attach(void* self, void* device, int32_t cleanup, void** ex) { guard(ex, [&] { IC(self)->attach(device, cleanup); }); }
API BOOL CInstantCamera_IsPylonDeviceAttached(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { InstantCam::Lock l(IC(self)->m); return IC(self)->device != nullptr; });
}
API BOOL CInstantCamera_IsCameraDeviceRemoved(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { InstantCam::Lock l(IC(self)->m); return IC(self)->removed; });
}
API BOOL CInstantCamera_HasOwnership(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { InstantCam::Lock l(IC(self)->m); return IC(self)->device && IC(self)->cleanup == CleanupDelete; });
}
API void CInstantCamera_DestroyDevice(void* self, void** ex) { guard(ex, [&] { IC(self)->destroyAttached(); }); }
API void* CInstantCamera_DetachDevice(void* self, void** ex) { return guard(ex, [&] { return IC(self)->detach(); }); }
API void CInstantCamera_Open(void* self, void** ex) { guard(ex, [&] { IC(self)->open(); }); }
API BOOL CInstantCamera_IsOpen(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return IC(self)->isOpen(); }); }
API void CInstantCamera_Close(void* self, void** ex) { guard(ex, [&] { IC(self)->close(); }); }
API void CInstantCamera_StartGrabbing_1(void* self, int32_t strategy, int32_t loop, void** ex) {
    guard(ex, [&] { IC(self)->startGrabbing(-1, strategy, loop); });
}
API void CInstantCamera_StartGrabbing_2(void* self, int64_t maxImages, int32_t strategy, int32_t loop, void** ex) {
    guard(ex, [&] {
        if (maxImages <= 0) fail(OutOfRangeException, "maxImages must be at least 1.");
        IC(self)->startGrabbing(maxImages, strategy, loop);
    });
}
API BOOL CInstantCamera_RetrieveResult(void* self, uint32_t timeoutMs, void** ptr, int32_t handling, void** ex) {
    return guard(ex, [&]() -> BOOL {
        std::shared_ptr<GrabData> d;
        bool ok = IC(self)->retrieve(timeoutMs, d, handling);
        outResult(ptr, d);
        return ok;
    });
}
API void CInstantCamera_StopGrabbing(void* self, void** ex) { guard(ex, [&] { IC(self)->stopGrabbing(); }); }
API BOOL CInstantCamera_IsGrabbing(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { InstantCam::Lock l(IC(self)->m); return IC(self)->grabbing; });
}
API BOOL CInstantCamera_GrabOne(void* self, uint32_t timeoutMs, void** ptr, int32_t handling, void** ex) {
    return guard(ex, [&]() -> BOOL {
        std::shared_ptr<GrabData> d;
        bool ok = IC(self)->grabOne(timeoutMs, d, handling);
        outResult(ptr, d);
        return ok;
    });
}
API uint64_t CInstantCamera_GetQueuedBufferCount(void* self, void** ex) {
    return guard(ex, [&] { InstantCam::Lock l(IC(self)->m); return uint64_t(IC(self)->queue.size()); });
}
// Wait objects are borrowed: they live as long as the camera.
API void* CInstantCamera_GetGrabResultWaitObject(void* self, void** ex) { return guard(ex, [&] { return obj(&IC(self)->resultReady); }); }
API void* CInstantCamera_GetGrabStopWaitObject(void* self, void** ex) { return guard(ex, [&] { return obj(&IC(self)->grabStopped); }); }
API void* CInstantCamera_GetCameraEventWaitObject(void* self, void** ex) { return guard(ex, [&] { return obj(&IC(self)->cameraEvent); }); }
// Registration returns the proxy handle (new, or the one passed in); C# frees it with the
// matching __Free export. NULL delegates register nothing (with ReplaceAll: clear all).
API void* CInstantCamera_RegisterConfiguration(void* self, const ConfigurationDelegates* d, void* handle, int32_t mode, int32_t cleanup, void** ex) {
    return guard(ex, [&] { InstantCam* c = IC(self); return c->registerHandler(c->cfgs, d, handle, mode, cleanup); });
}
API BOOL CInstantCamera_DeregisterConfiguration(void* self, void* handle, void** ex) {
    return guard(ex, [&] { InstantCam* c = IC(self); return c->deregisterHandler(c->cfgs, handle); });
}
API void* CInstantCamera_RegisterImageEventHandler(void* self, const ImageDelegates* d, void* handle, int32_t mode, int32_t cleanup, void** ex) {
    return guard(ex, [&] { InstantCam* c = IC(self); return c->registerHandler(c->imgs, d, handle, mode, cleanup); });
}
API BOOL CInstantCamera_DeregisterImageEventHandler(void* self, void* handle, void** ex) {
    return guard(ex, [&] { InstantCam* c = IC(self); return c->deregisterHandler(c->imgs, handle); });
}
API BOOL CInstantCamera_WaitForFrameTriggerReady(void* self, uint32_t timeoutMs, int32_t handling, void** ex) {
    return guard(ex, [&]() -> BOOL { return IC(self)->waitForFrameTriggerReady(timeoutMs, handling); });
}
API BOOL CInstantCamera_CanWaitForFrameTriggerReady(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { return IC(self)->deviceMap().find("TriggerSoftware") != nullptr; });
}
// Executes TriggerSoftware (its hook makes the frame).
API void CInstantCamera_ExecuteSoftwareTrigger(void* self, void** ex) {
    guard(ex, [&] {
        NodeMap& dm = IC(self)->deviceMap();
        if (!IC(self)->isOpen()) fail(AccessException, "The camera is not open.");
        std::lock_guard<std::recursive_mutex> g(dm.lock); // as ICommand_Execute: its hooks run under the map's lock
        execute(dm.get("TriggerSoftware"));
    });
}
API void CInstantCamera_SetCameraContext(void* self, void* context, void** ex) {
    guard(ex, [&] { InstantCam::Lock l(IC(self)->m); IC(self)->context = context; });
}
API void* CInstantCamera_GetCameraContext(void* self, void** ex) {
    return guard(ex, [&] { InstantCam::Lock l(IC(self)->m); return IC(self)->context; });
}
// Node maps and device info are borrowed.
API void* CInstantCamera_GetDeviceInfo(void* self, void** ex) {
    return guard(ex, [&] { return obj(as<SimDevice>(IC(self)->attached())->info.get()); });
}
API void* CInstantCamera_GetNodeMap(void* self, void** ex) { return guard(ex, [&] { return obj(&IC(self)->deviceMap()); }); }
API void* CInstantCamera_GetTLNodeMap(void* self, void** ex) { return guard(ex, [&] { return obj(deviceTlMap(IC(self)->attached())); }); }
API void* CInstantCamera_GetStreamGrabberNodeMap(void* self, void** ex) {
    return guard(ex, [&] { IC(self)->attached(); return obj(IC(self)->sgMap.get()); });
}
API void* CInstantCamera_GetEventGrabberNodeMap(void* self, void** ex) {
    return guard(ex, [&] { IC(self)->attached(); return obj(IC(self)->egMap.get()); });
}
API void* CInstantCamera_GetInstantCameraNodeMap(void* self, void** ex) { return guard(ex, [&] { return obj(IC(self)->icMap.get()); }); }
API void* CInstantCamera_SetBufferFactory(void* self, const BufferFactoryDelegates* d, void* handle, int32_t cleanup, void** ex) {
    return guard(ex, [&] { return IC(self)->setBufferFactory(d, handle, cleanup); });
}
static std::string deviceClass(void* self) { return deviceCamera(IC(self)->attached())->info.get("DeviceClass"); }
API BOOL CInstantCamera_IsGigE(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { auto c = deviceClass(self); return c == "BaslerGigE" || c == "BaslerGTC/Basler/GEV"; });
}
API BOOL CInstantCamera_IsUsb(void* self, void** ex) {
    return guard(ex, [&]() -> BOOL { auto c = deviceClass(self); return c == "BaslerUsb" || c == "BaslerGTC/Basler/U3V"; });
}
API BOOL CInstantCamera_IsCameraLink(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return deviceClass(self) == "BaslerCameraLink"; }); }
API BOOL CInstantCamera_IsCxp(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return deviceClass(self) == "BaslerGTC/Basler/CXP"; }); }
// C# owns the VersionInfo; the numbers are the device map's DeviceSFNCVersion* nodes.
API void* CInstantCamera_GetSfncVersion(void* self, void** ex) {
    return guard(ex, [&] {
        NodeMap& dm = IC(self)->deviceMap();
        return VersionInfo__New_2(uint32_t(dm.getInt("DeviceSFNCVersionMajor")), uint32_t(dm.getInt("DeviceSFNCVersionMinor")),
                                  uint32_t(dm.getInt("DeviceSFNCVersionSubMinor")));
    });
}
API void* CInstantCamera_GetExtensionInterface(void* self, void** ex) { return guard(ex, [&] { return obj(&IC(self)->ext); }); }

static InstantCam* X(void* self) { return as<CamExtension>(self)->cam; }
API void IInstantCameraExtensions_ProcessAllEvents(void* self, void** ex) { guard(ex, [&] { X(self); }); } // no camera events
API void* IInstantCameraExtensions_SetExternalLock(void* self, const ExternalLockDelegates* d, void* handle, void** ex) {
    return guard(ex, [&]() -> void* {
        InstantCam* c = X(self);
        Proxy<ExternalLockDelegates>* p = nullptr;
        if (d) {
            p = handle ? as<Proxy<ExternalLockDelegates>>(handle) : new Proxy<ExternalLockDelegates>();
            p->s->d = *d;
        }
        InstantCam::Lock l(c->m);
        c->extLock = p ? p->s : nullptr;
        return p ? obj(p) : nullptr;
    });
}
// No effect: only StopGrabbing and maxImages stop the acquisition here.
API void IInstantCameraExtensions_SetStopAcquisitionFromGrabLoopThread(void* self, BOOL, void** ex) { guard(ex, [&] { X(self); }); }
API void IInstantCameraExtensions_JoinWithGrabLoopThreadIfNeeded(void* self, void** ex) {
    guard(ex, [&] {
        InstantCam* c = X(self);
        bool stopped;
        { InstantCam::Lock l(c->m); stopped = !c->grabbing; }
        if (stopped) c->joinLoop();
    });
}

// Proxy handles of the managed callback tables.
API void CConfigurationEventHandler__Free(void* self) { delete static_cast<Object*>(self); }
API void CImageEventHandler__Free(void* self) { delete static_cast<Object*>(self); }
API void IBufferFactory__Free(void* self) { delete static_cast<Object*>(self); }
API void IExternalLock__Free(void* self) { delete static_cast<Object*>(self); }

// Wait objects (borrowed from their camera) and wait object sets (C# owns them).
API BOOL WaitObject_Wait(void* self, uint32_t timeout, void** ex) {
    return guard(ex, [&]() -> BOOL { return waitFor({as<WaitObj>(self)}, timeout, false) >= 0; });
}
API void* WaitObjects__New_1() { return obj(new WaitSet); }
API void WaitObjects__Free(void* self) { delete static_cast<Object*>(self); }
API uint32_t WaitObjects_Add(void* self, void* waitObject, void** ex) {
    return guard(ex, [&] {
        auto& items = as<WaitSet>(self)->items;
        items.push_back(as<WaitObj>(waitObject));
        return uint32_t(items.size() - 1);
    });
}
API void WaitObjects_RemoveAll(void* self, void** ex) { guard(ex, [&] { as<WaitSet>(self)->items.clear(); }); }
API BOOL WaitObjects_WaitForAll(void* self, uint32_t timeout, void** ex) {
    return guard(ex, [&]() -> BOOL { return waitFor(as<WaitSet>(self)->items, timeout, true) >= 0; });
}
API BOOL WaitObjects_WaitForAny(void* self, uint32_t timeout, uint32_t* index, void** ex) {
    return guard(ex, [&]() -> BOOL {
        int i = waitFor(as<WaitSet>(self)->items, timeout, false);
        if (index) *index = i < 0 ? 0 : uint32_t(i);
        return i >= 0;
    });
}
// WaitResult: Signaled 1, Timeout 0 (nothing alerts a waiting thread here).
API int32_t WaitObjects_WaitForAllEx(void* self, uint32_t timeout, BOOL, void** ex) {
    return guard(ex, [&] { return waitFor(as<WaitSet>(self)->items, timeout, true) >= 0 ? 1 : 0; });
}
API int32_t WaitObjects_WaitForAnyEx(void* self, uint32_t timeout, BOOL, uint32_t* index, void** ex) {
    return guard(ex, [&] {
        int i = waitFor(as<WaitSet>(self)->items, timeout, false);
        if (index) *index = i < 0 ? 0 : uint32_t(i);
        return i >= 0 ? 1 : 0;
    });
}
