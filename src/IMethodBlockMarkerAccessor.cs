/*
 * Contract for marking and unmarking method blocks, addressed either as the current method or as
 * an EnvDTE80 CodeElement2, mostly with a HighlightColor.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE80;
using SyvoRix.VS10X.Common;

namespace SyvoRix.VS10X.MethodBlockMarker
{
    public interface IMethodBlockMarkerAccessor
    {
        void MarkCurrentMethod( HighlightColor color );
        void MarkMethod( CodeElement2 ce, HighlightColor color );
        /// <summary>
        /// Takes no colour, so the colour a timed mark uses is up to the implementation.
        /// </summary>
        void MarkMethodTimed( CodeElement2 ce );
        void MarkMethodTimedSingleOne( CodeElement2 ce );
        void UnmarkCurrentMethod();
        void UnmarkMethod( CodeElement2 ce );
        void UnmarkMethod( CodeElement2 ce, HighlightColor color );
        void UnmarkMethodHistory( CodeElement2 ce );
        void UnmarkAllOfAKind(HighlightColor color);
    }
}
