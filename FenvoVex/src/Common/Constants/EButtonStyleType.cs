/*
 * Button styles numbered by declaration order, so inserting a member shifts every later value.
 */
namespace FenvoVex.Common.Constants
{
    public enum EButtonStyleType
    {
        Primary,
        Secondary,
        Transparent,
        Delete,
        Disabled,
		LightText,
		SecondaryWhiteTextWithRedBorder,
        TransparentWhiteText,
        Link
	}
}
