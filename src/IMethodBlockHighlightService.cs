/*
 * Contract for highlighting or unhighlighting the current method in an editor view; each operation
 * takes either an interop IVsTextView or a WPF IWpfTextView.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Runtime.InteropServices;
using SyvoRix.VS10X.Common;

namespace SyvoRix.VS10X.MethodBlockMarker
{
	/// <summary>
	/// The fixed GUID gives the interface a stable COM identity.
	/// </summary>
	[Guid( "CAA207E6-0807-4272-8E8E-85BB8781ED83" )]
	public interface IMethodBlockHighlightService
	{
		void HighlightCurrentMethod( IVsTextView vstextView, HighlightColor color );
		void HighlightCurrentMethod( IWpfTextView textView, HighlightColor color );
		void UnhighlightCurrentMethod( IVsTextView vstextView );
		void UnhighlightCurrentMethod( IWpfTextView textView );
		void ShowInfo();
	}
}
