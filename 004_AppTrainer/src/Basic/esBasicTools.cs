/*
 * Clamps a double into the int range, then rounds it to an int.
 */
using System;

namespace AppTrainer.Basic
{
    public class esBasicTools
    {
       
        public static int ConvertClean(double d1)
        {
            // Convert.ToInt32 rounds half to even, so 2.5 gives 2.
            return d1 > 0
                ? Convert.ToInt32(Math.Min(d1, Convert.ToDouble(int.MaxValue)))
                : Convert.ToInt32(Math.Max(d1, Convert.ToDouble(int.MinValue)));
        }

    }
}
