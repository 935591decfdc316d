// Start example: a stand-in for the component that asks the highlight service for its info
// dialog, and no more. It creates MethodBlockHighlightService as the package's Initialize does
// and calls ShowInfo(); the marking itself runs only inside Visual Studio's editor.
using System;

namespace SyvoRix.VS10X.MethodBlockMarker.Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            IMethodBlockHighlightService service = new MethodBlockHighlightService();
            service.ShowInfo();
        }
    }
}
