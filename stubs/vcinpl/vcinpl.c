/*
 * Stand-in for the IXXAT VCI library (vcinpl.dll) and one IXXAT adapter, for running Program's IxxatDriver
 * outside Windows. It exports the functions src/IxxatNative.cs imports, with the same struct layouts:
 * one device with a non-empty object id, a controller that runs in standard (11-bit) mode, a channel that one
 * exclusive holder has open until it is closed, and a bus that loops every sent message back to the channel's
 * receive queue. An empty queue answers a non-zero (timeout) status.
 * Built with gcc into a shared library named vcinpl.dll beside the test assemblies.
 */
#include <stdint.h>
#include <string.h>
#include <pthread.h>

#define VCI_OK 0
#define VCI_E_FAIL 1
#define VCI_E_TIMEOUT 2
#define VCI_E_NO_MORE_ITEMS 3
#define VCI_E_ACCESSDENIED 4
#define OPMODE_STANDARD 0x01
#define QUEUE_SIZE 1024

typedef struct { uint8_t bytes[16]; } vci_guid;

typedef struct {
    vci_guid vci_object_id;
    vci_guid device_class;
    vci_guid unique_hardware_id;
    uint8_t rest[256];
} VCIDEVICEINFO; /* 304 bytes */

typedef struct {
    uint32_t time;
    uint32_t msg_id;
    uint8_t dlc;
    uint8_t data[8];
} CANMSG;

static const vci_guid device_id = { { 0x49, 0x58, 0x58, 0x41, 0x54, 0x2d, 0x53, 0x54, 0x41, 0x4e, 0x44, 0x2d, 0x49, 0x4e, 0x00, 0x01 } };
static int enum_position, device, control, channel;
static int control_started, channel_active, channel_held;
static CANMSG queue[QUEUE_SIZE];
static int queue_head, queue_count;
static uint32_t clock_ticks;
static pthread_mutex_t queue_lock = PTHREAD_MUTEX_INITIALIZER;

int vciInitialize(void) { return VCI_OK; }

int vciEnumDeviceOpen(void **handle)
{
    enum_position = 0;
    *handle = &enum_position;
    return VCI_OK;
}

int vciEnumDeviceClose(void *handle) { return handle == &enum_position ? VCI_OK : VCI_E_FAIL; }

int vciEnumDeviceNext(void *handle, VCIDEVICEINFO *info)
{
    if (handle != &enum_position || enum_position > 0) return VCI_E_NO_MORE_ITEMS;
    enum_position++;
    memset(info, 0, sizeof *info);
    info->vci_object_id = device_id;
    info->device_class = device_id;
    info->device_class.bytes[15] = 0x10;
    return VCI_OK;
}

int vciDeviceOpen(const vci_guid *id, void **device_handle)
{
    if (memcmp(id, &device_id, sizeof device_id) != 0) return VCI_E_FAIL;
    *device_handle = &device;
    return VCI_OK;
}

int vciDeviceClose(void *device_handle) { return device_handle == &device ? VCI_OK : VCI_E_FAIL; }

int canControlOpen(void *device_handle, int channel_index, void **control_handle)
{
    if (device_handle != &device || channel_index != 0) return VCI_E_FAIL;
    *control_handle = &control;
    return VCI_OK;
}

int canControlInitialize(void *control_handle, int mode, uint8_t btr0, uint8_t btr1)
{
    return control_handle == &control && (mode & OPMODE_STANDARD) ? VCI_OK : VCI_E_FAIL;
}

int canControlClose(void *control_handle)
{
    if (control_handle != &control) return VCI_E_FAIL;
    control_started = 0;
    return VCI_OK;
}

int canControlStart(void *control_handle, int start)
{
    if (control_handle != &control) return VCI_E_FAIL;
    control_started = start;
    return VCI_OK;
}

int canChannelOpen(void *device_handle, int channel_index, int exclusive, void **channel_handle)
{
    if (device_handle != &device || channel_index != 0) return VCI_E_FAIL;
    if (channel_held) return VCI_E_ACCESSDENIED;
    channel_held = exclusive;
    *channel_handle = &channel;
    return VCI_OK;
}

int canChannelClose(void *channel_handle)
{
    if (channel_handle != &channel) return VCI_E_FAIL;
    channel_held = channel_active = 0;
    return VCI_OK;
}

int canChannelInitialize(void *channel_handle, uint16_t rx_size, uint16_t rx_threshold, uint16_t tx_size, uint16_t tx_threshold)
{
    if (channel_handle != &channel) return VCI_E_FAIL;
    pthread_mutex_lock(&queue_lock);
    queue_head = queue_count = 0;
    pthread_mutex_unlock(&queue_lock);
    return VCI_OK;
}

int canChannelActivate(void *channel_handle, int enable)
{
    if (channel_handle != &channel) return VCI_E_FAIL;
    channel_active = enable;
    return VCI_OK;
}

int canChannelReadMessage(void *channel_handle, int timeout, CANMSG *message)
{
    int result = VCI_E_TIMEOUT;
    if (channel_handle != &channel || !channel_active) return VCI_E_FAIL;
    pthread_mutex_lock(&queue_lock);
    if (queue_count > 0) {
        *message = queue[queue_head];
        queue_head = (queue_head + 1) % QUEUE_SIZE;
        queue_count--;
        result = VCI_OK;
    }
    pthread_mutex_unlock(&queue_lock);
    return result;
}

int canChannelSendMessage(void *channel_handle, int timeout, const CANMSG *message)
{
    int result = VCI_E_FAIL;
    if (channel_handle != &channel || !channel_active || !control_started) return VCI_E_FAIL;
    pthread_mutex_lock(&queue_lock);
    if (queue_count < QUEUE_SIZE) {
        CANMSG *slot = &queue[(queue_head + queue_count) % QUEUE_SIZE];
        *slot = *message;
        slot->time = ++clock_ticks;
        queue_count++;
        result = VCI_OK;
    }
    pthread_mutex_unlock(&queue_lock);
    return result;
}
