/* Native stand-ins for the Win32, C runtime and SDK functions that the module's jobs call (none of
   them can be had here). Built as libconnectornative.so by the 32-bit C compiler. On i386 each
   function has the calling convention of its declaration in Module1; on ARM they are all one. */
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

#if defined(__i386__)
#define THISCALL __attribute__((thiscall))
#define STDCALL __attribute__((stdcall))
#else
#define THISCALL
#define STDCALL
#endif

/* Counts UTF-16 units up to the 0. */
unsigned wcslen(const uint16_t *text)
{
    const uint16_t *end = text;
    while (*end)
        end++;
    return (unsigned)(end - text);
}

/* Pointers are encoded with a key made when the library loads; decoding undoes it. */
static uintptr_t pointer_key;

__attribute__((constructor)) static void make_pointer_key(void)
{
    pointer_key = ((uintptr_t)getpid() << 12) ^ (uintptr_t)time(NULL) ^ (uintptr_t)&pointer_key;
}

void *EncodePointer(void *pointer)
{
    uintptr_t value = (uintptr_t)pointer ^ pointer_key;
    return (void *)((value << 7) | (value >> (sizeof value * 8 - 7)));
}

void *DecodePointer(void *pointer)
{
    uintptr_t value = (uintptr_t)pointer;
    return (void *)(((value >> 7) | (value << (sizeof value * 8 - 7))) ^ pointer_key);
}

/* Shuts the C runtime down: flushes the C streams. */
void _cexit(void)
{
    fflush(NULL);
}

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

static long days_from_civil(long year, long month, long day)
{
    year -= month <= 2;
    long era = year / 400, of_era = year - era * 400;
    long of_year = (153 * (month + (month > 2 ? -3 : 9)) + 2) / 5 + day - 1;
    return era * 146097 + of_era * 365 + of_era / 4 - of_era / 100 + of_year;
}

/* OLE Automation date: days since 1899-12-30 plus the fraction of the day; before that date the
   day is negative and the fraction still counts forward. Out-of-range fields are refused (0). */
STDCALL int SystemTimeToVariantTime(const SYSTEMTIME *time, double *variant)
{
    static const int month_days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int year = time->wYear, month = time->wMonth;
    int leap = (year % 4 == 0 && year % 100 != 0) || year % 400 == 0;
    if (year < 100 || year > 9999 || month < 1 || month > 12 || time->wDay < 1
        || time->wDay > month_days[month - 1] + (month == 2 && leap)
        || time->wHour > 23 || time->wMinute > 59 || time->wSecond > 59)
        return 0;
    long days = days_from_civil(year, month, time->wDay) - days_from_civil(1899, 12, 30);
    double fraction = (time->wHour * 3600 + time->wMinute * 60 + time->wSecond) / 86400.0;
    *variant = days < 0 ? days - fraction : days + fraction;
    return 1;
}
