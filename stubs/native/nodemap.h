// Stand-in for the native camera runtime, which cannot be had here.
// Node-map engine internals shared by nodemap.cpp (engine and node exports) and nodes.cpp
// (the device and small maps, feature persistence, the node map factory).
#pragma once
#include "common.h"

// Every node made by NodeMap::add is a NodeEx.
struct NodeEx : Node {
    int visibility = 0;                     // Enums.Visibility
    int64_t address = 0;                    // registers
    std::vector<Node*> selected, selecting; // selector links (ISelector)
    Node* connected = nullptr;              // port node: the port it forwards to after INodeMap_Connect
};
NodeEx* ext(Node* n);
void* handle(Node* n);                      // the Object* handle handed to C#

bool readableNow(Node* n);
bool writableNow(Node* n);
void checkReadable(Node* n);                // AccessException unless RO/RW
void checkWritable(Node* n);                // AccessException unless WO/RW
void notify(Node* n);                       // runs n's onChange hooks (actions, dependents, callbacks)

// Value writes: range/entry checks and notification, no access check (the exports add it).
void writeInt(Node* n, int64_t v);          // OutOfRangeException outside min/max or off the increment
void writeFloat(Node* n, double v);
void writeEnum(Node* n, int64_t v);         // InvalidArgumentException for a value without entry
void writeBool(Node* n, bool v);
void writeString(Node* n, const std::string& v);
void execute(Node* n);                      // commands: IsDone false while the action runs
std::string valueToString(Node* n);
void valueFromString(Node* n, const std::string& s);
Node* entryOf(Node* en, int64_t v);         // nullptr when missing
Node* entryByName(Node* en, const std::string& symbolic);

// Makes `selector` select `feature`; with perEntry the feature keeps one value per selector entry.
void select(Node* selector, Node* feature, bool perEntry);
// Adds a category (RO) listing the named features that exist.
Node* addCategory(NodeMap& m, const std::string& name, const std::vector<std::string>& features);
