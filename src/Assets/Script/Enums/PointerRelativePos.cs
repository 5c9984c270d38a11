/// <summary>
/// Side of a pointer relative to something, with right as the zero default.
/// </summary>
public enum PointerRelativePos {
	right	=	0,
	left	=	1,
}
