using System.Runtime.InteropServices;

// The module's native adapter for a managed connector: the SDK's native Connector base, then the
// root that keeps the managed connector alive.
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct ConnectorNetAdapter
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ArtifactNetAdapter
{
}

// Roots: each holds a GCHandle value at offset 0 that keeps a managed object alive for native code.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ConnectorRoot // IConnector
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AppDomainRoot // AppDomain
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ArtifactRoot // IArtifact
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct PagesRoot // IConfigurationPages
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct RepositoryRoot // IRepository
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ArtifactsRoot // IArtifacts
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct PageRoot // IConfigurationPage
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct MessageRoot // the message reported when the module fails to load
{
}
