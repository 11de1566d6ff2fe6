// Stands in for WPF's System.Windows.MessageBoxButton and MessageBoxResult in the net10.0 build
// (the net10.0-windows build of this stand-in uses WPF's own enums).
namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
}
