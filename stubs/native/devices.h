// Stand-in for the native camera runtime, which cannot be had here.
// Device objects (IPylonDevice handles) over the simulated cameras of devices.cpp, for the other files.
#pragma once
#include "common.h"

struct SimDevice : Object {
    SimCamera* cam = nullptr;
    std::unique_ptr<DeviceInfo> info;  // borrowed by IDevice_GetDeviceInfo; copy of the camera's info at creation
    std::unique_ptr<NodeMap> tlMap;    // IPylonDevice_GetTLNodeMap ("TL"), made on first use
    bool open = false;
    int mode = 0;                      // AccessModeSet given to Open
};
SimCamera* deviceCamera(void* device);        // fails (DynamicCastException) for a non-device handle
NodeMap* deviceTlMap(void* device);
void openDevice(void* device, int accessModeSet); // IDevice_Open
void closeDevice(void* device);                   // IDevice_Close
void destroyDevice(void* device);                 // closes and deletes (IDeviceFactory_DestroyDevice)
