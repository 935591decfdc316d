/*
 * Draws colored rectangles behind method bodies in Visual Studio editor views and keeps them
 * placed as the view scrolls or its text changes. MEF creates the exported listener, which hands
 * each new document view to a manager; the manager wraps the view in a sink that lives until the
 * view closes. Each sink gets one marker per view, stored as a singleton in the view's property
 * bag, and asks it to repaint on every layout change. The marker finds methods through the DTE
 * code model and turns a method's body into a tracking span. It keeps persistent highlights in one
 * list, fading navigation highlights in another, and at most one single fading highlight. Most
 * failures are logged and swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SyvoRix.VS10X.Common;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;

namespace SyvoRix.VS10X.MethodBlockMarker
{
    /// <summary>
    /// Exported through MEF so the editor calls TextViewCreated for every document-role view whose
    /// content type derives from plain text.
    /// </summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class TextViewCreationListener : IWpfTextViewCreationListener
    {
        /// <summary>
        /// Declares the adornment layer that the sink looks up by the same name. Ordering it before
        /// the text layer puts the highlight rectangles behind the characters, so the code stays
        /// readable.
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name("CS10MethodBlockHighlightAdornmentLayer")]
        [Order(Before = PredefinedAdornmentLayers.Text)]
        public AdornmentLayerDefinition MethodBlockHighlightLayerDefinition;
        /// <summary>
        /// MEF fills this in after construction. It is passed through to each marker, which uses it
        /// to find the ITextDocument for a view's buffer.
        /// </summary>
        [Import]
        private ITextDocumentFactoryService _textDocumentFactoryService = null;
        /// <summary>
        /// Stays null when creating the manager throws. TextViewCreated then only logs, and no view
        /// gets highlights.
        /// </summary>
        private TextViewSinkManager sinkManager;
        public TextViewCreationListener()
        {
            try {
                sinkManager = new TextViewSinkManager();
            }
            catch { }
            if(sinkManager == null) {
                Xout.LogInf("MethodBlockMarker.TextViewCreationListener constructor - sinkManager is null");
                return;
            }
        }
        /// <summary>
        /// Called once per new view. Any exception is logged here, so a failure in highlighting
        /// cannot escape into the editor's view creation.
        /// </summary>
        void IWpfTextViewCreationListener.TextViewCreated(IWpfTextView textView)
        {
            try {
                if (sinkManager != null)
                    sinkManager.Add(textView, _textDocumentFactoryService);
                else
                    Xout.LogInf("MethodBlockMarker.TextViewCreationListener.TextViewCreated - sinkManager is null");
            }
            catch (Exception ex) {
                Xout.LogExc(ex);
            }
        }
        /// <summary>
        /// Holds a strong reference to every live sink, so a sink and its event handlers stay alive
        /// for as long as its view is open. A sink is dropped when it raises Closed.
        /// </summary>
        class TextViewSinkManager
        {
            List<TextViewSink> sinks = new List<TextViewSink>();
            /// <summary>
            /// A sink whose constructor throws is discarded and logged, so only sinks that finished
            /// construction are tracked.
            /// </summary>
            public void Add(IWpfTextView textView, ITextDocumentFactoryService textDocumentFactoryService)
            {
                //do not throw exception to prevent "Undo failure while closing IDE"
                try {
                    TextViewSink sink = null;
                    try{ sink = new TextViewSink(textView, textDocumentFactoryService);}
                    catch{}
                    if(sink != null) {
                        // Subscribing before adding means the manager will hear when the view
                        // closes and remove this entry.
                        sink.Closed += _sink_Closed;
                        sinks.Add(sink);
                    } else
                        Xout.LogInf("TextViewSinkManager.Add - sink is null");
                }
                catch (Exception e) {
                    Xout.LogExc(e);
                }
            }
            /// <summary>
            /// Invoked through the sink's Closed event. Removing the sink releases the manager's
            /// reference to it.
            /// </summary>
            void _sink_Closed(object sender, EventArgs e)
            {
                try {
                    TextViewSink sink = sender as TextViewSink;
                    if (sink != null)
                        sinks.Remove(sink);
                    else
                        Xout.LogInf("TextViewSinkManager._sink_Closed - sink is null");
                }
                catch (Exception exc) {
                    Xout.LogExc(exc);
                }
            }
            /// <summary>
            /// Bridges one text view to its marker. It forwards layout changes to the marker's
            /// repaint and detaches itself when the view closes.
            /// </summary>
            class TextViewSink
            {
                private IWpfTextView _textView = null;
                private MethodBlockMarker _marker = null;

                public event EventHandler Closed = null;
                /// <summary>
                /// Returns without subscribing to any view event when the view is null or the
                /// marker cannot be obtained. When only the layer is missing, the events are still
                /// connected, with no marker.
                /// </summary>
                public TextViewSink(IWpfTextView textView, ITextDocumentFactoryService textDocumentFactoryService)
                {
                    try {
                        if(textView == null) {
                            Xout.LogInf("TextViewSink constructor - textView is null");
                            return;
                        }
                        this._textView = textView;
                        // The name must match the layer exported on the listener; otherwise the
                        // lookup finds no layer.
                        IAdornmentLayer layer = _textView.GetAdornmentLayer("CS10MethodBlockHighlightAdornmentLayer");
                        if (layer != null) {
                            // Storing the marker in the view's property bag under a fixed key
                            // means every sink created for the same view shares one marker rather
                            // than building a second set of highlights. The factory runs only on
                            // the first request, and the result is cast back from the accessor
                            // interface to the concrete class.
                            _marker = (MethodBlockMarker)textView.Properties.GetOrCreateSingletonProperty<IMethodBlockMarkerAccessor>(
                                "MethodBlockHighlighter72", () => new MethodBlockMarker(layer, textView, textDocumentFactoryService));
                            if (_marker == null) {
                                Xout.LogInf("TextViewSink constructor - _highlighter is null");
                                return;
                            }
                        } else {
                            Xout.LogInf("TextViewSink constructor - layer is null");
                        }


                        _ConnectAllEvents();

                    }
                    catch (Exception e) {
                        Xout.LogExc(e);
                    }
                }
                private void _ConnectAllEvents()
                {
                    // LayoutChanged fires on scrolling, resizing and text edits, so it drives
                    // every reposition of the highlights.
                    _textView.Closed += new EventHandler(_tv_Closed);
                    _textView.LayoutChanged += new EventHandler<TextViewLayoutChangedEventArgs>(_tv_LayoutChanged);
                }
                private void _DisconnectAllEvents()
                {
                    // A new delegate over the same target and method compares equal to the one
                    // added, so these lines remove the handlers subscribed in _ConnectAllEvents.
                    _textView.Closed -= new EventHandler(_tv_Closed);
                    _textView.LayoutChanged -= new EventHandler<TextViewLayoutChangedEventArgs>(_tv_LayoutChanged);
                }
                /// <summary>
                /// Raises the sink's own Closed first so the manager drops it. It then unhooks from
                /// the view, so the closed view no longer refers to this sink.
                /// </summary>
                void _tv_Closed(object sender, EventArgs e)
                {
                    try {
                        if(Closed != null)
                            Closed(this, new EventArgs());
                        _DisconnectAllEvents();
                    }
                    catch (Exception exc) {
                        Xout.LogExc(exc);
                    }
                }
                /// <summary>
                /// Every layout pass repaints all highlights; the layout arguments are not
                /// inspected.
                /// </summary>
                void _tv_LayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
                {
                    try {
                        _marker.RepaintAll();
                    }
                    catch (Exception exc) {
                        Xout.LogExc(exc);
                    }
                }
                /// <summary>
                /// Owns all highlight rectangles for one view. Persistent marks live in _gizmos and
                /// are found by matching a method's current body span. The timed navigation marks
                /// and the single timed mark are kept apart, so the unmark methods, which search
                /// only _gizmos, never touch them.
                /// </summary>
                private class MethodBlockMarker : IMethodBlockMarkerAccessor
                {
                    private List<HighlightColor> _colorsLefthandOnly = new List<HighlightColor>() {HighlightColor.Blue, HighlightColor.GrayHistory};
                    /// <summary>
                    /// Persistent highlights. The list is created only when the constructor gets
                    /// both a view and a layer, and stays null otherwise.
                    /// </summary>
                    private List<Gizmo> _gizmos = null;
                    private IAdornmentLayer _layer = null;
                    private IWpfTextView _textView = null;
                    /// <summary>
                    /// Supplies the on/off switch read in _RepositionGizmo. When it is null, the
                    /// switch is treated as on.
                    /// </summary>
                    private OptionsService _optionsService = null;
                    ITextDocumentFactoryService _textDocumentFactoryService = null;

                    private const string _opacityCodeBackgroundValueName = "OpacityCodeBackground";
                    private const int _codeMapAlphaDefault = 16;
                    private const int _opacityCodeBackgroundMin = 10;
                    private const int _opacityCodeBackgroundMax = 80;
                    /// <summary>
                    /// Alpha applied to highlight colors, loaded from the registry in the
                    /// constructor. It stays 16 when the setting is missing, unreadable or outside
                    /// 10 to 80.
                    /// </summary>
                    private byte _codeMapAlpha = _codeMapAlphaDefault;

                    #region colors nav
                    /// <summary>
                    /// The one highlight created by MarkMethodTimedSingleOne. Each new call
                    /// replaces it, and it is cleared when it fades.
                    /// </summary>
                    Gizmo _singleOne = null;
                    #endregion //colors
                    /// <summary>
                    /// Magenta highlights from MarkMethodTimed, kept apart from _gizmos until they
                    /// fade away.
                    /// </summary>
                    List<Gizmo> _listHighlightsFromNavigation = new List<Gizmo>();
                    /// <summary>
                    /// Leaves every field at its default when the view or layer is null, so
                    /// MarkCurrentMethod and UnmarkCurrentMethod return early on their null checks.
                    /// </summary>
                    public MethodBlockMarker(IAdornmentLayer layer, IWpfTextView textView, ITextDocumentFactoryService textDocumentFactoryService)
                    {

                        try {
                            if(textView == null || layer == null) {
                                Xout.LogInf("MethodBlockMarker constructor - textView or layer is null");
                                return;
                            }
                                
                            // Read first so the alpha is settled before any highlight can be
                            // created.
                            _ReadOpacityCodeBackgroundSetting();                            
                            _textView = textView;
                            _layer = layer;
                            _gizmos = new List<Gizmo>();
                            _textDocumentFactoryService = textDocumentFactoryService;
                            // The adapter is built here only to fetch the options service; each
                            // mark or unmark call builds a fresh adapter from the buffer.
                            var dteAdapter = new DteAdapter(textView.TextBuffer);
                            _optionsService = dteAdapter.OptionsService;

                        }
                        catch(Exception e) {
                            Xout.LogExc(e);
                        }
                     
                    }
                    /// <summary>
                    /// Reads the per-user opacity value under the code map options key. Example: a
                    /// stored 40 gives alpha 40, a stored 5 or 200 falls outside 10 to 80 and
                    /// yields the default 16, and a missing key also yields 16.
                    /// </summary>
                    void _ReadOpacityCodeBackgroundSetting()
                    {
                        Microsoft.Win32.RegistryKey key = null;
                        string subKeyName = "Software\\SyvoRix\\VS10X\\CodeMap\\Options";
                        try {
                            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKeyName, true);
                        }
                        catch { }
                        if (key == null) {
                            _codeMapAlpha = _codeMapAlphaDefault;
                            return;
                        }
                        int result = _codeMapAlphaDefault;
                        try {
                            // The cast to int throws when the value is stored with another type,
                            // such as a string. That case is logged and the default is kept.
                            result = (int)key.GetValue(_opacityCodeBackgroundValueName, _codeMapAlphaDefault);
                        }
                        catch (Exception e) {
                            Xout.LogExc(e);
                        }
                        if (result < _opacityCodeBackgroundMin || result > _opacityCodeBackgroundMax)
                            result = _codeMapAlphaDefault;
                        // The range check above guarantees the value fits in a byte.
                        _codeMapAlpha = (byte)result;
                        key.Close();
                    }
                    /// <summary>
                    /// Highlights, in the given color, the function that contains the active
                    /// document's selection anchor. It returns quietly when there is no DTE, no
                    /// text document for the buffer or no file code model. When no function is
                    /// found, a message box tells the user.
                    /// </summary>
                    public void MarkCurrentMethod(HighlightColor color)
                    {
                        try {
                            if (_textView == null || _layer == null)
                                return;
                            var dteAdapter = new DteAdapter(_textView.TextBuffer);
                            if (dteAdapter != null) {
                                if (dteAdapter.DTE2 == null)
                                    return;
                                ITextDocument textDocument = null;
                                FileCodeModel2 fileCodeModel = null;
                                // The code model is reached through the ITextDocument for this
                                // buffer, so a buffer without a document stops here.
                                if (_textDocumentFactoryService.TryGetTextDocument(_textView.TextBuffer, out textDocument))
                                    fileCodeModel = dteAdapter.GetTextDocumentFcm(textDocument);
                                if (fileCodeModel == null) {
                                    Xout.LogInf("MethodBlockMarker.MarkCurrentMethod - fileCodeModel is null");
                                    return;
                                }
                                CodeElement2 ce = _GetCurrentCodeElement(fileCodeModel);
                                if (ce != null) {
                                    MarkMethod(ce, color);
                                }else {
                                    System.Windows.MessageBox.Show(
                                        "Could not detect method. Make sure you are inside a method and try again.",
                                        "VS10x Method Block Marker", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }


                            }
                        }
                        catch (Exception ex) {
                            Xout.LogExc(ex);
                        }
                    }
                    /// <summary>
                    /// Gives the method exactly one persistent highlight. A gray history mark is
                    /// ignored when the method already carries red, orange, green or yellow, so
                    /// history never overwrites those colors; it does replace blue, cyan or
                    /// magenta.
                    /// </summary>
                    public void MarkMethod(CodeElement2 ce, HighlightColor color)
                    {
                        try {
                            if (ce == null) {
                                Xout.LogInf("MethodBlockMarker.MarkMethod - ce is null");
                                return;
                            }
                            // UnmarkMethod removes every persistent highlight on the method
                            // whatever its color, so the first color found clears them all and the
                            // later checks find nothing.
                            Action<HighlightColor> unmarkIf = (c) =>
                                {
                                    Gizmo existentGiz = _TryGetGizmo(ce, c);
                                    if(existentGiz != null)
                                        UnmarkMethod(ce);
                                };
                            if(color == HighlightColor.GrayHistory) {
                                if(_TryGetGizmo(ce, HighlightColor.Red) != null)
                                    return;
                                if(_TryGetGizmo(ce, HighlightColor.Orange) != null)
                                    return;
                                if(_TryGetGizmo(ce, HighlightColor.Green) != null)
                                    return;
                                if(_TryGetGizmo(ce, HighlightColor.Yellow) != null)
                                    return;
                            }
                            // After these calls the method has no persistent highlight in any of
                            // the listed colors, so the add below does not stack a second
                            // rectangle on the same body.
                            unmarkIf(HighlightColor.GrayHistory);
                            unmarkIf(HighlightColor.Blue);
                            unmarkIf(HighlightColor.Red);
                            unmarkIf(HighlightColor.Orange);
                            unmarkIf(HighlightColor.Green);
                            unmarkIf(HighlightColor.Yellow);
                            unmarkIf(HighlightColor.Cyan);
                            unmarkIf(HighlightColor.Magenta);
                            // Only a highlight that was actually placed on the layer is tracked.
                            // Creation returns null when the body span cannot be found or the
                            // layer rejects the adornment.
                            Gizmo gizmo = _CreateGizmoFromCeAndAddToLayer(ce,color);                            
                            if (gizmo != null)							
                                _gizmos.Add(gizmo);

                        }
                        catch (Exception ex) {
                            Xout.LogExc(ex);
                        }
                    }
                    /// <summary>
                    /// Shows a short-lived magenta highlight on a method. It is stored only in the
                    /// navigation list, so it coexists with any persistent mark, and several can be
                    /// on screen at once.
                    /// </summary>
                    public void MarkMethodTimed(CodeElement2 ce)
                    {
                        try {
                            if (ce == null) {
                                Xout.LogInf("MethodBlockMarker.MarkMethodTimed - ce is null");
                                return;
                            }
                            
                            Gizmo gizmo = _CreateGizmoFromCeAndAddToLayer(ce, HighlightColor.Magenta);
                            if(gizmo == null) {
                                Xout.LogInf("MarkMethodTimed: gizmo not created, exiting");
                                return;
                            }
                            gizmo.FadedAway += _gizmo_FadedAway;
                            _listHighlightsFromNavigation.Add(gizmo);
                            // This DispatcherTimer constructor starts the timer. After about 200
                            // ms, once the dispatcher is idle, the tick asks the highlight to
                            // fade. The Tag carries the highlight to the handler.
                            System.Windows.Threading.DispatcherTimer timerTimedHighlight = new System.Windows.Threading.DispatcherTimer(
                                new TimeSpan(0, 0, 0, 0, 200),
                                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                _timerTimedHighlight_Tick,
                                System.Windows.Threading.Dispatcher.CurrentDispatcher);
                            timerTimedHighlight.Tag = gizmo;

                        }
                        catch (Exception ex) {
                            Xout.LogExc(ex);
                        }
                    }
                    /// <summary>
                    /// Works like MarkMethodTimed but keeps at most one such highlight: the
                    /// previous one is removed before the new blue one is created.
                    /// </summary>
                    public void MarkMethodTimedSingleOne(CodeElement2 ce)
                    {
                        try {
                            if (ce == null) {
                                Xout.LogInf("MethodBlockMarker.MarkMethodTimedSingleOne - ce is null");
                                return;
                            }
                            if(_singleOne != null)
                            { 
                                // Unhooking first stops the old highlight's later FadedAway from
                                // clearing _singleOne after it already points at the new
                                // highlight.
                                _singleOne.FadedAway -= _singleGizmo_FadedAway;
                                _layer.RemoveAdornment(_singleOne);
                                _singleOne = null;
                            }
                            // Passed as an explicit alpha. _CreateGizmoFromCeAndAddToLayer raises
                            // it to the configured alpha when that is higher, so with a stored 60
                            // the highlight uses 60.
                            byte singleOneColorAlpha = 50;
                            _singleOne = _CreateGizmoFromCeAndAddToLayer(ce, HighlightColor.Blue,singleOneColorAlpha);

                            if(_singleOne == null) {
                                Xout.LogInf("MarkMethodTimedSingleOne: gizmo not created, exiting");
                                return;
                            }
                            _singleOne.FadedAway += _singleGizmo_FadedAway;
                            System.Windows.Threading.DispatcherTimer timerTimedHighlight = new System.Windows.Threading.DispatcherTimer(
                                new TimeSpan(0, 0, 0, 0, 200),
                                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                _timerTimedHighlight_Tick,
                                System.Windows.Threading.Dispatcher.CurrentDispatcher);
                            timerTimedHighlight.Tag = _singleOne;

                        }
                        catch (Exception ex) {
                            Xout.LogExc(ex);
                        }
                    }

                    /// <summary>
                    /// Builds a highlight over the method body and adds it to the layer, returning
                    /// null if any step fails. An explicit alpha of 0 means the configured value is
                    /// used.
                    /// </summary>
                    private Gizmo _CreateGizmoFromCeAndAddToLayer(CodeElement2 ce, HighlightColor color, byte explicitAlpha = 0)
                    {
                        SnapshotSpan? ss= Support.GetCodeElementBodySpan(ce,_textView);
                        if(!ss.HasValue) {
                            Xout.LogInf("MethodBlockMarker._CreateGizmoFromCeAndAddToLayer - ss is null");
                            return null;
                        }
                        // EdgeExclusive tracking keeps text typed right at the body's start or end
                        // outside the span, while edits inside the body stretch or shrink it.
                        ITrackingSpan trackingSpan = _textView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(ss.Value, SpanTrackingMode.EdgeExclusive);
                        if(trackingSpan == null) {
                            Xout.LogInf("MethodBlockMarker._CreateGizmoFromCeAndAddToLayer - trackingSpan is null");
                            return null;
                        }
                        string fullName = ce.FullName;
                        // With a configured alpha of 16, an explicit 0 gives 16 and an explicit 50
                        // gives 50. With a configured 30, an explicit 20 is raised to 30 by the
                        // next check, so the configured alpha acts as a floor.
                        byte codeColorAlpha = explicitAlpha == 0 ? _codeMapAlpha : explicitAlpha ;
                        if(codeColorAlpha < _codeMapAlpha)
                            codeColorAlpha = _codeMapAlpha;
                        Gizmo gizmo = new Gizmo(fullName, trackingSpan, color, codeColorAlpha);
                        // Positioned before it is added, so the rectangle has its size and
                        // visibility from the start.
                        _RepositionGizmo(gizmo,false);                        
                        try {
                            // The method's full name is the adornment tag. With no visual span,
                            // the layer does not drop the adornment when lines are reformatted, so
                            // removal is left to this class.
                            _layer.AddAdornment(AdornmentPositioningBehavior.TextRelative, null, fullName, gizmo, null);
                        }
                        catch {
                            Xout.LogInf("MethodBlockMarker._CreateGizmoFromCeAndAddToLayer - exception when adding adornment");
                            return null;
                        }
                        return gizmo;

                    }
                    /// <summary>
                    /// Runs once per timer. It stops the timer and detaches itself before starting
                    /// the fade, so a timer never fires twice for the same highlight.
                    /// </summary>
                    void _timerTimedHighlight_Tick(object sender, EventArgs e)
                    {
                        try {
                            System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
                            if(timer == null)
                                return;
                            timer.Stop();
                            timer.Tick -= _timerTimedHighlight_Tick;
                            Gizmo gizmo = timer.Tag as Gizmo;
                            if(gizmo == null)
                                return;
                            gizmo.FadeAway();
                        }
                        catch (Exception ex) {
                            Xout.LogExc(ex);
                        }
                    }
                    /// <summary>
                    /// Removes every persistent highlight from the function at the active
                    /// document's selection anchor. A null code element is passed on, and
                    /// UnmarkMethod just logs it.
                    /// </summary>
                    public void UnmarkCurrentMethod()
                    {
                        try {
                            if (_textView == null || _layer == null)
                                return;
                            var dteAdapter = new DteAdapter(_textView.TextBuffer);
                            if (dteAdapter != null) {
                                ITextDocument textDocument = null;
                                FileCodeModel2 fileCodeModel = null;
                                if(_textDocumentFactoryService.TryGetTextDocument(_textView.TextBuffer, out textDocument))
                                    fileCodeModel = dteAdapter.GetTextDocumentFcm(textDocument);
                                if (fileCodeModel == null) {
                                    Xout.LogInf("MethodBlockMarker.UnmarkCurrentMethod - fileCodeModel is null");
                                    return;
                                }
                                CodeElement2 ce = _GetCurrentCodeElement(fileCodeModel);
                                UnmarkMethod(ce);

                            }
                        }
                        catch (Exception ex) {
                            Xout.LogExc(ex);
                        }
                    }
                    /// <summary>
                    /// Removes one given highlight from both the layer and the persistent list, and
                    /// logs any exception instead of throwing.
                    /// </summary>
                    private void _UnmarkMethod(Gizmo gizmo)
                    {
                        if (gizmo == null) {
                            Xout.LogInf("MethodBlockMarker._UnmarkMethod - gizmo is null");
                            return; 
                        }
                        try {
                            _layer.RemoveAdornment(gizmo);
                            _gizmos.Remove(gizmo);

                        }
                        catch {
                            Xout.LogInf("MethodBlockMarker._UnmarkMethod - exception when removing adornment");
                        }

                    }
                    /// <summary>
                    /// Repeatedly looks up a highlight of any color on the method's body and
                    /// removes it until none is left, so duplicates on the same span are all
                    /// cleared.
                    /// </summary>
                    public void UnmarkMethod(CodeElement2 ce)
                    {
                        if (ce == null) {
                            Xout.LogInf("MethodBlockMarker.UnmarkMethod - ce is null");
                            return;
                        }

                        Gizmo gizmo = null;
                        while(true) {
                            gizmo = _TryGetGizmo(ce,HighlightColor.Any);

                            if(gizmo == null)
                                return;
                            try {
                                _layer.RemoveAdornment(gizmo);
                                _gizmos.Remove(gizmo);

                            }
                            catch {
                                Xout.LogInf("MethodBlockMarker.UnmarkMethod - exception when removing adornment");
                            }
                        }
                     }
                    /// <summary>
                    /// Matching highlights are gathered first and removed in a second pass, because
                    /// removing from _gizmos while enumerating it would throw.
                    /// </summary>
                    public void UnmarkAllOfAKind(HighlightColor color)
                    {
                        List<Gizmo> giz = new List<Gizmo>();
                        foreach(Gizmo g in _gizmos) {
                            if(g.IsOfColor(color))
                                giz.Add(g);
                        }
                        foreach(Gizmo g in giz) {
                            try {
                                _layer.RemoveAdornment(g);
                                _gizmos.Remove(g);

                            }
                            catch {
                                Xout.LogInf("MethodBlockMarker._UnmarkMethod - exception when removing adornment");
                            }
                         }

                    }
                    /// <summary>
                    /// Removes the method's persistent highlight only when it has the given color,
                    /// leaving other colors in place.
                    /// </summary>
                    public void UnmarkMethod(CodeElement2 ce, HighlightColor color)
                    {
                        if (ce == null) {
                            Xout.LogInf("MethodBlockMarker.UnmarkMethod - ce is null");
                            return;
                        }

                        Gizmo gizmo = _TryGetGizmo(ce, color);
                        if(gizmo == null)
                            return;
                        if(gizmo.IsOfColor(color)) {
                            try {
                                _layer.RemoveAdornment(gizmo);
                                _gizmos.Remove(gizmo);

                            }
                            catch {
                                Xout.LogInf("MethodBlockMarker._UnmarkMethod - exception when removing adornment");
                            }
                        }
                    }
                    /// <summary>
                    /// Clears only a gray history mark, so a stronger color set on the method
                    /// survives.
                    /// </summary>
                    public void UnmarkMethodHistory(CodeElement2 ce)
                    {
                        if (ce == null) {
                            Xout.LogInf("MethodBlockMarker.UnmarkMethod - ce is null");
                            return;
                        }

                        Gizmo gizmo = _TryGetGizmo(ce, HighlightColor.GrayHistory);
                        if(gizmo == null)
                            return;

                        try {
                            _layer.RemoveAdornment(gizmo);
                            _gizmos.Remove(gizmo);

                        }
                        catch {
                            Xout.LogInf("MethodBlockMarker.UnmarkMethod - exception when removing adornment");
                        }
                    }
                    /// <summary>
                    /// Finds a persistent highlight whose tracked span, mapped to the current
                    /// snapshot, starts and ends exactly where the method body does now. With
                    /// HighlightColor.Any the first span match wins; otherwise matches of other
                    /// colors are skipped and the search continues.
                    /// </summary>
                    private Gizmo _TryGetGizmo(CodeElement2 ce, HighlightColor color)
                    {
                        SnapshotSpan? ss = Support.GetCodeElementBodySpan(ce, _textView);
                        if (!ss.HasValue)  {
                            return null;
                        }
                        foreach (Gizmo d in _gizmos) {
                            Span? span = null;
                            try {
                                // A span that cannot be mapped counts as no match rather than
                                // ending the search.
                                SnapshotSpan currSpan = d.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot);
                                span = currSpan.Span;
                            }
                            catch { }
                            if (span != null && span.Value.Start == ss.Value.Span.Start && span.Value.End == ss.Value.Span.End)
                            {
                                if (color != HighlightColor.Any)
                                {
                                    if (!d.IsOfColor(color))
                                        continue;                                  
                                }                                
                                return d;
                            }                            
                        }
                        return null;
                    }
					/// <summary>
					/// Takes a faded navigation highlight out of its list and off the layer.
					/// </summary>
					void _gizmo_FadedAway(object sender, EventArgs e)
                    {
                        try {
                            Gizmo d = sender as Gizmo;
                            if (d == null)
                                return;
                            _listHighlightsFromNavigation.Remove(d);
                            _layer.RemoveAdornment(d);
                        }
                        catch (Exception exc) {
                            Xout.LogExc(exc);
                        }
                    }
                    /// <summary>
                    /// Ignores the sender and clears whatever _singleOne holds. That is why the old
                    /// highlight's handler is detached before it is replaced.
                    /// </summary>
                    void _singleGizmo_FadedAway(object sender, EventArgs e)
                    {
                        try {
                            if (_singleOne == null)
                                return;                            
                            _layer.RemoveAdornment(_singleOne);
                            _singleOne = null;
                        }
                        catch (Exception exc) {
                            Xout.LogExc(exc);
                        }
                    }

                    /// <summary>
                    /// Asks the code model for the function that contains the anchor of the DTE's
                    /// active document selection. A failing call or cast gives null, as does a
                    /// position outside any function.
                    /// </summary>
                    private CodeElement2 _GetCurrentCodeElement(FileCodeModel2 fileCodeModel)
                    {
                        CodeElement2 ce = null;
                        try {
                            // The selection comes from the active document, not from this view, so
                            // the result depends on which document is active.
                            TextSelection selection = (TextSelection)fileCodeModel.DTE.ActiveDocument.Selection;
                            TextPoint anchor = selection.AnchorPoint;
                            ce = (CodeElement2)fileCodeModel.CodeElementFromPoint(anchor, vsCMElement.vsCMElementFunction);
                        }
                        catch { }
                        if (ce == null) {
                            Xout.LogInf("MethodBlockMarker._GetCurrentCodeElement - ce is null");
                            return null;
                        }                          
                        return ce;
                    }
                    /// <summary>
                    /// Sizes a highlight to fill the viewport width and the visible part of its
                    /// span vertically. A span lying wholly outside the visible lines, or one that
                    /// cannot be mapped to the visual buffer, is hidden rather than moved.
                    /// </summary>
                    private void _RepositionGizmo(Gizmo gizmo,bool onlyVertical)
                    {
                        if (_textView == null)
                            return;
                        double newTop = _textView.ViewportTop;
                        double newBottom = _textView.ViewportBottom;
                        ITextViewLine tvlStart = null;
                        ITextViewLine tvlEnd = null;
                        SnapshotSpan span = gizmo.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot);

                        // An empty span means the method body was deleted, so the rectangle is
                        // taken off the layer.
                        if(span.IsEmpty) {
                            _layer.RemoveAdornment(gizmo);
                            return;
                        }
                        SnapshotPoint startViewportPoint = _textView.TextViewLines.FirstVisibleLine.Start;
                        SnapshotPoint endViewportPoint = _textView.TextViewLines.LastVisibleLine.End;
                        // Example: if the first visible line starts at position 500 and the span
                        // ends at 420, the span lies wholly above the view. The next line makes
                        // the same test for a span wholly below.
                        bool startIsAfterViewport = startViewportPoint.Position > span.End.Position;
                        bool endIsBeforeViewport = endViewportPoint.Position < span.Start.Position;

                        IBufferGraph bufferGraph = _textView.BufferGraph;
                        ITextBuffer visualBuffer = null;

                        if(_textView.TextViewModel != null)
                            visualBuffer = _textView.TextViewModel.VisualBuffer;

                        //mapping now may return null in those cases where scrolling is way too fast, do not worry too much,wait a bit
                        bool map = true;
                        // The span counts as visible when either end maps into the visual buffer.
                        // Only when both ends fail, for example inside collapsed text, is the
                        // rectangle hidden.
                        if(bufferGraph != null && visualBuffer != null) {
                            var mapStart = bufferGraph.MapUpToBuffer(span.Start, PointTrackingMode.Positive, PositionAffinity.Successor, visualBuffer);
                            map = mapStart.HasValue || bufferGraph.MapUpToBuffer(span.End, PointTrackingMode.Positive, PositionAffinity.Successor, visualBuffer).HasValue;
                        }
                        if(startIsAfterViewport || endIsBeforeViewport || !map) { //stop updating, but if needed window resizing does work
                            gizmo.Visibility = System.Windows.Visibility.Hidden;
                            return;
                        }
                        // Top and bottom are clamped to the viewport. Example: with a viewport
                        // from 100 to 700, a start line whose top is 250 and an end line whose
                        // bottom is 900, the rectangle runs from 250 to 700, a height of 450.
                        try {
                            tvlStart = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(span.Start);
                            if(tvlStart != null && tvlStart.Top > _textView.ViewportTop)
                                newTop = tvlStart.Top;
                        }
                        catch { }
                        try {
                            tvlEnd = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(span.End);
                            if(tvlEnd != null && tvlEnd.Bottom < _textView.ViewportBottom)
                                newBottom = tvlEnd.Bottom;
                        }
                        catch { }
                        try {
                            Canvas.SetTop(gizmo, newTop);
                            gizmo.Height = newBottom - newTop;
                            Canvas.SetLeft(gizmo, _textView.ViewportLeft);
                            gizmo.Width = _textView.ViewportWidth;
                        }
                        catch {}

						// Hidden when the options service reports method block highlighting as
						// off; a missing options service leaves it visible.
						gizmo.Visibility = (_optionsService != null && !_optionsService.MethodBlockHighlightEnabled) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;

                    }
                    /// <summary>
                    /// Called on every layout change. Persistent highlights whose span is empty or
                    /// cannot be mapped are dropped, and the rest are repositioned. The navigation
                    /// highlights get the same check, iterating over a copy of their list.
                    /// </summary>
                    public void RepaintAll()
                    {
                        try {
                            List<Gizmo> gizmosToRemove = new List<Gizmo>();
                            foreach (Gizmo gizmo in _gizmos) {
                                SnapshotSpan? currSpan = null;
                                try {
                                    currSpan = gizmo.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot);
                                }
                                catch { }
                                if(!currSpan.HasValue || currSpan.Value.IsEmpty)   
                                    gizmosToRemove.Add(gizmo);
                                else
                                    _RepositionGizmo(gizmo,true);
                            }
                            // Removal happens after the loop because changing _gizmos during its
                            // enumeration would throw.
                            foreach(Gizmo g in gizmosToRemove) {
                                    _gizmos.Remove(g);
                                    _layer.RemoveAdornment(g);
                            }
                            List<Gizmo> timedHighlightsToRemove = new List<Gizmo>();
                            {
                                List<Gizmo> enumCopy = new List<Gizmo>(_listHighlightsFromNavigation);
                                foreach(Gizmo gizmo in enumCopy) {
                                    if(gizmo.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot).IsEmpty)
                                        timedHighlightsToRemove.Add(gizmo);
                                    else
                                        try {
                                            _RepositionGizmo(gizmo,true);
                                        }
                                        catch { }
                                }                                
                            }
                            foreach(Gizmo g in timedHighlightsToRemove) {
                                try {
                                    _listHighlightsFromNavigation.Remove(g);
                                }
                                catch { }
                                _layer.RemoveAdornment(g);
                            }

                        }
                        catch(Exception e) {
                            Xout.LogExc(e);
                        }

                    }
                }
            }
        }
    }
}
