/*
 * Registers a Visual Studio package that, on Initialize, adds five menu commands and publishes a
 * MethodBlockHighlightService under the SID_MethodBlockHighlightService type. Four commands call
 * HighlightCurrentMethod with a fixed color on the active text view and the fifth calls
 * UnhighlightCurrentMethod. Each callback finds the active view through the text manager and the
 * service through GetService, and does nothing if either is missing.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using SyvoRix.VS10X.Common;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;

namespace SyvoRix.VS10X.MethodBlockMarker
{
    /// <summary>
    /// ProvideService tells the shell this package supplies SID_MethodBlockHighlightService;
    /// Initialize must add an instance under the same type for requests to succeed.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration(@"VS10x Method Block Highlighter Package",
        @"VS10x Method Block Highlighter Package", @"1.1")]
    [Guid("BF1CC65D-F38C-49F2-9E7A-57529D2B66BF")]
    [ProvideMenuResource(1000, 1)]
    [ProvideService(typeof(SID_MethodBlockHighlightService), ServiceName = @"VS10x Method Block Highlighter Controller Service")]
    public sealed class VS10xMethodBlockMarkerPackage : Package
    {
        public VS10xMethodBlockMarkerPackage()
        {
        }

        protected override void Initialize()
        {
            // Called outside the try, so an exception from the base setup is not logged or
            // swallowed here.
            base.Initialize();
            try
            {
                // If the menu command service is unavailable, no commands are added but the
                // highlight service below is still registered.
                var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                if (null != mcs)
                {
                    // Command Highlight Method with Yellow
                    var commandID = new CommandID(Guids.guidMBHighlighterPkgCmdSet, CmdIDs.cmdidMBHighlighterYellow);
                    // The CmdIDs values must match the command IDs defined for
                    // guidMBHighlighterPkgCmdSet in the menu resource.
                    var command = new OleMenuCommand(MenuCommandCallbackYellow, commandID);
                    mcs.AddCommand(command);

                    // Command Highlight Method with Green
                    commandID = new CommandID(Guids.guidMBHighlighterPkgCmdSet, CmdIDs.cmdidMBHighlighterGreen);
                    command = new OleMenuCommand(MenuCommandCallbackGreen, commandID);
                    mcs.AddCommand(command);

                    // Command Highlight Method with Cyan
                    commandID = new CommandID(Guids.guidMBHighlighterPkgCmdSet, CmdIDs.cmdidMBHighlighterCyan);
                    command = new OleMenuCommand(MenuCommandCallbackCyan, commandID);
                    mcs.AddCommand(command);

                    // Command Highlight Method with Magenta
                    commandID = new CommandID(Guids.guidMBHighlighterPkgCmdSet, CmdIDs.cmdidMBHighlighterMagenta);
                    command = new OleMenuCommand(MenuCommandCallbackMagenta, commandID);
                    mcs.AddCommand(command);

                    // Command Highlight Method with Off
                    commandID = new CommandID(Guids.guidMBHighlighterPkgCmdSet, CmdIDs.cmdidMBHighlighterNone);
                    command = new OleMenuCommand(MenuCommandCallbackNone, commandID);
                    mcs.AddCommand(command);
                }

                // AddService with promote set to true makes the instance available beyond this
                // package as well as to its own GetService calls.
                var methodBlockMarkerService = new MethodBlockHighlightService();
                if (methodBlockMarkerService != null)
                {
                    ((IServiceContainer)this).AddService(typeof (SID_MethodBlockHighlightService), methodBlockMarkerService, true);
                }
                else
                    Xout.LogInf("Registrar.Initialize - MethodBlockMarkerService is null");
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed; if AddCommand throws, commands added before it
                // stay and the rest, along with the service, are not registered.
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Asks the text manager for the active view; Convert.ToInt16(true) is 1, so only a view
        /// with focus is returned, and the null buffer allows any buffer. Returns null when the
        /// manager service or an active view is missing.
        /// </summary>
        private IVsTextView _GetActiveView()
        {
            var manager = GetService(typeof(VsTextManagerClass)) as IVsTextManager;
            IVsTextView vstextView = null;
            if (manager != null)
                manager.GetActiveView(Convert.ToInt16(true), null, out vstextView);
            else
                Xout.LogInf("NULL VsTextManager");
            return vstextView;
        }

        /// <summary>
        /// Shared by the four color callbacks; it stops quietly, without logging, when there is no
        /// active view or no service.
        /// </summary>
        private void _ApplyHighlight(HighlightColor color)
        {
            IVsTextView vstextView = _GetActiveView();
            if (vstextView != null)
            {
                // Fetched on each call by its SID type, which resolves to the instance added in
                // Initialize.
                var service = GetService(typeof(SID_MethodBlockHighlightService)) as IMethodBlockHighlightService;
                if (service != null)
                {
                    service.HighlightCurrentMethod(vstextView, color);
                }
            }
        }

        private void MenuCommandCallbackYellow(object caller, EventArgs args)
        {
            _ApplyHighlight(HighlightColor.Yellow);
        }

        private void MenuCommandCallbackGreen(object caller, EventArgs args)
        {
            _ApplyHighlight(HighlightColor.Green);
        }

        private void MenuCommandCallbackCyan(object caller, EventArgs args)
        {
            _ApplyHighlight(HighlightColor.Cyan);
        }

        private void MenuCommandCallbackMagenta(object caller, EventArgs args)
        {
            _ApplyHighlight(HighlightColor.Magenta);
        }

        /// <summary>
        /// Same lookups as _ApplyHighlight, but removes the highlight instead; the service passes
        /// Plug as a placeholder color.
        /// </summary>
        private void MenuCommandCallbackNone(object caller, EventArgs args)
        {
            IVsTextView vstextView = _GetActiveView();
            if (vstextView != null)
            {
                var service = GetService(typeof(SID_MethodBlockHighlightService)) as IMethodBlockHighlightService;
                if (service != null)
                {
                    service.UnhighlightCurrentMethod(vstextView);
                }
            }
        }
    }

    /// <summary>
    /// The package id equals the Guid attribute on the package class; the command set id pairs with
    /// the CmdIDs values in each CommandID built in Initialize.
    /// </summary>
    internal static class Guids
    {
        // ReSharper disable once InconsistentNaming
        public static readonly Guid guidMBHighlighterPkg = new Guid("{BF1CC65D-F38C-49F2-9E7A-57529D2B66BF}");
        public static readonly Guid guidMBHighlighterPkgCmdSet = new Guid("{CAB2A078-C37C-43AD-B7DC-9D0579329D4D}");
    }
}
