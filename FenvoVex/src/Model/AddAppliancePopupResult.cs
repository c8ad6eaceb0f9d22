/*
 * Carries what the add-appliance dialog returns: its result code, plus the appliance and the
 * overview that go with that result.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model;

public class AddAppliancePopupResult
{
    public EAddApplianceDialogResult Result { get; set; }
    public Appliance Appliance { get; set; }
    public ApplianceOverview ApplianceOverview { get; set; }
}
