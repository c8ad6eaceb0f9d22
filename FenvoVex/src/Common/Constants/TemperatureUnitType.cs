/*
 * Temperature display unit: Celsius 0, the default, or Fahrenheit 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum TemperatureUnitType
    {
        Celsius,
        Fahrenheit
    }
}
