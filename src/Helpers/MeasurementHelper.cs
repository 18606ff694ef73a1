using System;

namespace obroza.Helpers
{
    public static class MeasurementHelper
    {
        /// <summary>
        /// Converts centimeters to feet and inches.
        /// </summary>
        /// <param name="cm">Total centimeters</param>
        /// <param name="ft">Output feet</param>
        /// <param name="inches">Output inches</param>
        public static void CentimetersToFeetInches(double cm, out int ft, out int inches)
        {
            // 2.54 cm per inch, 12 inches per foot: 180 cm gives 5.905 ft.
            double totalFeet = cm / 2.54 / 12;
            ft = (int)totalFeet;
            // Rounding to the nearest inch: 180 cm gives 5 ft 10.87, so 11 inches.
            inches = (int)Math.Round((totalFeet - ft) * 12);
            // Rounding can reach 12 inches, e.g. 182.6 cm gives 5 ft 11.9; carry it into feet as 6
            // ft 0.
            if (inches == 12)
            {
                ft++;
                inches = 0;
            }
        }

        /// <summary>
        /// Converts feet and inches to centimeters.
        /// </summary>
        /// <param name="ft">Feet</param>
        /// <param name="inches">Inches</param>
        public static double FeetInchesToCentimeters(double ft, double inches)
        {
            return (ft * 12 + inches) * 2.54;
        }
        /// <summary>
        /// Converts pounds (lb) to kilograms (kg).
        /// </summary>
        public static double PoundsToKilograms(double pounds)
        {
            // 2.20462 lb per kg, so 150 lb is about 68.04 kg.
            return pounds / 2.20462;
        }

        /// <summary>
        /// Converts kilograms (kg) to pounds (lb).
        /// </summary>
        public static double KilogramsToPounds(double kg)
        {
            return kg * 2.20462;
        }
    }
}
