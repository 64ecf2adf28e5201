// Stand-in for ATL's COleDateTime (not available here): its 16 bytes, and the setter that the
// module calls.
using System.Runtime.InteropServices;

namespace ATL
{
  [StructLayout(LayoutKind.Sequential, Size = 16)]
  internal struct COleDateTime // OLE Automation date (double) at 0, status at 8 (0 valid, 1 invalid)
  {
  }
}

internal partial class Module1
{
  internal static unsafe void SetDateTime(ATL.COleDateTime* self, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
  {
    _SYSTEMTIME time = default;
    time.wYear = (ushort)nYear;
    time.wMonth = (ushort)nMonth;
    time.wDay = (ushort)nDay;
    time.wHour = (ushort)nHour;
    time.wMinute = (ushort)nMin;
    time.wSecond = (ushort)nSec;
    *(int*)((nint)self + 8) = SystemTimeToVariantTime(&time, (double*)self) != 0 ? 0 : 1;
  }
}
