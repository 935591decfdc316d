/*
 * Integer command identifiers 0x2001 to 0x2005, one per highlight colour plus one for no
 * highlight.
 */
namespace SyvoRix.VS10X.MethodBlockMarker
{
	static class CmdIDs
	{
		public const int cmdidMBHighlighterYellow = 0x2001;
		public const int cmdidMBHighlighterGreen = 0x2002;
		public const int cmdidMBHighlighterCyan = 0x2003;
		public const int cmdidMBHighlighterMagenta = 0x2004;
		public const int cmdidMBHighlighterNone = 0x2005;
	}
}
