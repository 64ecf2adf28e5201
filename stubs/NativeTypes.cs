// Stand-ins for the native types of Win32, the C++ runtime and the SDK that the module names but
// that cannot be had here. Their sizes are those of a 32-bit build; nothing reads them but where
// fields are declared.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential)]
internal struct _SYSTEMTIME
{
  internal ushort wYear;
  internal ushort wMonth;
  internal ushort wDayOfWeek;
  internal ushort wDay;
  internal ushort wHour;
  internal ushort wMinute;
  internal ushort wSecond;
  internal ushort wMilliseconds;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo
{
}

// The SDK's native value types; a Repository is a handle to a RepositoryImpl shared by its copies
// (stubs/native/sdk.c).
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Repository
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct RepositoryImpl
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct Connector
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Artifact
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ArtifactImpl
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Artifacts
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ConnectorConfigurationPage
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ConnectorConfigurationPages
{
}

namespace Taldetix
{
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct Exception
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct ArgumentException
  {
  }

  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct ArgumentNullException
  {
  }
}

namespace Taldetix.Com
{
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct ComException
  {
  }
}

namespace Taldetix.System.IO
{
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct FileNotFoundException
  {
  }
}

namespace Taldetix.Logging
{
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct FunctionScopeLogger
  {
  }
}

namespace std
{
  [StructLayout(LayoutKind.Sequential, Size = 12)]
  internal struct exception
  {
  }
}
