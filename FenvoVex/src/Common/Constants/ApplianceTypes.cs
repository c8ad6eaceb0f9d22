/*
 * Appliance type names as string constants; match exact text, since StorageHeater holds a space
 * and HeatPumpHWC's value differs from its name.
 */
namespace FenvoVex.Common.Constants
{
    public static class ApplianceTypes
    {
        public const string WaterHeater = "WaterHeater";
        public const string Heating = "Heating";
        public const string QRad = "QRad";
        public const string Quantum = "Quantum";
        public const string StorageHeater = "Storage Heater";
        public const string HeatPumpHWC = "ASHW Cylinder";
    }
}
