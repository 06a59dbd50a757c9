/*
	Stand-in for the Xeneth SDK and its cameras, not the SDK.

	Built into Xeneth64.dll.so, it serves the entry points that src/ declares in
	DllImports, so that XCamera and XCameraDiscovery can run where neither the SDK
	nor a camera can be had. It simulates two cameras (cam://0 and cam://1) whose
	sensor makes frames at its frame rate while capturing, each pixel computed from
	its position and the frame number, and answers every call from its own state.
*/
#define _GNU_SOURCE
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { Ok = 0, NoInit = 10001, OutOfRange = 10004, NotSupported, NotFound, FilterDone, NoFrame, SaveError,
	Mismatched, InvalidHandle = 10012, NoConversion = 10015, FilterSkipFrame };
enum { Init = 0, Close = 1, Frame = 2, Serialise = 100, Deserialise = 101 };
enum { Number = 0x001, Blob = 0x008, String = 0x010, Readable = 0x100, Writeable = 0x200 };
enum { Width, Height, OffsetX, OffsetY, FrameRate, IntegrationTime, SerialNumber, UserData, PropCount };

typedef int (*XStatusCallback)(void *user, int message, unsigned progress, unsigned total);
typedef int (*XImageFilter)(void *camera, void *parameter, int message, void *messageParameter);

/* The simulated cameras: sensor, bit depth and how discovery sees them. */
static const struct Camera {
	const char *url, *name, *transport, *address;
	unsigned flag, width, height, bits, serial, pid;
} cameras[] = {
	{ "cam://0", "Simulated camera 0", "USB", "usb:1", 0x20, 640, 512, 14, 1001, 0xF0A0 },
	{ "cam://1", "Simulated camera 1", "GigEVision", "127.0.0.1", 0x8, 320, 256, 12, 1002, 0xF0A1 },
};
#define CAMERAS (sizeof cameras / sizeof cameras[0])

static const struct Property {
	const char *name, *category, *unit;
	unsigned type;
	double low, high, initial;
	int whole;
} properties[PropCount] = {
	{ "Width", "Region of interest", "px", Number | Readable | Writeable, 1, 0, 0, 1 },
	{ "Height", "Region of interest", "px", Number | Readable | Writeable, 1, 0, 0, 1 },
	{ "OffsetX", "Region of interest", "px", Number | Readable | Writeable, 0, 0, 0, 1 },
	{ "OffsetY", "Region of interest", "px", Number | Readable | Writeable, 0, 0, 0, 1 },
	{ "FrameRate", "Acquisition", "Hz", Number | Readable | Writeable, 1, 200, 50, 0 },
	{ "IntegrationTime", "Acquisition", "us", Number | Readable | Writeable, 1, 10000, 1000, 0 },
	{ "SerialNumber", "Device", "", String | Readable, 0, 0, 0, 0 },
	{ "UserData", "Device", "", Blob | Readable | Writeable, 0, 0, 0, 0 },
};

typedef struct Values {
	double number[SerialNumber];
	char blob[256];
} Values;

typedef struct Parameter {
	char name[64], value[256];
} Parameter;

/* An image filter of the caller's (callback set), or the built-in thermography filter (no callback). */
typedef struct Filter {
	unsigned id;
	int priority, parameterCount;
	XImageFilter callback;
	void *parameter;
	Parameter parameters[16];
} Filter;

typedef struct Session {
	unsigned handle;
	const struct Camera *camera;
	Values current, pending;
	int queued, capturing, colourMode, filterCount, calibrationCount;
	double start;
	long long base, read;
	uint16_t *last;
	unsigned lastWidth, lastHeight;
	char profile[512];
	Filter *filters[16];
	double calibrationAdu[256], calibrationKelvin[256];
} Session;

static Session *sessions[64];
static unsigned nextHandle = 1, nextFilterId = 1, discoveryCache;
static int enumerationTimeout = 1000;

/* #region Helpers */
static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static Session *find(unsigned handle)
{
	for (size_t i = 0; handle && i < sizeof sessions / sizeof sessions[0]; i++)
		if (sessions[i] && sessions[i]->handle == handle)
			return sessions[i];
	return NULL;
}

static void put(char *destination, long maximumLength, const char *text)
{
	if (destination && maximumLength > 0)
		snprintf(destination, maximumLength, "%s", text);
}

static unsigned maxValue(const Session *s) { return (1u << s->camera->bits) - 1; }
static unsigned roi(const Session *s, int p) { return (unsigned)s->current.number[p]; }

/* Frames the sensor has made since capture started. */
static long long made(const Session *s)
{
	return s->base + (long long)((now() - s->start) * s->current.number[FrameRate]);
}

static unsigned gray8(const Session *s, unsigned v)
{
	return v >= maxValue(s) ? 255 : v * 255 / maxValue(s);
}
static void removeFilter(Session *s, int i)
{
	free(s->filters[i]);
	memmove(&s->filters[i], &s->filters[i + 1], (s->filterCount - i - 1) * sizeof s->filters[0]);
	s->filterCount--;
}
/* #endregion */

/* #region Cameras */
void XC_GetDeviceList(char *list, int maximumLength)
{
	char text[256] = "";
	for (size_t i = 0; i < CAMERAS; i++)
		snprintf(text + strlen(text), sizeof text - strlen(text), "%s%s", i ? "," : "", cameras[i].url);
	put(list, maximumLength, text);
}

unsigned XC_OpenCamera(const char *name, XStatusCallback callback, void *user)
{
	const struct Camera *camera = NULL;
	for (size_t i = 0; name && i < CAMERAS; i++)
		if (!strcmp(name, cameras[i].url))
			camera = &cameras[i];
	size_t slot = 0;
	while (slot < sizeof sessions / sizeof sessions[0] && sessions[slot])
		slot++;
	if (!camera || slot == sizeof sessions / sizeof sessions[0])
		return 0;
	for (unsigned progress = 0; callback && progress <= 4; progress++)
		if (callback(user, 1 /* LoadLogic */, progress, 4) != Ok)
			return 0;
	Session *s = calloc(1, sizeof *s);
	s->handle = nextHandle++;
	s->camera = camera;
	for (int p = 0; p < SerialNumber; p++)
		s->current.number[p] = properties[p].initial;
	s->current.number[Width] = camera->width;
	s->current.number[Height] = camera->height;
	s->last = calloc(camera->width * camera->height, sizeof *s->last);
	sessions[slot] = s;
	return s->handle;
}

unsigned XC_CloseCamera(unsigned handle)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	for (size_t i = 0; i < sizeof sessions / sizeof sessions[0]; i++)
		if (sessions[i] == s)
			sessions[i] = NULL;
	while (s->filterCount)
		removeFilter(s, 0);
	free(s->last);
	free(s);
	return Ok;
}

unsigned char XC_IsInitialised(unsigned handle) { return find(handle) != NULL; }
void *XC_HandleToCamera(unsigned handle) { return find(handle); }

unsigned XC_CameraToHandle(void *camera)
{
	for (size_t i = 0; camera && i < sizeof sessions / sizeof sessions[0]; i++)
		if (sessions[i] == camera)
			return sessions[i]->handle;
	return 0;
}

int XC_ErrorToString(unsigned code, char *destination, int maximumLength)
{
	static const char *texts[] = { "Generic error", "Camera was not successfully initialised", "Invalid logic file",
		"Interface error", "Value out of range", "Not supported by this camera", "File or data not found",
		"Filter done", "No frame available", "Could not save to file", "Buffer size mismatch", "Camera busy",
		"Unknown handle", "Operation timed out", "Frame grabber error", "Could not convert the frame",
		"Filter skipped the frame", "Version mismatch", "Packet lost", "Wrong format", "Wrong size", "Capture stopped" };
	const char *text = code == Ok ? "Success" : code == 1 ? "Dirty"
		: code >= 10000 && code - 10000 < sizeof texts / sizeof texts[0] ? texts[code - 10000] : "Unknown error";
	put(destination, maximumLength, text);
	return (int)strlen(text);
}
/* #endregion */

/* #region Geometry and format */
unsigned XC_GetWidth(unsigned handle) { Session *s = find(handle); return s ? roi(s, Width) : 0; }
unsigned XC_GetHeight(unsigned handle) { Session *s = find(handle); return s ? roi(s, Height) : 0; }
unsigned XC_GetMaxWidth(unsigned handle) { Session *s = find(handle); return s ? s->camera->width : 0; }
unsigned XC_GetMaxHeight(unsigned handle) { Session *s = find(handle); return s ? s->camera->height : 0; }
unsigned char XC_GetBitSize(unsigned handle) { Session *s = find(handle); return s ? s->camera->bits : 0; }
unsigned XC_GetMaxValue(unsigned handle) { Session *s = find(handle); return s ? maxValue(s) : 0; }
unsigned XC_GetFrameType(unsigned handle) { return 0; /* Native */ }
unsigned XC_GetFrameSize(unsigned handle) { Session *s = find(handle); return s ? roi(s, Width) * roi(s, Height) * 2 : 0; }
double XC_GetFrameRate(unsigned handle) { Session *s = find(handle); return s ? s->current.number[FrameRate] : 0; }
unsigned XC_GetFrameFooterLength(unsigned handle) { return 0; /* the simulated sensor sends no footer */ }
/* #endregion */

/* #region Capture and frames */
int XC_StartCapture(unsigned handle)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	s->capturing = 1;
	s->start = now();
	s->base = s->read = 0;
	return Ok;
}

int XC_StopCapture(unsigned handle)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	s->capturing = 0;
	return Ok;
}

unsigned char XC_IsCapturing(unsigned handle) { Session *s = find(handle); return s && s->capturing; }

unsigned XC_GetFrameCount(unsigned handle)
{
	Session *s = find(handle);
	return s && s->capturing ? (unsigned)(made(s) - s->read) : 0;
}

/* Passes the newest frame through the running filters in priority order; 0 when one drops it. */
static int runFilters(Session *s)
{
	for (int i = 0; i < s->filterCount; i++)
	{
		Filter *f = s->filters[i];
		int answer = f->callback ? f->callback(s, f->parameter, Frame, s->last) : Ok;
		if (answer == FilterDone)
			removeFilter(s, i--);
		else if (answer == FilterSkipFrame)
			return 0;
	}
	return 1;
}

int XC_GetFrame(unsigned handle, unsigned type, unsigned flags, void *buffer, unsigned size)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	if (type > 7)
		return NoConversion;
	unsigned width = roi(s, Width), height = roi(s, Height), count = width * height;
	unsigned bytes = type == 1 ? 1 : type <= 2 ? 2 : 4;
	if (size != count * bytes)
		return Mismatched;
	long long frame = 0;
	while (s->capturing && (frame = made(s)) <= s->read)
	{
		if (!(flags & 1 /* Blocking */))
			return NoFrame;
		double wait = s->start + (s->read + 1 - s->base) / s->current.number[FrameRate] - now() + 1e-4;
		struct timespec t = { (time_t)wait, (long)((wait - (time_t)wait) * 1e9) };
		nanosleep(&t, NULL);
	}
	if (!s->capturing)
		return NoFrame;
	s->read = frame;
	double gain = s->current.number[IntegrationTime] / 1000;
	for (unsigned y = 0; y < height; y++)
		for (unsigned x = 0; x < width; x++)
		{
			double v = ((x + roi(s, OffsetX)) * 8 + (y + roi(s, OffsetY)) * 4 + frame) * gain;
			s->last[y * width + x] = v > maxValue(s) ? maxValue(s) : (uint16_t)v;
		}
	s->lastWidth = width;
	s->lastHeight = height;
	if (!runFilters(s))
		return NoFrame;
	for (unsigned i = 0; i < count; i++)
	{
		unsigned v = s->last[i], g = gray8(s, v);
		if (bytes == 1)
			((uint8_t *)buffer)[i] = g;
		else if (bytes == 2)
			((uint16_t *)buffer)[i] = v;
		else
			((uint32_t *)buffer)[i] = type == 3 ? v : 0xFF000000u | g * 0x010101u;
	}
	return Ok;
}
/* #endregion */

/* #region Properties */
static int findIn(const struct Property *table, int count, const char *name)
{
	for (int p = 0; name && p < count; p++)
		if (!strcmp(name, table[p].name))
			return p;
	return -1;
}

static int findProperty(const char *name) { return findIn(properties, PropCount, name); }

static void propertyRange(const Session *s, int p, double *low, double *high)
{
	*low = properties[p].low;
	*high = p > OffsetY ? properties[p].high : (p & 1 ? s->camera->height : s->camera->width) - (p >= OffsetX);
}

static void propertyText(const Session *s, const Values *v, int p, char *text, size_t length)
{
	if (p == SerialNumber)
		snprintf(text, length, "%u", s->camera->serial);
	else if (p == UserData)
		snprintf(text, length, "%s", v->blob);
	else
		snprintf(text, length, properties[p].whole ? "%.0f" : "%.17g", v->number[p]);
}

/* Makes the values current when the region of interest stays on the sensor. */
static int commit(Session *s, const Values *v)
{
	if (v->number[OffsetX] + v->number[Width] > s->camera->width || v->number[OffsetY] + v->number[Height] > s->camera->height)
		return OutOfRange;
	if (s->capturing)
	{
		s->base = made(s);
		s->start = now();
	}
	s->current = *v;
	return Ok;
}

static int setProperty(Session *s, const char *name, const char *text)
{
	int p = findProperty(name);
	if (p < 0)
		return NotFound;
	if (!(properties[p].type & Writeable))
		return NotSupported;
	Values values = s->current, *v = s->queued ? &s->pending : &values;
	if (p == UserData)
		snprintf(v->blob, sizeof v->blob, "%s", text);
	else
	{
		char *end;
		double value = strtod(text, &end), low, high;
		propertyRange(s, p, &low, &high);
		if (end == text || value < low || value > high)
			return OutOfRange;
		v->number[p] = properties[p].whole ? floor(value + 0.5) : value;
	}
	return s->queued ? Ok : commit(s, v);
}

static int getNumber(unsigned handle, const char *name, double *value)
{
	Session *s = find(handle);
	int p = findProperty(name);
	char text[256], *end;
	if (!s)
		return InvalidHandle;
	if (p < 0)
		return NotFound;
	propertyText(s, &s->current, p, text, sizeof text);
	*value = strtod(text, &end);
	return end == text ? NotSupported : Ok;
}

int XC_GetPropertyCount(unsigned handle) { return find(handle) ? PropCount : 0; }

int XC_GetPropertyName(unsigned handle, int index, char *name, int maximumLength)
{
	if (!find(handle))
		return InvalidHandle;
	if (index < 0 || index >= PropCount)
		return NotFound;
	put(name, maximumLength, properties[index].name);
	return Ok;
}

/* Looks up the session and the property of a property call; fails with the call's error code. */
#define LOOKUP(handle, name) \
	Session *s = find(handle); \
	int p = findProperty(name); \
	if (!s) \
		return InvalidHandle; \
	if (p < 0) \
		return NotFound;

int XC_GetPropertyRangeF(unsigned handle, const char *name, double *low, double *high)
{
	LOOKUP(handle, name)
	if (!(properties[p].type & Number))
		return NotSupported;
	propertyRange(s, p, low, high);
	return Ok;
}

int XC_GetPropertyRangeL(unsigned handle, const char *name, long long *low, long long *high)
{
	double l, h;
	int result = XC_GetPropertyRangeF(handle, name, &l, &h);
	if (result == Ok)
		*low = (long long)l, *high = (long long)h;
	return result;
}

int XC_GetPropertyRange(unsigned handle, const char *name, char *range, int maximumLength)
{
	double low, high;
	int result = XC_GetPropertyRangeF(handle, name, &low, &high);
	if (result == Ok)
		snprintf(range, maximumLength, "%g>%g", low, high);
	return result;
}

int XC_GetPropertyType(unsigned handle, const char *name, unsigned *type)
{
	LOOKUP(handle, name)
	*type = properties[p].type;
	return Ok;
}

int XC_GetPropertyCategory(unsigned handle, const char *name, char *category, int maximumLength)
{
	LOOKUP(handle, name)
	put(category, maximumLength, properties[p].category);
	return Ok;
}

int XC_GetPropertyUnit(unsigned handle, const char *name, char *unit, int maximumLength)
{
	LOOKUP(handle, name)
	put(unit, maximumLength, properties[p].unit);
	return Ok;
}

int XC_SetPropertyValue(unsigned handle, const char *name, const char *value, const char *unit)
{
	Session *s = find(handle);
	return s ? setProperty(s, name, value ? value : "") : InvalidHandle;
}

int XC_SetPropertyValueF(unsigned handle, const char *name, double value, const char *unit)
{
	char text[32];
	snprintf(text, sizeof text, "%.17g", value);
	return XC_SetPropertyValue(handle, name, text, unit);
}

int XC_SetPropertyValueL(unsigned handle, const char *name, long long value, const char *unit)
{
	return XC_SetPropertyValueF(handle, name, (double)value, unit);
}

int XC_GetPropertyValue(unsigned handle, const char *name, char *value, int maximumLength)
{
	LOOKUP(handle, name)
	char text[256];
	propertyText(s, &s->current, p, text, sizeof text);
	put(value, maximumLength, text);
	return Ok;
}

int XC_GetPropertyValueF(unsigned handle, const char *name, double *value)
{
	return getNumber(handle, name, value);
}

int XC_GetPropertyValueL(unsigned handle, const char *name, long long *value)
{
	double number;
	int result = getNumber(handle, name, &number);
	if (result == Ok)
		*value = llround(number);
	return result;
}

int XC_SetPropertyBlob(unsigned handle, const char *name, const char *value, unsigned maximumLength)
{
	LOOKUP(handle, name)
	if (!(properties[p].type & Blob))
		return NotSupported;
	char text[256];
	snprintf(text, maximumLength < sizeof text ? maximumLength + 1 : sizeof text, "%s", value ? value : "");
	return setProperty(s, name, text);
}

int XC_GetPropertyBlob(unsigned handle, const char *name, char *value, unsigned maximumLength)
{
	LOOKUP(handle, name)
	if (!(properties[p].type & Blob))
		return NotSupported;
	put(value, maximumLength, s->current.blob);
	return Ok;
}

int XC_QueueProperties(unsigned handle, unsigned char queue)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	int wasQueued = s->queued;
	s->queued = queue;
	if (queue)
		s->pending = s->current;
	return !queue && wasQueued ? commit(s, &s->pending) : Ok;
}
/* #endregion */

/* #region Settings files, paths and frame data */
int XC_SaveSettings(unsigned handle, const char *filename)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	FILE *f = filename ? fopen(filename, "w") : NULL;
	if (!f)
		return SaveError;
	for (int p = 0; p < PropCount; p++)
		if (properties[p].type & Writeable)
		{
			char text[256];
			propertyText(s, &s->current, p, text, sizeof text);
			fprintf(f, "%s=%s\n", properties[p].name, text);
		}
	fclose(f);
	return Ok;
}

/* Reads `Name=value` lines back onto the camera; the values take effect together. */
int XC_LoadSettings(unsigned handle, const char *filename)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	FILE *f = filename ? fopen(filename, "r") : NULL;
	if (!f)
		return NotFound;
	char line[512];
	int result = XC_QueueProperties(handle, 1);
	while (result == Ok && fgets(line, sizeof line, f))
	{
		char *equals = strchr(line, '=');
		line[strcspn(line, "\r\n")] = 0;
		if (equals)
		{
			*equals = 0;
			result = setProperty(s, line, equals + 1);
		}
	}
	fclose(f);
	s->queued = 0;
	return result == Ok ? commit(s, &s->pending) : result;
}

int XC_GetPath(unsigned handle, unsigned directory, char *path, int maximumLength)
{
	static const char *names[] = { "FilterData", "Scripts", "Calibrations", "Install", "Plugins", "Cache", "SdkResources", "Xeneth" };
	char text[256];
	if (!find(handle))
		return InvalidHandle;
	if (directory >= sizeof names / sizeof names[0])
		return NotFound;
	snprintf(text, sizeof text, "/tmp/Xeneth/%s", names[directory]);
	put(path, maximumLength, text);
	return Ok;
}

/* Writes the newest frame as a PGM image: 16-bit, 8-bit under Force8, the bits at the top of 16 under AlignLeft. */
int XC_SaveData(unsigned handle, const char *filename, unsigned flags)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	if (!s->lastWidth)
		return NoFrame;
	FILE *f = filename ? fopen(filename, "wb") : NULL;
	if (!f)
		return SaveError;
	int eight = flags & 2, shift = flags & 4 ? 16 - s->camera->bits : 0;
	fprintf(f, "P5\n%u %u\n%u\n", s->lastWidth, s->lastHeight, eight ? 255 : ((maxValue(s) + 1) << shift) - 1);
	for (unsigned i = 0; i < s->lastWidth * s->lastHeight; i++)
		if (eight)
			fputc(gray8(s, s->last[i]), f);
		else
		{
			unsigned v = (unsigned)s->last[i] << shift;
			fputc(v >> 8 & 0xFF, f);
			fputc(v & 0xFF, f);
		}
	return fclose(f) ? SaveError : Ok;
}
/* #endregion */

/* #region Image filters */
static Filter *findFilter(const Session *s, unsigned id)
{
	for (int i = 0; s && i < s->filterCount; i++)
		if (s->filters[i]->id == id)
			return s->filters[i];
	return NULL;
}

/* Keeps the filters in falling priority order, those of one priority in the order they came. */
static void sortFilters(Session *s)
{
	for (int i = 1; i < s->filterCount; i++)
		for (int j = i; j > 0 && s->filters[j - 1]->priority < s->filters[j]->priority; j--)
		{
			Filter *f = s->filters[j];
			s->filters[j] = s->filters[j - 1];
			s->filters[j - 1] = f;
		}
}

static Filter *addFilter(Session *s, XImageFilter callback, void *parameter)
{
	if (s->filterCount == sizeof s->filters / sizeof s->filters[0])
		return NULL;
	Filter *f = calloc(1, sizeof *f);
	f->id = nextFilterId++;
	f->callback = callback;
	f->parameter = parameter;
	s->filters[s->filterCount++] = f;
	return f;
}

unsigned XC_AddImageFilter(unsigned handle, XImageFilter callback, void *parameter)
{
	Session *s = find(handle);
	Filter *f = s && callback ? addFilter(s, callback, parameter) : NULL;
	if (!f)
		return 0;
	callback(s, parameter, Init, NULL);
	sortFilters(s);
	return f->id;
}

int XC_MsgImageFilter(unsigned handle, unsigned id, int message, void *messageParameter)
{
	Session *s = find(handle);
	Filter *f = findFilter(s, id);
	if (!s)
		return InvalidHandle;
	if (!f || !f->callback)
		return NotFound;
	return f->callback(s, f->parameter, message, messageParameter);
}

void XC_RemImageFilter(unsigned handle, unsigned id)
{
	Session *s = find(handle);
	for (int i = 0; s && i < s->filterCount; i++)
		if (s->filters[i]->id == id)
		{
			Filter *f = s->filters[i];
			if (f->callback)
				f->callback(s, f->parameter, Close, NULL);
			removeFilter(s, i);
			return;
		}
}

void XC_PriImageFilter(unsigned handle, unsigned id, int priority)
{
	Session *s = find(handle);
	Filter *f = findFilter(s, id);
	if (f)
	{
		f->priority = priority;
		sortFilters(s);
	}
}

unsigned char XC_IsFilterRunning(unsigned handle, unsigned id) { return findFilter(find(handle), id) != NULL; }

void *XC_GetFilterFrame(unsigned handle)
{
	Session *s = find(handle);
	return s && s->lastWidth ? s->last : NULL;
}
/* #endregion */

/* #region Thermography */
/* Piecewise linear through the points (x rising), carried on past the first and last. */
static double interpolate(const double *x, const double *y, int count, double v)
{
	int i = 1;
	while (i < count - 1 && v > x[i])
		i++;
	return y[i - 1] + (v - x[i - 1]) * (y[i] - y[i - 1]) / (x[i] - x[i - 1]);
}

/* Reads `adu kelvin` lines, in rising order. */
int XC_LoadCalibration(unsigned handle, const char *filename, unsigned flags)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	FILE *f = filename ? fopen(filename, "r") : NULL;
	if (!f)
		return NotFound;
	char line[256];
	int count = 0;
	while (count < 256 && fgets(line, sizeof line, f))
		if (sscanf(line, "%lf %lf", &s->calibrationAdu[count], &s->calibrationKelvin[count]) == 2)
			count++;
	fclose(f);
	s->calibrationCount = count;
	return count >= 2 ? Ok : NotFound;
}

int XC_FLT_GetFilterList(unsigned handle, char *list, unsigned maximumLength)
{
	if (!find(handle))
		return InvalidHandle;
	put(list, maximumLength, "Thermography");
	return Ok;
}

static Filter *thermography(unsigned handle, unsigned id)
{
	Filter *f = findFilter(find(handle), id);
	return f && !f->callback ? f : NULL;
}

static int setParameter(Filter *f, const char *name, const char *value)
{
	int i = 0;
	while (i < f->parameterCount && strcmp(f->parameters[i].name, name))
		i++;
	if (i == sizeof f->parameters / sizeof f->parameters[0])
		return OutOfRange;
	if (i == f->parameterCount)
		f->parameterCount++;
	snprintf(f->parameters[i].name, sizeof f->parameters[i].name, "%s", name);
	snprintf(f->parameters[i].value, sizeof f->parameters[i].value, "%s", value);
	return Ok;
}

/* Sets the parameters of `name=value;...` text. */
static int deserialise(Filter *f, const char *text, size_t length)
{
	char *copy = strndup(text, length), *rest, *pair;
	int result = Ok;
	for (pair = strtok_r(copy, ";", &rest); pair && result == Ok; pair = strtok_r(NULL, ";", &rest))
	{
		char *equals = strchr(pair, '=');
		if (equals)
		{
			*equals = 0;
			result = setParameter(f, pair, equals + 1);
		}
	}
	free(copy);
	return result;
}

unsigned XC_FLT_Queue(unsigned handle, const char *name, const char *parameters)
{
	Session *s = find(handle);
	Filter *f = s && name && !strcmp(name, "Thermography") ? addFilter(s, NULL, NULL) : NULL;
	if (f && parameters)
		deserialise(f, parameters, strlen(parameters));
	if (f)
		sortFilters(s);
	return f ? f->id : 0;
}

int XC_FLT_SetParameter(unsigned handle, unsigned id, const char *name, const char *value)
{
	Filter *f = thermography(handle, id);
	return !find(handle) ? InvalidHandle : !f || !name ? NotFound : setParameter(f, name, value ? value : "");
}

/* Writes the value, cut to the buffer; length: in, the buffer's size; out, the characters written. */
int XC_FLT_GetParameter(unsigned handle, unsigned id, const char *name, char *value, unsigned *length)
{
	Filter *f = thermography(handle, id);
	if (!find(handle))
		return InvalidHandle;
	for (int i = 0; f && name && i < f->parameterCount; i++)
		if (!strcmp(f->parameters[i].name, name))
		{
			put(value, *length, f->parameters[i].value);
			*length = *length ? strlen(value) : 0;
			return Ok;
		}
	return NotFound;
}

int XC_FLT_SendStream(unsigned handle, unsigned id, int message, const char *text, int length)
{
	Filter *f = thermography(handle, id);
	if (!find(handle))
		return InvalidHandle;
	if (!f)
		return NotFound;
	return message == Deserialise ? deserialise(f, text ? text : "", length) : NotSupported;
}

/* Gives back `name=value;...`; a buffer too short is left alone and length says the size needed. */
int XC_FLT_RecvStream(unsigned handle, unsigned id, int message, char *value, int *length)
{
	Filter *f = thermography(handle, id);
	if (!find(handle))
		return InvalidHandle;
	if (!f)
		return NotFound;
	if (message != Serialise)
		return NotSupported;
	char text[16 * 330] = "";
	for (int i = 0; i < f->parameterCount; i++)
		snprintf(text + strlen(text), sizeof text - strlen(text), "%s%s=%s", i ? ";" : "", f->parameters[i].name, f->parameters[i].value);
	int needed = (int)strlen(text) + 1;
	if (needed <= *length)
		put(value, *length, text);
	*length = needed;
	return Ok;
}

static int convert(unsigned handle, unsigned id, int toAdu, int linear, double v, double *result)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	if (!thermography(handle, id) || s->calibrationCount < 2)
		return NotFound;
	int n = s->calibrationCount;
	double *x = toAdu ? s->calibrationKelvin : s->calibrationAdu, *y = toAdu ? s->calibrationAdu : s->calibrationKelvin;
	double ends[4] = { x[0], x[n - 1], y[0], y[n - 1] };
	*result = linear ? interpolate(ends, ends + 2, 2, v) : interpolate(x, y, n, v);
	return Ok;
}

static int toAdu(unsigned handle, unsigned id, int linear, double kelvin, unsigned *adu)
{
	double v;
	int result = convert(handle, id, 1, linear, kelvin, &v);
	if (result == Ok)
		*adu = v < 0 ? 0 : (unsigned)(v + 0.5);
	return result;
}

int XC_FLT_ADUToTemperature(unsigned handle, unsigned id, unsigned adu, double *kelvin) { return convert(handle, id, 0, 0, adu, kelvin); }
int XC_FLT_ADUToTemperatureLin(unsigned handle, unsigned id, unsigned adu, double *kelvin) { return convert(handle, id, 0, 1, adu, kelvin); }
int XC_FLT_TemperatureToADU(unsigned handle, unsigned id, double kelvin, unsigned *adu) { return toAdu(handle, id, 0, kelvin, adu); }
int XC_FLT_TemperatureToADULin(unsigned handle, unsigned id, double kelvin, unsigned *adu) { return toAdu(handle, id, 1, kelvin, adu); }

/* The ADU at (x, y) of the newest frame; -1 when there is none. */
double XC_FLT_GetValue(unsigned handle, unsigned id, unsigned x, unsigned y)
{
	Session *s = find(handle);
	if (!s || !thermography(handle, id) || x >= s->lastWidth || y >= s->lastHeight)
		return -1;
	return s->last[y * s->lastWidth + x];
}

/* The temperature at (x, y) of an object of emissivity e, whose radiance is e times a black body's; -1 on failure. */
double XC_FLT_GetTValue(unsigned handle, unsigned id, double e, unsigned x, unsigned y)
{
	double adu = XC_FLT_GetValue(handle, id, x, y), kelvin;
	if (adu < 0 || convert(handle, id, 0, 0, adu, &kelvin) != Ok)
		return -1;
	return kelvin / pow(e, 0.25);
}
/* #endregion */

/* #region Display */
void XC_SetColourMode(unsigned handle, int mode) { Session *s = find(handle); if (s) s->colourMode = mode; }
int XC_GetColourMode(unsigned handle) { Session *s = find(handle); return s ? s->colourMode : 0; }

int XC_LoadColourProfile(unsigned handle, const char *filename)
{
	Session *s = find(handle);
	if (!s)
		return InvalidHandle;
	if (!filename || access(filename, R_OK))
		return NotFound;
	snprintf(s->profile, sizeof s->profile, "%s", filename);
	return Ok;
}

/* There is no window system: a device context is taken to be width x height 32-bit pixels in memory, and a window gets nothing. */
void XC_Blit(unsigned handle, void *deviceContext, int x, int y, int width, int height, int type)
{
	Session *s = find(handle);
	if (!s || !s->lastWidth || !deviceContext || type != 1 /* DeviceContext */)
		return;
	for (int row = 0; row < height; row++)
		for (int column = 0; column < width; column++)
		{
			unsigned g = gray8(s, s->last[row * s->lastHeight / height * s->lastWidth + column * s->lastWidth / width]);
			if (s->colourMode & 256 /* Invert */)
				g = 255 - g;
			((uint32_t *)deviceContext)[row * width + column] = 0xFF000000u | g * 0x010101u;
		}
}
/* #endregion */

/* #region Discovery */
typedef struct DeviceInformation {
	int size;
	char name[64], transport[64], url[256], address[64];
	unsigned serial, pid;
	int state;
} DeviceInformation;

/* Finds the cameras whose transport is among the flags (or, with UseCached, those of the last enumeration). */
int XCD_EnumerateDevices(DeviceInformation *devices, unsigned *count, unsigned flags)
{
	if (flags & 0x2000000 /* ReleaseCache */)
		discoveryCache = 0;
	for (size_t i = 0; !(flags & 0x1000000 /* UseCached */) && i < CAMERAS; i++)
		if (flags & cameras[i].flag)
			discoveryCache |= 1u << i;
	unsigned n = 0;
	for (size_t i = 0; i < CAMERAS; i++)
		if (discoveryCache & 1u << i && (!devices || n < *count))
		{
			if (devices)
			{
				DeviceInformation *d = &devices[n];
				memset(d, 0, sizeof *d);
				d->size = sizeof *d;
				snprintf(d->name, sizeof d->name, "%s", cameras[i].name);
				snprintf(d->transport, sizeof d->transport, "%s", cameras[i].transport);
				snprintf(d->url, sizeof d->url, "%s", cameras[i].url);
				snprintf(d->address, sizeof d->address, "%s", cameras[i].address);
				d->serial = cameras[i].serial;
				d->pid = cameras[i].pid;
				for (size_t j = 0; j < sizeof sessions / sizeof sessions[0]; j++)
					if (sessions[j] && sessions[j]->camera == &cameras[i])
						d->state = 1 /* Busy */;
			}
			n++;
		}
	*count = n;
	return Ok;
}

static const struct Property discoveryProperties[] = {
	{ "EnumerationTimeout", "Enumeration", "ms", Number | Readable | Writeable, 100, 60000, 1000, 1 },
	{ "CachedDevices", "Enumeration", "", Number | Readable, 0, CAMERAS, 0, 1 },
};
#define DISCOVERY_PROPERTIES (int)(sizeof discoveryProperties / sizeof discoveryProperties[0])

static int findDiscoveryProperty(const char *name) { return findIn(discoveryProperties, DISCOVERY_PROPERTIES, name); }

static int discoveryValue(int p)
{
	return p ? __builtin_popcount(discoveryCache) : enumerationTimeout;
}

unsigned XCD_GetPropertyCount(void) { return DISCOVERY_PROPERTIES; }

int XCD_GetPropertyName(unsigned index, char *name, unsigned maximumLength)
{
	if (index >= DISCOVERY_PROPERTIES)
		return NotFound;
	put(name, maximumLength, discoveryProperties[index].name);
	return Ok;
}

int XCD_GetPropertyCategory(const char *name, char *category, unsigned maximumLength)
{
	int p = findDiscoveryProperty(name);
	if (p < 0)
		return NotFound;
	put(category, maximumLength, discoveryProperties[p].category);
	return Ok;
}

int XCD_GetPropertyType(const char *name, unsigned *type)
{
	int p = findDiscoveryProperty(name);
	if (p < 0)
		return NotFound;
	*type = discoveryProperties[p].type;
	return Ok;
}

int XCD_GetPropertyValueL(const char *name, int *value)
{
	int p = findDiscoveryProperty(name);
	if (p < 0)
		return NotFound;
	*value = discoveryValue(p);
	return Ok;
}

int XCD_GetPropertyValue(const char *name, char *value, unsigned maximumLength)
{
	char text[16];
	int p = findDiscoveryProperty(name);
	if (p < 0)
		return NotFound;
	snprintf(text, sizeof text, "%d", discoveryValue(p));
	put(value, maximumLength, text);
	return Ok;
}

int XCD_SetPropertyValueL(const char *name, int value)
{
	int p = findDiscoveryProperty(name);
	if (p < 0)
		return NotFound;
	if (!(discoveryProperties[p].type & Writeable))
		return NotSupported;
	if (value < discoveryProperties[p].low || value > discoveryProperties[p].high)
		return OutOfRange;
	enumerationTimeout = value;
	return Ok;
}

int XCD_SetPropertyValue(const char *name, const char *value, unsigned length)
{
	char *end;
	long number = strtol(value, &end, 10);
	if (findDiscoveryProperty(name) >= 0 && (end == value || number != (int)number))
		return OutOfRange;
	return XCD_SetPropertyValueL(name, (int)number);
}

int XCD_GetPropertyRange(const char *name, char *range, int maximumLength)
{
	int p = findDiscoveryProperty(name);
	if (p < 0)
		return NotFound;
	snprintf(range, maximumLength, "%g>%g", discoveryProperties[p].low, discoveryProperties[p].high);
	return Ok;
}
/* #endregion */
