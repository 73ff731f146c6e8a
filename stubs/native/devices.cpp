// Stand-in for the native camera runtime, which cannot be had here.
// Transport layers, interfaces, info objects and devices over a table of simulated cameras.
// Nothing is ever contacted: the GigE addresses are documentation examples and stay in memory.
#include "devices.h"
#include "nodemap.h"
#include <set>

namespace {
// Infos handed out by enumeration; infos the caller makes (New, CreateDeviceInfo) are user provided.
struct FromEnum {};
template <class T> struct Enumerated : T, FromEnum {};
template <class T> Object* copyInfo(const Properties& from) {
    auto* p = new Enumerated<T>();
    p->items = from.items;
    return static_cast<T*>(p);
}
typedef std::vector<std::pair<std::string, std::string>> Items;
const std::string kGigE = "BaslerGigE";
enum { AccUnknown = 0, AccOk = 1, AccOpened = 2, AccOpenedExclusively = 3, AccNotReachable = 4 }; // DeviceAccessibilityInfo
const int ModeExclusive = 0x20; // AccessModeSet.Exclusive

struct Table {
    std::vector<std::unique_ptr<SimCamera>> store; // every camera made; renounced ones stay alive for their devices
    std::vector<SimCamera*> listed;                // the cameras that can be enumerated
    std::set<SimCamera*> announced;
    std::map<SimCamera*, SimDevice*> opener;
    std::map<SimCamera*, std::vector<std::string>> persistentIp; // IpAddress, SubnetMask, DefaultGateway
    SimCamera* add(const Items& items) {
        store.emplace_back(new SimCamera);
        SimCamera* c = store.back().get();
        c->info.items = items;
        c->deviceMap = makeDeviceNodeMap(c);
        c->deviceMap->open = false;
        c->files["UserData"] = {};  // the camera's file store starts with one empty file
        listed.push_back(c);
        return c;
    }
};
Table& table() {
    static Table* t = [] {
        auto* t = new Table;
        struct Row { const char *cls, *serial, *model, *user, *mac, *ip; };
        const Row rows[] = {
            {"BaslerGigE", "21000001", "SimCam GigE 640", "Left", "00005E005301", "192.0.2.11"},
            {"BaslerGigE", "21000002", "SimCam GigE 1280", "Right", "00005E005302", "192.0.2.12"},
            {"BaslerUsb", "22000001", "SimCam USB 640", "", nullptr, nullptr},
            {"BaslerCamEmu", "0815-0000", "Emulation", "", nullptr, nullptr},
            {"BaslerCamEmu", "0815-0001", "Emulation", "", nullptr, nullptr},
        };
        for (const Row& r : rows) {
            Items items = {{"DeviceClass", r.cls}, {"FriendlyName", std::string(r.model) + " (" + r.serial + ")"},
                           {"FullName", std::string(r.cls) + "#" + r.serial}, {"VendorName", "Simulated"},
                           {"SerialNumber", r.serial}, {"ModelName", r.model}, {"UserDefinedName", r.user}};
            if (r.mac)
                items.insert(items.end(), {{"MacAddress", r.mac}, {"IpAddress", r.ip},
                                           {"SubnetMask", "255.255.255.0"}, {"DefaultGateway", "192.0.2.1"}});
            SimCamera* c = t->add(items);
            if (r.mac) t->persistentIp[c] = {r.ip, "255.255.255.0", "192.0.2.1"};
        }
        return t;
    }();
    return *t;
}

// The device factory part of the TL factory (all cameras), a transport layer and an interface (its class).
struct Factory : Object {
    virtual bool covers(const SimCamera* c) const = 0;
};
struct TlFactoryObj : Factory {
    bool covers(const SimCamera*) const override { return true; }
};
struct TransportLayer : Factory {
    std::string cls;
    TlInfo info;
    InterfaceInfo ifInfo;
    std::unique_ptr<NodeMap> map;
    int refs = 0;
    bool covers(const SimCamera* c) const override { return c->info.get("DeviceClass") == cls; }
};
struct Interface : Factory {
    TransportLayer* tl = nullptr;
    std::unique_ptr<InterfaceInfo> info;
    std::unique_ptr<NodeMap> map;
    bool open = false;
    bool covers(const SimCamera* c) const override { return tl->covers(c); }
};

std::vector<TransportLayer*>& tls() {
    static auto* v = [] {
        auto* v = new std::vector<TransportLayer*>;
        struct Row { const char *cls, *name, *type; };
        for (const Row& r : {Row{"BaslerGigE", "GigE", "GEV"}, Row{"BaslerUsb", "USB", "U3V"},
                             Row{"BaslerCamEmu", "Camera Emulation", "CamEmu"}}) {
            auto* tl = new TransportLayer;
            tl->cls = r.cls;
            tl->info.items = {{"DeviceClass", r.cls}, {"FriendlyName", r.name}, {"FullName", tl->cls + " transport layer"},
                              {"VendorName", "Simulated"}, {"TLType", r.type}};
            tl->ifInfo.items = {{"DeviceClass", r.cls}, {"InterfaceID", tl->cls + "-0"},
                                {"FriendlyName", std::string(r.name) + " interface"}, {"FullName", tl->cls + "-0"}};
            v->push_back(tl);
        }
        return v;
    }();
    return *v;
}
void* createTl(const std::string& cls) {
    for (TransportLayer* tl : tls())
        if (tl->cls == cls) return ++tl->refs, static_cast<Object*>(tl);
    return nullptr;
}

Properties* P(void* self) { return as<Properties>(self); }
int32_t outList(const std::vector<void*>& items, void** list, uint64_t* count) {
    *list = dupArray(items);
    *count = items.size();
    return (int32_t)items.size();
}
int32_t outNames(void* self, void** list, uint64_t* count) {
    std::vector<std::string> names;
    for (auto& kv : P(self)->items) names.push_back(kv.first);
    *list = dupStrings(names);
    *count = names.size();
    return (int32_t)names.size();
}
BOOL propertyValue(void* self, const char* name, void** value) {
    Properties* p = P(self);
    *value = p->has(name) ? dupString(p->get(name)) : nullptr;
    return p->has(name);
}
// True when other's properties are all in self (the C# parameter is named "subset").
BOOL isSubset(void* self, void* other) { return as<Properties>(other)->isSubsetOf(*P(self)); }

std::vector<SimCamera*> covered(void* factory) {
    Factory* f = as<Factory>(factory);
    std::vector<SimCamera*> r;
    for (SimCamera* c : table().listed)
        if (f->covers(c)) r.push_back(c);
    return r;
}
int32_t enumerate(void* self, void** list, uint64_t* count, void* const* filter, int64_t filterCount) {
    std::vector<void*> out;
    for (SimCamera* c : covered(self)) {
        c->present = true; // a removed camera is back once enumerated again
        bool match = filterCount == 0;
        for (int64_t i = 0; i < filterCount && !match; ++i) match = P(filter[i])->isSubsetOf(c->info);
        if (match) out.push_back(copyInfo<DeviceInfo>(c->info));
    }
    return outList(out, list, count);
}
void* newDevice(SimCamera* c) {
    auto* d = new SimDevice;
    d->cam = c;
    d->info.reset(static_cast<DeviceInfo*>(copyInfo<DeviceInfo>(c->info)));
    return static_cast<Object*>(d);
}
// The first present camera of the factory whose info holds every property of di (any camera for NULL).
void* createDevice(void* self, void* di) {
    Properties* want = di ? P(di) : nullptr;
    for (SimCamera* c : covered(self))
        if (c->present && (!want || want->isSubsetOf(c->info))) return newDevice(c);
    fail(RuntimeException, "No device is available or no device contains the provided device info properties.");
}
SimDevice* D(void* self) { return as<SimDevice>(self); }

TransportLayer* gige(void* self) {
    TransportLayer* tl = as<TransportLayer>(self);
    if (tl->cls != kGigE) fail(DynamicCastException, "not the GigE transport layer");
    return tl;
}
SimCamera* byMac(const std::string& mac) {
    for (SimCamera* c : table().listed)
        if (c->info.get("DeviceClass") == kGigE && c->info.get("MacAddress") == mac) return c;
    return nullptr;
}
SimCamera* needMac(const std::string& mac) {
    if (SimCamera* c = byMac(mac)) return c;
    fail(RuntimeException, "no GigE camera with MAC address " + mac);
}
void setIp(SimCamera* c, const std::string& ip, const std::string& mask, const std::string& gateway) {
    c->info.set("IpAddress", ip);
    c->info.set("SubnetMask", mask);
    c->info.set("DefaultGateway", gateway);
}

struct CommandResult { char DeviceAddress[16]; uint32_t Status; }; // IGigETransportLayer.CommandResult
// Answers from the present GigE cameras whose action keys match; *n is the capacity in, the count filled out.
BOOL issueAction(void* self, uint32_t deviceKey, uint32_t groupKey, uint32_t groupMask, uint32_t* n, CommandResult* results) {
    gige(self);
    uint32_t capacity = results ? *n : 0, got = 0;
    for (SimCamera* c : table().listed) {
        NodeMap* m = c->deviceMap.get();
        Node *dk = m->find("ActionDeviceKey"), *gk = m->find("ActionGroupKey"), *gm = m->find("ActionGroupMask");
        if (!c->present || c->info.get("DeviceClass") != kGigE || !dk || !gk || !gm) continue;
        if (dk->intValue != (int64_t)deviceKey || gk->intValue != (int64_t)groupKey || !(gm->intValue & groupMask)) continue;
        if (got < capacity) {
            CommandResult& r = results[got++];
            strncpy(r.DeviceAddress, c->info.get("IpAddress").c_str(), sizeof r.DeviceAddress - 1);
            r.DeviceAddress[sizeof r.DeviceAddress - 1] = 0;
            r.Status = 0; // CommandStatus.Ok
        }
    }
    *n = got;
    return got == capacity; // every requested answer arrived
}
} // namespace

std::vector<SimCamera*> simCameras() { return table().listed; }

SimCamera* deviceCamera(void* device) { return D(device)->cam; }
NodeMap* deviceTlMap(void* device) {
    SimDevice* d = D(device);
    if (!d->tlMap) d->tlMap = makeSmallNodeMap("TL");
    return d->tlMap.get();
}
void openDevice(void* device, int accessModeSet) {
    SimDevice* d = D(device);
    if (d->open) fail(RuntimeException, "The device is already open.");
    if (!d->cam->present) fail(RuntimeException, "The device has been removed.");
    if (table().opener.count(d->cam)) fail(AccessException, "The device is opened by another device object.");
    table().opener[d->cam] = d;
    d->open = true;
    d->mode = accessModeSet;
    d->cam->deviceMap->open = true;
}
void closeDevice(void* device) {
    SimDevice* d = D(device);
    if (!d->open) return;
    table().opener.erase(d->cam);
    d->open = false;
    d->mode = 0;
    d->cam->deviceMap->open = false;
}
void destroyDevice(void* device) {
    closeDevice(device);
    delete D(device);
}

// CInfoBase / IProperties / CDeviceInfo / CTlInfo / CInterfaceInfo
API void* CInfoBase_GetDeviceClass(void* self, void** ex) { return guard(ex, [&]() -> void* { return dupString(P(self)->get("DeviceClass")); }); }
API int32_t CInfoBase_GetPropertyNames(void* self, void** names, uint64_t* count, void** ex) { return guard(ex, [&] { return outNames(self, names, count); }); }
API BOOL CInfoBase_GetPropertyAvailable(void* self, const char* name, void** ex) { return guard(ex, [&]() -> BOOL { return P(self)->has(name); }); }
API BOOL CInfoBase_GetPropertyValue(void* self, const char* name, void** value, void** ex) { *value = nullptr; return guard(ex, [&] { return propertyValue(self, name, value); }); }
API void CInfoBase_SetPropertyValue(void* self, const char* name, const char* value, void** ex) { guard(ex, [&] { P(self)->set(name, value); }); }
API BOOL CInfoBase_IsUserProvided(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return dynamic_cast<FromEnum*>(P(self)) == nullptr; }); }
API BOOL CInfoBase_IsSubset(void* self, void* other, void** ex) { return guard(ex, [&] { return isSubset(self, other); }); }
API int32_t IProperties_GetPropertyNames(void* self, void** names, uint64_t* count, void** ex) { return CInfoBase_GetPropertyNames(self, names, count, ex); }
API BOOL IProperties_GetPropertyAvailable(void* self, const char* name, void** ex) { return CInfoBase_GetPropertyAvailable(self, name, ex); }
API BOOL IProperties_GetPropertyValue(void* self, const char* name, void** value, void** ex) { return CInfoBase_GetPropertyValue(self, name, value, ex); }
API void IProperties_SetPropertyValue(void* self, const char* name, const char* value, void** ex) { CInfoBase_SetPropertyValue(self, name, value, ex); }
API BOOL IProperties_IsSubset(void* self, void* other, void** ex) { return CInfoBase_IsSubset(self, other, ex); }
API void IProperties__Free(void* self) { delete static_cast<Object*>(self); }

API void* CDeviceInfo__New_1() { return static_cast<Object*>(new DeviceInfo); }
API void* CDeviceInfo__New_2(void* other) {
    auto* d = new DeviceInfo;
    if (auto* o = dynamic_cast<Properties*>(static_cast<Object*>(other))) d->items = o->items;
    return static_cast<Object*>(d);
}
API void* CDeviceInfo_GetSerialNumber(void* self, void** ex) { return guard(ex, [&]() -> void* { return dupString(as<DeviceInfo>(self)->get("SerialNumber")); }); }
API void CDeviceInfo_SetSerialNumber(void* self, const char* v, void** ex) { guard(ex, [&] { as<DeviceInfo>(self)->set("SerialNumber", v); }); }
API void* CDeviceInfo_GetUserDefinedName(void* self, void** ex) { return guard(ex, [&]() -> void* { return dupString(as<DeviceInfo>(self)->get("UserDefinedName")); }); }
API void CDeviceInfo_SetDeviceClass(void* self, const char* v, void** ex) { guard(ex, [&] { as<DeviceInfo>(self)->set("DeviceClass", v); }); }
API void* CDeviceInfo_GetMacAddress(void* self, void** ex) { return guard(ex, [&]() -> void* { return dupString(as<DeviceInfo>(self)->get("MacAddress")); }); }
API void CDeviceInfo_SetPropertyValue(void* self, const char* name, const char* value, void** ex) { guard(ex, [&] { as<DeviceInfo>(self)->set(name, value); }); }
API BOOL CDeviceInfo_IsSubset(void* self, void* other, void** ex) { return guard(ex, [&] { return isSubset(self, other); }); }
API void CDeviceInfo__Free(void* self) { delete static_cast<Object*>(self); }
API void* CDeviceInfo__CastToParent(void* self) { return self; }
API void* CTlInfo__New() { return static_cast<Object*>(new TlInfo); }
API void CTlInfo__Free(void* self) { delete static_cast<Object*>(self); }
API void* CTlInfo__CastToParent(void* self) { return self; }
API void CInterfaceInfo__Free(void* self) { delete static_cast<Object*>(self); }
API void* CInterfaceInfo__CastToParent(void* self) { return self; }

// CTlFactory
API void* CTlFactory_GetInstance(void** ex) {
    static TlFactoryObj factory;
    return guard(ex, [&]() -> void* { return static_cast<Object*>(&factory); });
}
API int32_t CTlFactory_EnumerateTls(void* self, void** list, uint64_t* count, void** ex) {
    return guard(ex, [&] {
        as<TlFactoryObj>(self);
        std::vector<void*> out;
        for (TransportLayer* tl : tls()) out.push_back(copyInfo<TlInfo>(tl->info));
        return outList(out, list, count);
    });
}
API void* CTlFactory_CreateTl_1(void* self, void* ti, void** ex) { return guard(ex, [&] { return createTl(P(ti)->get("DeviceClass")); }); }
API void* CTlFactory_CreateTl_2(void* self, const char* deviceClass, void** ex) { return guard(ex, [&] { return createTl(deviceClass); }); }
API void CTlFactory_ReleaseTl(void* self, void* tl, void** ex) {
    guard(ex, [&] {
        TransportLayer* t = as<TransportLayer>(tl);
        if (t->refs <= 0) fail(LogicalErrorException, "The transport layer has already been released.");
        --t->refs;
    });
}
API void* CTlFactory__CastToParent(void* self) { return self; }

// ITransportLayer / IGigETransportLayer
API void* ITransportLayer_GetTlInfo(void* self, void** ex) { return guard(ex, [&]() -> void* { return copyInfo<TlInfo>(as<TransportLayer>(self)->info); }); }
API void* ITransportLayer_CreateDeviceInfo(void* self, void** ex) {
    return guard(ex, [&]() -> void* {
        auto* d = new DeviceInfo;
        d->set("DeviceClass", as<TransportLayer>(self)->cls);
        return static_cast<Object*>(d);
    });
}
API void* ITransportLayer_GetNodeMap(void* self, void** ex) {
    return guard(ex, [&]() -> void* {
        TransportLayer* tl = as<TransportLayer>(self);
        if (!tl->map) tl->map = makeSmallNodeMap("TL");
        return static_cast<Object*>(tl->map.get());
    });
}
API int32_t ITransportLayer_EnumerateInterfaces(void* self, void** list, uint64_t* count, void** ex) {
    return guard(ex, [&] { return outList({copyInfo<InterfaceInfo>(as<TransportLayer>(self)->ifInfo)}, list, count); });
}
API void* ITransportLayer_CreateInterface(void* self, void* interfaceInfo, void** ex) {
    return guard(ex, [&]() -> void* {
        TransportLayer* tl = as<TransportLayer>(self);
        if (P(interfaceInfo)->get("InterfaceID") != tl->ifInfo.get("InterfaceID"))
            fail(InvalidArgumentException, "The interface info does not belong to this transport layer.");
        auto* i = new Interface;
        i->tl = tl;
        i->info.reset(static_cast<InterfaceInfo*>(copyInfo<InterfaceInfo>(tl->ifInfo)));
        return static_cast<Object*>(i);
    });
}
API void ITransportLayer_DestroyInterface(void* self, void* pInterface, void** ex) { guard(ex, [&] { delete as<Interface>(pInterface); }); }
API void* ITransportLayer__CastToParent(void* self) { return self; }
API void* ITransportLayer__DynamictCast(void* self, const char* toType, void** ex) {
    return guard(ex, [&]() -> void* {
        return std::string(toType) == "IGigETransportLayer" && as<TransportLayer>(self)->cls == kGigE ? self : nullptr;
    });
}
API void* IGigETransportLayer__CastToParent(void* self) { return self; }
API int32_t IGigETransportLayer_EnumerateAllDevices(void* self, void** list, uint64_t* count, void** ex) {
    return guard(ex, [&] { return enumerate(gige(self), list, count, nullptr, 0); });
}
API void IGigETransportLayer_ForceIp(void* self, const char* mac, const char* ip, const char* mask, const char* gateway, void** ex) {
    guard(ex, [&] {
        gige(self);
        setIp(needMac(mac), ip, mask, gateway);
    });
}
// Back to the persistent configuration (the table's, or the last one broadcast with persistent IP on).
API void IGigETransportLayer_RestartIpConfiguration(void* self, const char* mac, void** ex) {
    guard(ex, [&] {
        gige(self);
        SimCamera* c = needMac(mac);
        auto it = table().persistentIp.find(c);
        if (it != table().persistentIp.end()) setIp(c, it->second[0], it->second[1], it->second[2]);
    });
}
API BOOL IGigETransportLayer_AnnounceRemoteDevice(void* self, const char* ip, void* info, void** ex) {
    return guard(ex, [&]() -> BOOL {
        gige(self);
        for (SimCamera* c : table().listed)
            if (c->info.get("DeviceClass") == kGigE && c->info.get("IpAddress") == ip) return 0;
        DeviceInfo p;
        if (info) p.items = P(info)->items;
        p.set("DeviceClass", kGigE);
        p.set("IpAddress", ip);
        if (!p.has("FullName")) p.set("FullName", kGigE + "#" + ip);
        if (!p.has("FriendlyName")) p.set("FriendlyName", std::string("Remote camera (") + ip + ")");
        table().announced.insert(table().add(p.items));
        return 1;
    });
}
API BOOL IGigETransportLayer_RenounceRemoteDevice(void* self, const char* ip, void** ex) {
    return guard(ex, [&]() -> BOOL {
        gige(self);
        auto& l = table().listed;
        for (auto it = l.begin(); it != l.end(); ++it)
            if (table().announced.count(*it) && (*it)->info.get("IpAddress") == ip) {
                (*it)->present = false;
                table().announced.erase(*it);
                l.erase(it);
                return 1;
            }
        return 0;
    });
}
API BOOL IGigETransportLayer_BroadcastIpConfiguration(void* self, const char* mac, BOOL enablePersistentIp, BOOL enableDhcp,
                                                      const char* ip, const char* mask, const char* gateway, const char* userDefinedName, void** ex) {
    return guard(ex, [&]() -> BOOL {
        gige(self);
        SimCamera* c = byMac(mac);
        if (!c) return 0;
        setIp(c, ip, mask, gateway);
        Node* id = c->deviceMap->get("DeviceUserID"); // its hook sets the info's UserDefinedName
        std::lock_guard<std::recursive_mutex> l(c->deviceMap->lock);
        writeString(id, std::string(userDefinedName).substr(0, size_t(id->maxLength)));
        if (enablePersistentIp) table().persistentIp[c] = {ip, mask, gateway};
        return 1;
    });
}
API BOOL IGigETransportLayer_IssueActionCommand(void* self, uint32_t deviceKey, uint32_t groupKey, uint32_t groupMask, const char* broadcastAddress,
                                                uint32_t timeoutMs, uint32_t* pNumResults, CommandResult* results, void** ex) {
    return guard(ex, [&] { return issueAction(self, deviceKey, groupKey, groupMask, pNumResults, results); });
}
API BOOL IGigETransportLayer_IssueScheduledActionCommand(void* self, uint32_t deviceKey, uint32_t groupKey, uint32_t groupMask, uint64_t actionTimeNs,
                                                         const char* broadcastAddress, uint32_t timeoutMs, uint32_t* pNumResults, CommandResult* results, void** ex) {
    return guard(ex, [&] { return issueAction(self, deviceKey, groupKey, groupMask, pNumResults, results); });
}

// IInterface
API void IInterface_Open(void* self, void** ex) { guard(ex, [&] { as<Interface>(self)->open = true; }); }
API void IInterface_Close(void* self, void** ex) { guard(ex, [&] { as<Interface>(self)->open = false; }); }
API BOOL IInterface_IsOpen(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return as<Interface>(self)->open; }); }
API void* IInterface_GetInterfaceInfo(void* self, void** ex) { return guard(ex, [&]() -> void* { return static_cast<Object*>(as<Interface>(self)->info.get()); }); }
API void* IInterface_GetNodeMap(void* self, void** ex) {
    return guard(ex, [&]() -> void* {
        Interface* i = as<Interface>(self);
        if (!i->map) i->map = makeSmallNodeMap("Interface");
        return static_cast<Object*>(i->map.get());
    });
}
API void* IInterface__CastToParent(void* self) { return self; }

// IDeviceFactory (self: the TL factory, a transport layer or an interface)
API int32_t IDeviceFactory_EnumerateDevices_1(void* self, void** list, uint64_t* count, void** ex) {
    return guard(ex, [&] { return enumerate(self, list, count, nullptr, 0); });
}
API int32_t IDeviceFactory_EnumerateDevices_2(void* self, void** list, uint64_t* count, void* const* filter, int64_t filterCount, void** ex) {
    return guard(ex, [&] { return enumerate(self, list, count, filter, filterCount); });
}
API void* IDeviceFactory_CreateDevice_1(void* self, void* di, void** ex) {
    return guard(ex, [&] {
        if (!di) fail(InvalidArgumentException, "device info is NULL");
        return createDevice(self, di);
    });
}
API void* IDeviceFactory_CreateFirstDevice_1(void* self, void* di, void** ex) { return guard(ex, [&] { return createDevice(self, di); }); }
// The injected XML strings are accepted; the stand-in's node maps are built in code, not from XML.
API void* IDeviceFactory_CreateDevice_2(void* self, void* di, const char* const* xml, int64_t xmlCount, void** ex) { return IDeviceFactory_CreateDevice_1(self, di, ex); }
API void* IDeviceFactory_CreateFirstDevice_2(void* self, void* di, const char* const* xml, int64_t xmlCount, void** ex) { return IDeviceFactory_CreateFirstDevice_1(self, di, ex); }
API void* IDeviceFactory_CreateDevice_3(void* self, const char* fullName, void** ex) {
    return guard(ex, [&] {
        for (SimCamera* c : covered(self))
            if (c->present && c->info.get("FullName") == fullName) return newDevice(c);
        fail(RuntimeException, std::string("No device with full name ") + fullName);
    });
}
API void IDeviceFactory_DestroyDevice(void* self, void* device, void** ex) { guard(ex, [&] { destroyDevice(device); }); }
// Accessible unless the camera is gone or opened by another device object (mode is not examined).
API BOOL IDeviceFactory_IsDeviceAccessible(void* self, void* deviceInfo, int32_t mode, int32_t* accessibility, void** ex) {
    *accessibility = AccUnknown;
    return guard(ex, [&]() -> BOOL {
        *accessibility = AccNotReachable;
        for (SimCamera* c : covered(self))
            if (P(deviceInfo)->isSubsetOf(c->info)) {
                auto it = table().opener.find(c);
                *accessibility = !c->present ? AccNotReachable : it == table().opener.end() ? AccOk
                               : (it->second->mode & ModeExclusive) ? AccOpenedExclusively : AccOpened;
                break;
            }
        return *accessibility == AccOk;
    });
}

// IDevice / IPylonDevice
API void IDevice_Open(void* self, int32_t mode, void** ex) { guard(ex, [&] { openDevice(self, mode); }); }
API void IDevice_Close(void* self, void** ex) { guard(ex, [&] { closeDevice(self); }); }
API BOOL IDevice_IsOpen(void* self, void** ex) { return guard(ex, [&]() -> BOOL { return D(self)->open; }); }
API int32_t IDevice_AccessMode(void* self, void** ex) { return guard(ex, [&] { return (int32_t)D(self)->mode; }); }
API void* IDevice_GetDeviceInfo(void* self, void** ex) { return guard(ex, [&]() -> void* { return static_cast<Object*>(D(self)->info.get()); }); }
API uint32_t IPylonDevice_GetNumStreamGrabberChannels(void* self, void** ex) { return guard(ex, [&] { D(self); return 1u; }); }
API void* IPylonDevice_GetNodeMap(void* self, void** ex) { return guard(ex, [&]() -> void* { return static_cast<Object*>(D(self)->cam->deviceMap.get()); }); }
API void* IPylonDevice_GetTLNodeMap(void* self, void** ex) { return guard(ex, [&]() -> void* { return static_cast<Object*>(deviceTlMap(self)); }); }
API void* IPylonDevice__CastToParent(void* self) { return self; }
