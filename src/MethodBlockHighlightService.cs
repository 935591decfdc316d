/*
 * Routes highlight and unhighlight requests for an editor view, given either as an IVsTextView or
 * as an IWpfTextView, to a per-view object implementing IMethodBlockMarkerAccessor. Both private
 * helpers look that object up through Support.TryGetObjectFromTextView with the shared dictionary
 * and a fixed key, then call MarkCurrentMethod or UnmarkCurrentMethod. The four highlight entry
 * points catch and log exceptions; ShowInfo opens the FInfo dialog modally.
 */
using System;
using System.Collections.Generic;
using SyvoRix.VS10X.Common;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace SyvoRix.VS10X.MethodBlockMarker
{
    public class MethodBlockHighlightService : IMethodBlockHighlightService
    {
        /// <summary>
        /// Passed to each lookup in both helpers, so all views handled by this instance share one
        /// dictionary.
        /// </summary>
        private Dictionary<IWpfTextView, IMethodBlockMarkerAccessor> _highlighters;

        public MethodBlockHighlightService()
        {
            try
            {
                _highlighters = new Dictionary<IWpfTextView, IMethodBlockMarkerAccessor>();
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        public void HighlightCurrentMethod(IVsTextView vstextView, HighlightColor color)
        {
            try
            {
                _AddOrRemoveHighlight(vstextView, false, color);
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        public void HighlightCurrentMethod(IWpfTextView textView, HighlightColor color)
        {
            try
            {
                _AddOrRemoveHighlight(textView, false, color);
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        public void UnhighlightCurrentMethod(IVsTextView vstextView)
        {
            try
            {
                // On removal the color is ignored, so Plug only fills the parameter.
                _AddOrRemoveHighlight(vstextView, true, HighlightColor.Plug);
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        public void UnhighlightCurrentMethod(IWpfTextView textView)
        {
            try
            {
                _AddOrRemoveHighlight(textView, true, HighlightColor.Plug);
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        public void ShowInfo()
        {
            // The using block disposes the form after ShowDialog returns.
            using (var info = new FInfo())
            {
                info.ShowDialog();
            }
        }

        private void _AddOrRemoveHighlight(IVsTextView vstextView, bool isRemove, HighlightColor color)
        {
            // A result that is null or not an IMethodBlockMarkerAccessor is logged at info level
            // and the request is dropped.
            var highlighter = Support.TryGetObjectFromTextView(vstextView, _highlighters, "MethodBlockHighlighter72") as IMethodBlockMarkerAccessor;
            if (highlighter != null)
            {
                if (!isRemove)
                    highlighter.MarkCurrentMethod(color);
                else
                    highlighter.UnmarkCurrentMethod();
            }
            else
                Xout.LogInf("MethodBlockMarkerService.AddOrRemoveHighlighting - highlighter is null");
        }

        /// <summary>
        /// Same steps as the IVsTextView overload, for a view that is already an IWpfTextView.
        /// </summary>
        private void _AddOrRemoveHighlight(IWpfTextView textView, bool isRemove, HighlightColor color)
        {
            var highlighter = Support.TryGetObjectFromTextView(textView, _highlighters, "MethodBlockHighlighter72") as IMethodBlockMarkerAccessor;
            if (highlighter != null)
            {
                if (!isRemove)
                    highlighter.MarkCurrentMethod(color);
                else
                    highlighter.UnmarkCurrentMethod();
            }
            else
                Xout.LogInf("MethodBlockMarkerService.AddOrRemoveHighlighting - highlighter is null");
        }
    }
}
