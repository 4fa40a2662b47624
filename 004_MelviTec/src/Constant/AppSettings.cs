/*
 * Text size choices, numbered 0 to 2 from normal to largest.
 */
namespace MelviTec.Constant
{
    public class AppSettings
    {
        public enum TextSize
        {
            Normal = 0,
            Larger = 1,
            Largest = 2,
        }
    }
}
