// Stand-in for the SDK's managed interfaces (the SDK is not available here): only the members
// that the module calls. Connectors and artifacts are the caller's.
namespace Taldetix.Connect
{
  public interface IConnector
  {
  }

  public interface IConfigurable
  {
    // parentWindow is the native handle of the window that owns the configuration dialog.
    void Configure(long parentWindow);
  }

  public interface IArtifact
  {
  }

  public interface IArtifacts
  {
  }

  public interface IConfigurationPages
  {
  }

  public interface IConfigurationPage
  {
  }

  public interface IRepository
  {
  }
}
