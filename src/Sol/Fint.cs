/*
 * Overlays an int and a float at one offset, so both read the same 32 bits.
 */
using System.Runtime.InteropServices;

namespace Sol
{
	[StructLayout(LayoutKind.Explicit)]
	public struct fint
	{
		[FieldOffset(0)]
		public int i;
		[FieldOffset(0)]
		public float f;
	}
}
