// Does the native host's part: wraps two connectors in native adapters and configures them.
using System;
using System.Globalization;
using Taldetix.Connect;

internal class PlainConnector : IConnector
{
}

internal class DialogConnector : IConnector, IConfigurable
{
  internal long ParentWindow;

  public void Configure(long parentWindow)
  {
    ParentWindow = parentWindow;
  }
}

internal static class Program
{
  private static unsafe void Main(string[] args)
  {
    // A 0x or 0X prefix selects hexadecimal; anything else is read as a decimal int, and int.Parse
    // throws on text that fits neither.
    string text = args.Length > 0 ? args[0] : "0x00010046";
    int window = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
      ? int.Parse(text.Substring(2), NumberStyles.HexNumber)
      : int.Parse(text, CultureInfo.InvariantCulture);
    DialogConnector dialog = new DialogConnector();
    foreach (IConnector connector in new IConnector[] { dialog, new PlainConnector() })
    {
      ConnectorNetAdapter adapter;
      // The root sits at byte 20 of the 24-byte adapter, right after the 20-byte native Connector
      // base, so the adapter holds one 4-byte handle.
      ConnectorRoot* root = (ConnectorRoot*)((byte*)&adapter + 20);
      Module1.ConstructConnectorRoot(root, connector);
      Console.WriteLine("{0} IsConfigurable: {1}", connector.GetType().Name, Module1.IsConfigurable(&adapter));
      Module1.Configure(&adapter, (HWND__*)window);
      // Destroying the root on each pass frees its handle, so the same stack adapter can be filled
      // again.
      Module1.DestroyConnectorRoot(root);
    }
    Console.WriteLine("DialogConnector received window handle 0x{0:X8}", dialog.ParentWindow);
  }
}
