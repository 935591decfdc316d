using System.Runtime.InteropServices;

namespace SyvoRix.VS10X.MethodBlockMarker
{
	/// <summary>
	/// Service id under which the package registers MethodBlockHighlightService and other
	/// components ask for IMethodBlockHighlightService.
	/// </summary>
	[Guid( "A43002B7-34BF-457E-B1B5-BAC1DAC01E25" )]
	public interface SID_MethodBlockHighlightService
	{
	}
}
