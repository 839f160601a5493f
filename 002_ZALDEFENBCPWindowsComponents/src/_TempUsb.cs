// TEMPORARY placeholder (issue 4): delete when UsbControl exists.
namespace ZALDEFEN.BCP.Windows.Components
{
    class UsbControl { public bool fOpen; public bool Open(string n) { return false; } public bool Send(byte[] b, int o, int l, int t) { return false; } public byte[] Receive(int t, int s, bool a) { return null; } public bool Close() { return true; } }
}
