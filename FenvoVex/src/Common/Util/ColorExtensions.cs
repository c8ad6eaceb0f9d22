namespace FenvoVex.Common.Util
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Mixes a colour with another: amount 0 keeps the colour, 1 gives the other one.
        /// </summary>
        public static Color Blend(this Color color, Color other, double amount)
        {
            float a = (float)amount;
            return new Color(
                color.Red + (other.Red - color.Red) * a,
                color.Green + (other.Green - color.Green) * a,
                color.Blue + (other.Blue - color.Blue) * a,
                color.Alpha + (other.Alpha - color.Alpha) * a);
        }
    }
}
