/// <summary>
/// Different types of animation a menu can take while coming into scene.
/// </summary>
public enum MenuAnimType {
	none	=	0,
	fadeIn	=	10,
	moveUp	=	20,
}
