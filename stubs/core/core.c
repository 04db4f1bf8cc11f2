/* Stand-in for the native core.dll that HardNcEnv and HardNcUtil call through DllImport.
 * The licence key check always refuses; IsoNC_Proc does the integer reading for real. */
#include <math.h>
#include <string.h>

/* Licence key status: always non-zero, no key is present. */
int IsoNC_GetHaspStatus(void)
{
    return 1;
}

/* Writes the refusal text into the caller's buffer of the given capacity. */
void IsoNC_GetHaspStatusString(char *info, int capacity)
{
    if (info == NULL || capacity <= 0)
        return;
    strncpy(info, "no licence key present", (size_t)capacity - 1);
    info[capacity - 1] = '\0';
}

/* The value times the factor, rounded to the nearest integer. */
int IsoNC_Proc(double value, double factor)
{
    return (int)lround(value * factor);
}
