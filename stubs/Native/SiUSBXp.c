/*
 * Stand-in for the USBXpress driver SiUSBXp.dll and the DiSco devices on it, for Linux, with only
 * the exports that DiScoDriverInformation binds. The attached devices come from the environment
 * variable SIUSBXP_DEVICES: entries separated by ';', each a product string, the 16 GUID bytes in
 * hex and the 5 firmware bytes, e.g. "dsco2,00112233445566778899aabbccddeeff,2.5.14.3.21". An entry
 * with a product string alone is a busy device, which does not open.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SI_SUCCESS 0x00
#define SI_DEVICE_BUSY 0x01
#define SI_DEVICE_NOT_FOUND 0xFF
#define MAX_DEVICES 16
#define PRODUCT_STRING_SIZE 256 /* the longest product string the driver gives, with its ending zero */

typedef struct
{
    char product[PRODUCT_STRING_SIZE];
    int busy;
    uint8_t guid[16];
    uint8_t firmware[5];
} Device;

/* What the last command written to each device queued for reading. */
static uint8_t answers[MAX_DEVICES][32];
static int answerLengths[MAX_DEVICES];
static int answerPositions[MAX_DEVICES];

/* Reads the attached devices from SIUSBXP_DEVICES anew on each call. */
static uint32_t ReadDevices(Device *devices)
{
    const char *text = getenv("SIUSBXP_DEVICES");
    uint32_t count = 0;
    while (text != NULL && *text != 0 && count < MAX_DEVICES)
    {
        char entry[256];
        const char *end = strchr(text, ';');
        size_t length = end != NULL ? (size_t) (end - text) : strlen(text);
        if (length >= sizeof(entry))
            length = sizeof(entry) - 1;
        memcpy(entry, text, length);
        entry[length] = 0;
        text = end != NULL ? end + 1 : NULL;
        if (length == 0)
            continue;

        Device *device = &devices[count++];
        memset(device, 0, sizeof(*device));
        char *guid = strchr(entry, ',');
        device->busy = guid == NULL;
        if (guid != NULL)
        {
            *guid++ = 0;
            char *firmware = strchr(guid, ',');
            if (firmware != NULL)
                *firmware++ = 0;
            for (int i = 0; i < 16 && sscanf(guid + 2 * i, "%2hhx", &device->guid[i]) == 1; i++)
                ;
            if (firmware != NULL)
                sscanf(firmware, "%hhu.%hhu.%hhu.%hhu.%hhu", &device->firmware[0], &device->firmware[1],
                       &device->firmware[2], &device->firmware[3], &device->firmware[4]);
        }
        snprintf(device->product, sizeof(device->product), "%s", entry);
    }
    return count;
}

/* The stand-in's own version, 1.0.0.1. */
int32_t SI_GetDriverVersion(uint32_t *hv, uint32_t *lv)
{
    *hv = 0x00010000;
    *lv = 0x00000001;
    return SI_SUCCESS;
}

int32_t SI_GetDLLVersion(uint32_t *hv, uint32_t *lv)
{
    return SI_GetDriverVersion(hv, lv);
}

int32_t SI_GetNumDevices(uint32_t *count)
{
    Device devices[MAX_DEVICES];
    *count = ReadDevices(devices);
    return *count == 0 ? SI_DEVICE_NOT_FOUND : SI_SUCCESS;
}

int32_t SI_GetProductString(uint32_t number, char *buffer, uint32_t option)
{
    Device devices[MAX_DEVICES];
    if (number >= ReadDevices(devices))
        return SI_DEVICE_NOT_FOUND;
    strcpy(buffer, devices[number].product);
    return SI_SUCCESS;
}

/* The handle is the device's number plus one. */
int32_t SI_Open(uint32_t number, uint32_t *handle)
{
    Device devices[MAX_DEVICES];
    if (number >= ReadDevices(devices))
        return SI_DEVICE_NOT_FOUND;
    if (devices[number].busy)
        return SI_DEVICE_BUSY;
    answerLengths[number] = 0;
    answerPositions[number] = 0;
    *handle = number + 1;
    return SI_SUCCESS;
}

int32_t SI_Close(uint32_t handle)
{
    return handle >= 1 && handle <= MAX_DEVICES ? SI_SUCCESS : SI_DEVICE_NOT_FOUND;
}

/* Command 0x25 queues the GUID and a second block of 16 bytes; command 0x0A the 5 firmware bytes. */
int32_t SI_Write(uint32_t handle, const uint8_t *buffer, int32_t count, int32_t *written, int32_t overlapped)
{
    Device devices[MAX_DEVICES];
    uint32_t number = handle - 1;
    if (handle == 0 || number >= ReadDevices(devices) || count < 1)
        return SI_DEVICE_NOT_FOUND;
    answerLengths[number] = 0;
    answerPositions[number] = 0;
    if (buffer[0] == 0x25)
    {
        memcpy(answers[number], devices[number].guid, 16);
        memset(answers[number] + 16, 0, 16);
        answerLengths[number] = 32;
    }
    else if (buffer[0] == 0x0A)
    {
        memcpy(answers[number], devices[number].firmware, 5);
        answerLengths[number] = 5;
    }
    *written = count;
    return SI_SUCCESS;
}

int32_t SI_Read(uint32_t handle, uint8_t *buffer, int32_t count, int32_t *read, int32_t overlapped)
{
    uint32_t number = handle - 1;
    if (handle == 0 || number >= MAX_DEVICES)
        return SI_DEVICE_NOT_FOUND;
    int left = answerLengths[number] - answerPositions[number];
    *read = count < left ? count : left;
    memcpy(buffer, answers[number] + answerPositions[number], *read);
    answerPositions[number] += *read;
    return SI_SUCCESS;
}
