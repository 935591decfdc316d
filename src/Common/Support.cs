using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace SyvoRix.VS10X.Common
{
    public static class Support
    {
        /// <summary>
        /// Finds the IWpfTextView behind the legacy view through the IWpfTextViewHost its
        /// IVsUserData holds, then looks it up as the overload below does.
        /// </summary>
        public static T TryGetObjectFromTextView<T>(IVsTextView vstextView, Dictionary<IWpfTextView, T> cache, string key) where T : class
        {
            var userData = vstextView as IVsUserData;
            if (userData == null)
                return null;
            object holder;
            var guidViewHost = DefGuidList.guidIWpfTextViewHost;
            userData.GetData(ref guidViewHost, out holder);
            var viewHost = holder as IWpfTextViewHost;
            return viewHost == null ? null : TryGetObjectFromTextView(viewHost.TextView, cache, key);
        }

        /// <summary>
        /// The object cached for the view, else the one stored in the view's Properties under the
        /// key, which is then cached until the view closes; null for a null view or when none is stored.
        /// </summary>
        public static T TryGetObjectFromTextView<T>(IWpfTextView textView, Dictionary<IWpfTextView, T> cache, string key) where T : class
        {
            if (textView == null)
                return null;
            T obj;
            if (cache.TryGetValue(textView, out obj))
                return obj;
            if (!textView.Properties.TryGetProperty(key, out obj))
                return null;
            cache[textView] = obj;
            textView.Closed += (sender, e) => cache.Remove(textView);
            return obj;
        }

        /// <summary>
        /// The body of the code element in the view's current snapshot; null when the element has
        /// no body or its points cannot be had.
        /// </summary>
        public static SnapshotSpan? GetCodeElementBodySpan(CodeElement2 ce, IWpfTextView textView)
        {
            try
            {
                ITextSnapshot snapshot = textView.TextBuffer.CurrentSnapshot;
                TextPoint start = ce.GetStartPoint(vsCMPart.vsCMPartBody);
                TextPoint end = ce.GetEndPoint(vsCMPart.vsCMPartBody);
                return new SnapshotSpan(_ToSnapshotPoint(snapshot, start), _ToSnapshotPoint(snapshot, end));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// TextPoint lines and offsets count from 1.
        /// </summary>
        private static SnapshotPoint _ToSnapshotPoint(ITextSnapshot snapshot, TextPoint point)
        {
            return snapshot.GetLineFromLineNumber(point.Line - 1).Start + (point.LineCharOffset - 1);
        }
    }
}
