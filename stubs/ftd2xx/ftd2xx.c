/*
 * Stand-in for FTDI's D2XX driver (libftd2xx.so) and the hardware behind it: one FT2232 adapter
 * that carries a TDA5230 receiver board, and a PMA5110 keyfob whose telegrams come from a script.
 * It holds only the functions that src/UsbCommunication/FTD2XXNative.cs declares.
 *
 * Environment, read at every FT_CreateDeviceInfoList:
 *   FTD2XX_STUB_BOARD   "TDA5230 USB Module" (default), "DAS JTAG over USB Uwlink", any other
 *                       description, or "none" for no adapter
 *   FTD2XX_STUB_SERIAL  serial number without the port letter (empty: the serials "A" and "B")
 *   FTD2XX_STUB_PORTS   the ports listed, "AB" (default), "A" or "B"
 *   FTD2XX_STUB_ADAPTERS "2" lists a second adapter like the first, 0x10 further on in location;
 *                       its ports open and take writes, but no board answers on them
 * and once port B's event notification is set:
 *   FTD2XX_STUB_SCRIPT  a text file played a line every 300 ms: "fob <up to 16 hex bytes>",
 *                       "key <16 hex bytes>", "nokey"; blank lines and lines starting with # are
 *                       skipped
 *
 * Build: gcc -shared -fPIC -o libftd2xx.so ftd2xx.c -lpthread -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef uint32_t FT_STATUS;

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define FT_DEVICE_NOT_OPENED 3
#define FT_INVALID_PARAMETER 6

#define STUB_VERSION 0x00010203 /* 1.2.3 */
#define LOCATION_ID 0x211
#define REPLY_DELAY 0.03        /* seconds, as over the serial link */
#define LINE_INTERVAL 0.3
#define STATUS_BIT 0x01         /* set in register 0x04 by a telegram */

typedef struct
{
    DWORD Flags;
    DWORD Type;
    DWORD ID;
    DWORD LocId;
    char SerialNumber[16];
    char Description[64];
    void *ftHandle;
} FT_DEVICE_LIST_INFO_NODE;

typedef struct
{
    int open;
    unsigned char rx[8192];
    int rxLength;
} Port;

enum { MODULE, UWLINK, OTHER, NONE };

static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;
static Port ports[4];  /* A and B of the first adapter, then of the second */
static int board = MODULE;
static char description[48] = "TDA5230 USB Module";
static char serial[15] = "FTSTUB01";
static char listed[3] = "AB";
static int adapters = 1;
static int configured;

/* the receiver */
static unsigned char registers[256];
static unsigned char fifo[16];
static int fifoBits;
static int fifoPosition;

/* MPSSE on port A: the low GPIO byte and the SPI bytes sent since the chip select fell */
static unsigned char gpio = 0x18;
static unsigned char frame[16];
static int frameLength;

/* port B: replies on their way, the event to set and the keyfob's script */
static unsigned char pending[64];
static int pendingLength;
static double pendingDue;
static void *event;
static FILE *script;
static double nextLine;
static pthread_t workerThread;
static int workerRunning;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void configure(void)
{
    const char *value = getenv("FTD2XX_STUB_BOARD");
    snprintf(description, sizeof description, "%s", value != NULL && *value != 0 ? value : "TDA5230 USB Module");
    board = strcmp(description, "none") == 0 ? NONE
        : strcmp(description, "TDA5230 USB Module") == 0 ? MODULE
        : strcmp(description, "DAS JTAG over USB Uwlink") == 0 ? UWLINK : OTHER;
    value = getenv("FTD2XX_STUB_SERIAL");
    snprintf(serial, sizeof serial, "%s", value != NULL ? value : "FTSTUB01");
    value = getenv("FTD2XX_STUB_PORTS");
    snprintf(listed, sizeof listed, "%s", value != NULL && *value != 0 ? value : "AB");
    value = getenv("FTD2XX_STUB_ADAPTERS");
    adapters = value != NULL && strcmp(value, "2") == 0 ? 2 : 1;
    configured = 1;
}

/* the i-th port listed, as an index into ports: A of an adapter is even, B odd */
static int listed_port(int i)
{
    return i / strlen(listed) * 2 + (listed[i % strlen(listed)] == 'B');
}

static DWORD location(int index)
{
    return LOCATION_ID + index / 2 * 0x10 + index % 2;
}

/* the port a handle stands for, or NULL */
static Port *port_of(void *handle)
{
    if (handle >= (void *)&ports[0] && handle < (void *)&ports[4] && ((Port *)handle)->open)
    {
        return handle;
    }
    return NULL;
}

static void enqueue(Port *port, const unsigned char *data, int length)
{
    if (port->rxLength + length <= (int)sizeof port->rx)
    {
        memcpy(port->rx + port->rxLength, data, length);
        port->rxLength += length;
    }
}

static void reset_receiver(void)
{
    memset(registers, 0, sizeof registers);
    memset(fifo, 0, sizeof fifo);
    fifoBits = 0;
    fifoPosition = 0;
}

static unsigned char read_register(int address)
{
    unsigned char value = registers[address & 0xFF];
    if ((address & 0xFF) == 0x04)
    {
        registers[0x04] = 0; /* the interrupt status clears when read */
    }
    return value;
}

/* four FIFO bytes and the number of valid bits among them */
static void read_fifo(unsigned char out[5])
{
    int bits = fifoBits - fifoPosition * 8;
    for (int i = 0; i < 4; i++)
    {
        out[i] = fifoPosition + i < 16 ? fifo[fifoPosition + i] : 0;
    }
    out[4] = bits < 0 ? 0 : bits > 32 ? 32 : bits;
    fifoPosition += 4;
}

static void reply(const unsigned char *data, int length)
{
    if (pendingLength == 0)
    {
        pendingDue = now() + REPLY_DELAY;
    }
    if (pendingLength + length <= (int)sizeof pending)
    {
        memcpy(pending + pendingLength, data, length);
        pendingLength += length;
    }
}

/* "TDA5230 USB Module": port A carries MPSSE commands to the receiver's SPI */
static void set_gpio(unsigned char value)
{
    if (!(gpio & 0x10) && (value & 0x10))
    {
        reset_receiver();
    }
    if ((gpio & 0x08) && !(value & 0x08))
    {
        frameLength = 0;
    }
    if (!(gpio & 0x08) && (value & 0x08) && frameLength >= 3 && frame[0] == 0x02)
    {
        registers[frame[1]] = frame[2];
    }
    gpio = value;
}

static void clock_in(int length)
{
    unsigned char data[5] = { 0 };
    if (frameLength >= 2 && frame[0] == 0x03)
    {
        data[0] = read_register(frame[1]);
    }
    else if (frameLength >= 1 && frame[0] == 0x04)
    {
        read_fifo(data);
    }
    for (int i = 0; i < length; i++)
    {
        enqueue(&ports[0], i < 5 ? &data[i] : &data[4], 1);
    }
}

static void mpsse(const unsigned char *data, int length)
{
    int i = 0;
    while (i + 2 < length)
    {
        int count = (data[i + 1] | data[i + 2] << 8) + 1;
        switch (data[i])
        {
            case 0x80:
                set_gpio(data[i + 1]);
                i += 3;
                break;
            case 0x82:
            case 0x86:
                i += 3;
                break;
            case 0x11:
                for (i += 3; count > 0 && i < length; count--, i++)
                {
                    if (!(gpio & 0x08) && frameLength < (int)sizeof frame)
                    {
                        frame[frameLength++] = data[i];
                    }
                }
                break;
            case 0x20:
                clock_in(count);
                i += 3;
                break;
            default:
                i++;
                break;
        }
    }
}

/* "DAS JTAG over USB Uwlink": port B carries framed commands, each answered by a frame */
static void uwlink(const unsigned char *data, int length)
{
    int i = 0;
    while (i < length)
    {
        unsigned char answer[7] = { data[i], 1, 0 };
        switch (data[i])
        {
            case 0xD1:
                if (i + 1 >= length) return;
                answer[2] = read_register(data[i + 1]);
                reply(answer, 3);
                i += 2;
                break;
            case 0xD2:
                if (i + 2 >= length) return;
                registers[data[i + 1]] = data[i + 2];
                reply(answer, 3);
                i += 3;
                break;
            case 0xD3:
                reset_receiver();
                reply(answer, 3);
                i += 1;
                break;
            case 0xD4:
                answer[1] = 5;
                read_fifo(answer + 2);
                reply(answer, 7);
                i += 1;
                break;
            case 0xD6:
                if (i + 1 >= length || i + 2 + 2 * data[i + 1] > length) return;
                for (int k = 0; k < data[i + 1]; k++)
                {
                    registers[data[i + 2 + 2 * k]] = data[i + 3 + 2 * k];
                }
                reply(answer, 3);
                i += 2 + 2 * data[i + 1];
                break;
            default:
                i++;
                break;
        }
    }
}

static int parse_hex(const char *text, unsigned char *out, int max)
{
    int count = 0;
    char *end;
    while (count < max)
    {
        long value = strtol(text, &end, 16);
        if (end == text)
        {
            break;
        }
        out[count++] = (unsigned char)value;
        text = end;
    }
    return count;
}

/* plays the script's next line; returns whether bytes went into port B's queue */
static int play_line(void)
{
    char line[256];
    unsigned char bytes[20] = { 0 };
    while (fgets(line, sizeof line, script) != NULL)
    {
        if (line[strspn(line, " \t\r\n")] == 0 || line[0] == '#')
        {
            continue;
        }
        if (strncmp(line, "fob", 3) == 0)
        {
            memset(fifo, 0, sizeof fifo);
            fifoBits = parse_hex(line + 3, fifo, 16) * 8;
            fifoPosition = 0;
            registers[0x04] |= STATUS_BIT;
            if (board != UWLINK)
            {
                enqueue(&ports[1], bytes, 1);
                return 1;
            }
            bytes[0] = 0xD5;
            bytes[1] = 18;
            bytes[2] = read_register(0x04);
            bytes[3] = fifoBits;
            memcpy(bytes + 4, fifo, 16);
            fifoPosition = 16; /* the board has read the FIFO */
            enqueue(&ports[1], bytes, 20);
            return 1;
        }
        if (strncmp(line, "key", 3) == 0 && board == UWLINK)
        {
            bytes[0] = 0xD7;
            bytes[1] = 16;
            parse_hex(line + 3, bytes + 2, 16);
            enqueue(&ports[1], bytes, 18);
            return 1;
        }
        if (strncmp(line, "nokey", 5) == 0 && board == UWLINK)
        {
            bytes[0] = 0xD8;
            enqueue(&ports[1], bytes, 1);
            return 1;
        }
        return 0;
    }
    fclose(script);
    script = NULL;
    return 0;
}

/*
 * Mono's embedding API, looked up once when the worker starts, so that setting an event takes no
 * loader lock (dlclose holds it while it waits for the worker).
 */
static void *(*root_domain)(void);
static void *(*attach)(void *);
static void (*detach)(void *);
static void *(*corlib)(void);
static void *(*class_from_name)(void *, const char *, const char *);
static void *(*method_from_name)(void *, const char *, int);
static void *(*invoke)(void *, void *, void **, void **);

static void find_mono(void)
{
    root_domain = dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    attach = dlsym(RTLD_DEFAULT, "mono_thread_attach");
    detach = dlsym(RTLD_DEFAULT, "mono_thread_detach");
    corlib = dlsym(RTLD_DEFAULT, "mono_get_corlib");
    class_from_name = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    method_from_name = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
}

/*
 * Sets the event handed to FT_SetEventNotification. Under Mono it is a Mono wait handle, set by
 * calling System.Threading.NativeEventCalls.SetEvent_internal through Mono's embedding API. It runs
 * on a thread of its own that ends after the call, so no thread of the stand-in stays known to Mono
 * (Mono would wait for it when it collects garbage or shuts down).
 */
static void *set_event(void *handle)
{
    if (root_domain == NULL || attach == NULL || detach == NULL || corlib == NULL || class_from_name == NULL
        || method_from_name == NULL || invoke == NULL)
    {
        return NULL;
    }
    void *thread = attach(root_domain());
    void *method = method_from_name(class_from_name(corlib(), "System.Threading", "NativeEventCalls"), "SetEvent_internal", 1);
    void *args[1] = { &handle };
    if (method != NULL)
    {
        invoke(method, NULL, args, NULL);
    }
    detach(thread);
    return NULL;
}

/* the stand-in's own thread, while port B is open: delivers port B's replies and plays the script */
static void *worker(void *argument)
{
    (void)argument;
    find_mono();
    for (;;)
    {
        usleep(2000);
        pthread_mutex_lock(&mutex);
        if (!workerRunning)
        {
            pthread_mutex_unlock(&mutex);
            break;
        }
        int received = 0;
        if (pendingLength > 0 && now() >= pendingDue)
        {
            enqueue(&ports[1], pending, pendingLength);
            pendingLength = 0;
            received = 1;
        }
        if (script != NULL && now() >= nextLine)
        {
            received |= play_line();
            nextLine = now() + LINE_INTERVAL;
        }
        void *handle = event;
        pthread_mutex_unlock(&mutex);
        pthread_t thread;
        if (received && handle != NULL && pthread_create(&thread, NULL, set_event, handle) == 0)
        {
            pthread_join(thread, NULL);
        }
    }
    return NULL;
}

/* ends the worker and waits for it, when port B closes and when the library is unloaded */
static void stop_worker(void)
{
    pthread_mutex_lock(&mutex);
    int running = workerRunning;
    pthread_t thread = workerThread;
    workerRunning = 0;
    event = NULL;
    pthread_mutex_unlock(&mutex);
    if (running)
    {
        pthread_join(thread, NULL);
    }
}

__attribute__((destructor)) static void unload(void)
{
    stop_worker();
}

FT_STATUS FT_CreateDeviceInfoList(DWORD *numDevs)
{
    pthread_mutex_lock(&mutex);
    configure();
    *numDevs = board == NONE ? 0 : adapters * strlen(listed);
    pthread_mutex_unlock(&mutex);
    return FT_OK;
}

FT_STATUS FT_GetDeviceInfoList(FT_DEVICE_LIST_INFO_NODE *dest, DWORD *numDevs)
{
    pthread_mutex_lock(&mutex);
    DWORD count = 0;
    for (int i = 0; board != NONE && i < adapters * (int)strlen(listed) && count < *numDevs; i++)
    {
        int index = listed_port(i);
        FT_DEVICE_LIST_INFO_NODE *node = &dest[count++];
        memset(node, 0, sizeof *node);
        node->Flags = ports[index].open ? 1 : 0;
        node->Type = 4;
        node->ID = 0x04036010;
        node->LocId = location(index);
        snprintf(node->SerialNumber, sizeof node->SerialNumber, "%s%c", serial, 'A' + index % 2);
        snprintf(node->Description, sizeof node->Description, "%s %c", description, 'A' + index % 2);
        node->ftHandle = ports[index].open ? &ports[index] : NULL;
    }
    *numDevs = count;
    pthread_mutex_unlock(&mutex);
    return FT_OK;
}

FT_STATUS FT_OpenEx(void *arg, DWORD flags, void **handle)
{
    FT_STATUS status = FT_DEVICE_NOT_FOUND;
    pthread_mutex_lock(&mutex);
    if (!configured)
    {
        configure();
    }
    /* by serial number the first adapter listed with it is meant, by location (4) the one there */
    for (int i = 0; board != NONE && i < adapters * (int)strlen(listed) && status == FT_DEVICE_NOT_FOUND; i++)
    {
        int index = listed_port(i);
        char name[16];
        snprintf(name, sizeof name, "%s%c", serial, 'A' + index % 2);
        if ((flags == 1 && strcmp(name, (const char *)arg) == 0) || (flags == 4 && (uintptr_t)arg == location(index)))
        {
            status = ports[index].open ? FT_DEVICE_NOT_OPENED : FT_OK;
            if (status == FT_OK)
            {
                ports[index].open = 1;
                ports[index].rxLength = 0;
                *handle = &ports[index];
            }
        }
    }
    pthread_mutex_unlock(&mutex);
    return status;
}

FT_STATUS FT_Close(void *handle)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    if (port == &ports[1])
    {
        pendingLength = 0;
        if (script != NULL)
        {
            fclose(script);
            script = NULL;
        }
    }
    if (port != NULL)
    {
        port->open = 0;
        port->rxLength = 0;
    }
    pthread_mutex_unlock(&mutex);
    if (port == &ports[1])
    {
        stop_worker();
    }
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

/* the calls that only configure a port */
static FT_STATUS check(void *handle)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    pthread_mutex_unlock(&mutex);
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS FT_ResetDevice(void *handle) { return check(handle); }
FT_STATUS FT_SetBitMode(void *handle, unsigned char mask, unsigned char mode) { return check(handle); }
FT_STATUS FT_SetBaudRate(void *handle, DWORD baudRate) { return check(handle); }
FT_STATUS FT_SetDataCharacteristics(void *handle, unsigned char wordLength, unsigned char stopBits, unsigned char parity) { return check(handle); }
FT_STATUS FT_SetFlowControl(void *handle, unsigned short flowControl, unsigned char xon, unsigned char xoff) { return check(handle); }
FT_STATUS FT_SetLatencyTimer(void *handle, unsigned char latency) { return check(handle); }
FT_STATUS FT_SetTimeouts(void *handle, DWORD readTimeout, DWORD writeTimeout) { return check(handle); }

FT_STATUS FT_Purge(void *handle, DWORD mask)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    if (port != NULL && (mask & 1))
    {
        port->rxLength = 0;
    }
    pthread_mutex_unlock(&mutex);
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS FT_SetEventNotification(void *handle, DWORD mask, void *eventHandle)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    if (port == &ports[1])
    {
        const char *path = getenv("FTD2XX_STUB_SCRIPT");
        event = eventHandle;
        if (script != NULL)
        {
            fclose(script);
        }
        script = path != NULL && *path != 0 ? fopen(path, "r") : NULL;
        nextLine = now() + LINE_INTERVAL;
        if (!workerRunning && pthread_create(&workerThread, NULL, worker, NULL) == 0)
        {
            workerRunning = 1;
        }
    }
    pthread_mutex_unlock(&mutex);
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS FT_GetStatus(void *handle, DWORD *rxBytes, DWORD *txBytes, DWORD *eventStatus)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    *rxBytes = port != NULL ? port->rxLength : 0;
    *txBytes = 0;
    *eventStatus = 0;
    pthread_mutex_unlock(&mutex);
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS FT_Read(void *handle, void *buffer, DWORD toRead, DWORD *read)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    DWORD count = 0;
    if (port != NULL)
    {
        count = toRead < (DWORD)port->rxLength ? toRead : (DWORD)port->rxLength;
        memcpy(buffer, port->rx, count);
        memmove(port->rx, port->rx + count, port->rxLength - count);
        port->rxLength -= count;
    }
    *read = count;
    pthread_mutex_unlock(&mutex);
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS FT_Write(void *handle, void *buffer, DWORD toWrite, DWORD *written)
{
    pthread_mutex_lock(&mutex);
    Port *port = port_of(handle);
    if (port == &ports[0] && board == MODULE)
    {
        mpsse(buffer, toWrite);
    }
    else if (port == &ports[1] && board == UWLINK)
    {
        uwlink(buffer, toWrite);
    }
    *written = port != NULL ? toWrite : 0;
    pthread_mutex_unlock(&mutex);
    return port != NULL ? FT_OK : FT_INVALID_HANDLE;
}

FT_STATUS FT_GetLibraryVersion(DWORD *version)
{
    *version = STUB_VERSION;
    return FT_OK;
}

FT_STATUS FT_GetDriverVersion(void *handle, DWORD *version)
{
    *version = STUB_VERSION;
    return check(handle);
}
