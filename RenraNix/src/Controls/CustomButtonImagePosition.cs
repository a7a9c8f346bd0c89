/*
 * Lists the two sides on which a custom button can place its image.
 */
#nullable enable
namespace RenraNix.Controls
{
	public enum CustomButtonImagePosition
	{
		LEFT,
		RIGHT
	}
}
