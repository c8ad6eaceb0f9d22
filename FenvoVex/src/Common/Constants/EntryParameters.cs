using System.Runtime.CompilerServices;

namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// Keys of navigation parameters. ToString() gives the key as the receiving view models read it:
    /// the name in camelCase (HubId gives "hubId").
    /// </summary>
    public sealed class EntryParameters
    {
        public static readonly EntryParameters Appliance = new();
        public static readonly EntryParameters ApplianceId = new();
        public static readonly EntryParameters ApplianceInfo = new();
        public static readonly EntryParameters ApplianceOverview = new();
        public static readonly EntryParameters DeleteSuccessMode = new();
        public static readonly EntryParameters HubId = new();
        public static readonly EntryParameters ItemName = new();
        public static readonly EntryParameters LoadData = new();
        public static readonly EntryParameters Mode = new();
        public static readonly EntryParameters RefreshAppliance = new();
        public static readonly EntryParameters SelectedAppliance = new();
        public static readonly EntryParameters Title = new();
        public static readonly EntryParameters ZoneId = new();

        private readonly string _key;

        private EntryParameters([CallerMemberName] string name = null)
        {
            _key = char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        public override string ToString() => _key;
    }
}
