/*
 * Move confirmation page variants, numbered 0 to 2 by order.
 */
namespace FenvoVex.Common.Constants
{
    public enum MoveApplianceSuccessPageType
    {
		SingleAppliance,
		MultipleAppliances,
		ZoneDeletedAppliancesMoved
	}
}
