/*
 * Animation curve kinds for AnimVar, each stored in one byte.
 */
namespace Sol
{
	public enum AnimType : byte
	{
		LINEAR = 0,
		QUADS = 1,
		QUADE = 2,
		QUADSE = 3,
		TRIGS = 4,
		TRIGE = 5,
		TRIGSE = 6,
		Hermite = 7,
		Instant = 8
	}
}
