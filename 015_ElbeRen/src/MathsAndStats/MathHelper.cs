/*
 * Static helpers for sample statistics, normal and Gaussian curve values, evenly spaced or
 * constant float vectors, array min/max and rounding up to a power of two. The ArrayList deviation
 * subtracts the mean that Average returns, while the array overloads use a one-pass sum and
 * sum-of-squares form; all of them divide by n − 1. No state is kept between calls:
 * GetLinearVectorB only works out a step for GetLinearVector, and NormalDistribution forwards to
 * NormalDensity.
 */
using System;
using System.Collections;


namespace ElbeRen.MathsAndStats
{
    public class MathHelper
    {
        
        /// <summary>
        /// Two passes: Average gives the mean, then the squared deviations are summed and divided
        /// by n − 1. Each element must be a boxed double, because the (Double) unboxing cast throws
        /// for a boxed int or float. A single element gives 0/0, which is NaN.
        /// </summary>
        public static double StandardDeviation(ArrayList num)
        {
            double val = 0.0;
            double avg = Average(num);
            for (int i = 0; i < num.Count; i++)
                val += Math.Pow((Double)(num[i]) - avg, 2);
            double n = System.Convert.ToDouble(num.Count);
            return Math.Sqrt(val / (n - 1));
        }

        /// <summary>
        /// One pass gathers the sum S and the sum of squares Q, then returns sqrt((n·Q − S²) / (n(n
        /// − 1))). For {1, 2, 3}: S = 6, Q = 14, 3·14 − 36 = 6, and 6 / (3·2) = 1, so the result is
        /// 1. One element gives 0/0, which is NaN.
        /// </summary>
        public static double StandardDeviation(double[] num)
        {
            double val = 0.0;
            double val2 = 0.0;
            for (int i = 0; i < num.Length; i++)
            {
                val += num[i];
                val2 += Math.Pow(num[i], 2);
            }
            double n = System.Convert.ToDouble(num.Length * val2 - Math.Pow(val, 2));
            double m = System.Convert.ToDouble(num.Length);
            return Math.Sqrt(n / (m * (m - 1)));
        }
        /// <summary>
        /// Same formula as the double[] overload; it accumulates in double and narrows to float
        /// only on return.
        /// </summary>
        public static float StandardDeviation(float[] num)
        {
            double val = 0.0;
            double val2 = 0.0;
            for (int i = 0; i < num.Length; i++)
            {
                val += num[i];
                val2 += Math.Pow(num[i], 2);
            }
            double n = System.Convert.ToDouble(num.Length * val2 - Math.Pow(val, 2));
            double m = System.Convert.ToDouble(num.Length);
            return (float)Math.Sqrt(n / (m * (m - 1)));
        }


        /// <summary>
        /// Same one-pass formula, taken down column col over every row; col must be below
        /// GetLength(1).
        /// </summary>
        public static double StandardDeviation(double[,] num, int col)
        {
            double val = 0.0;
            double val2 = 0.0;
            int nRow = num.GetLength(0);
            for (int i = 0; i < nRow; i++)
            {
                val += num[i,col];
                val2 += Math.Pow(num[i,col], 2);
            }
            double n = System.Convert.ToDouble(nRow * val2 - Math.Pow(val, 2));
            double m = System.Convert.ToDouble(nRow);
            return Math.Sqrt(n / (m * (m - 1)));
        }





        /// <summary>
        /// Divides the sum by the length, so an empty array gives 0/0, which is NaN; the other
        /// Average overloads behave the same.
        /// </summary>
        public static double Average(double[] num)
        {
            double val = 0.0;

            for (int i = 0; i < num.Length; i++)
            {
                val += num[i];
            }
            double avg = val / System.Convert.ToDouble(num.Length);

            return avg;
        }
        public static float Average(float[] num)
        {
            double val = 0.0;

            for (int i = 0; i < num.Length; i++)
            {
                val += num[i];
            }
            double avg = val / System.Convert.ToDouble(num.Length);

            return (float)avg;
        }
        /// <summary>
        /// The ints are summed into a double, so a long array cannot overflow an int total.
        /// </summary>
        public static double Average(int[] num)
        {
            double val = 0.0;

            for (int i = 0; i < num.Length; i++)
            {
                val += num[i];
            }
            double avg = val / System.Convert.ToDouble(num.Length);

            return avg;
        }

        public static double Average(System.Collections.ArrayList num)
        {
            double val = 0.0;

            for (int i = 0; i < num.Count; i++)
                val += (Double)(num[i]);

            double avg = val / System.Convert.ToDouble(num.Count);
            
            return avg;
        }

      
        /// <summary>
        ///  Normal Distribution function http://en.wikipedia.org/wiki/Normal_distribution
        ///  
        ///  
        ///  Please note that the gauss function is different from the normal distribution described above.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="mean"></param>
        /// <param name="deviation"></param>
        /// <returns></returns>
        public static double NormalDistribution(double x, double mean, double deviation)
        {
            return NormalDensity(x, mean, deviation);
        }



        /// <summary>
        /// http://en.wikipedia.org/wiki/Probability_density_function
        ///  
        /// Please note that the gauss function is different from the normal distribution described above.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="mean"></param>
        /// <param name="deviation"></param>
        /// <returns></returns>
        private static double NormalDensity(double x, double mean, double deviation)
        {
            // Height of the N(mean, deviation²) curve: exp(−z²/2) / (√(2π)·deviation), with z = (x
            // − mean)/deviation. At x = mean with deviation 1 this is about 0.3989; it is a
            // density, not a cumulative probability.
            return (Math.Exp(-((Math.Pow((x - mean) / deviation, 2d)) / 2.0)) / Math.Sqrt(2.0 * Math.PI) / deviation);
        }
        
        /// <summary>
        /// http://en.wikipedia.org/wiki/Gauss_function
        /// 
        /// Please note that the gauss/is different from the normal distribution described above that can also be called gaussian.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="mean"></param>
        /// <param name="deviation"></param>
        /// <returns></returns>
        public static double GaussBell(double x, double mean, double deviation)
        {
            //http://en.wikipedia.org/wiki/Gaussian_function
            return (Math.Exp(-((Math.Pow((x - mean) / deviation, 2d)) / 2.0)));
        }

        /// <summary>
        /// Built by repeated addition, so element i equals start + i·delta only up to float
        /// rounding that builds up along the array. Start 0, delta 0.5 and 4 elements give {0, 0.5,
        /// 1, 1.5}.
        /// </summary>
        public static float[] GetLinearVector(float startVal, float deltaSteps, int numberOfElements)
        {
            float[] A = new float[numberOfElements];
            float val = startVal;
            for (int i = 0; i < numberOfElements; i++)
            {
                A[i] = val;
                val += deltaSteps;
            }

            return A;
        }

        public static float[] GetLinearVectorB(float startVal, float endVal, int numberOfElements)
        {
            // Spreading the span over numberOfElements − 1 gaps puts the last element on endVal: 0
            // to 1 with 5 elements gives a step of 0.25. With one element the float division by
            // zero does not throw, and only startVal is stored.
            float deltaSteps = (endVal-startVal)/(numberOfElements-1);
            return GetLinearVector(startVal, deltaSteps, numberOfElements);
        }

        /// <summary>
        /// This method could be used to create a constant vector
        /// to be added or subtracted to/from another vector.
        /// Each value in the returned  vector  will have the spesified value.
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="numberOfElements"></param>
        /// <returns></returns>
        public static float[] GetConstValueVectorB(float aValue, int numberOfElements)
        {
            float[] A = new float[numberOfElements];
            

            for (int i = 0; i < numberOfElements; i++)
            {
                A[i] = aValue;
            }

            return A;
        }

        
        public unsafe static void FindMinMax(Double[] data, out double min, out double max)
        {
            int dataLength = data.Length;
            // 
            // Unsafe pointer block for speed
            // 
            fixed (Double* dataAddress = data)
            {
                Double* pointer = dataAddress;
                // The first element seeds both min and max, so at least one element is needed. The
                // else-if is enough, because a value that raises max cannot also be below min. For
                // {3, 1, 5}: 3/3, then min 1, then max 5.
                max = *pointer;
                min = *pointer;
                for (int i = 0; i < dataLength; i++)
                {
                    if (*pointer > max)
                    {
                        max = *pointer;
                    }
                    else if (*pointer < min)
                    {
                        min = *pointer;
                    }
                    pointer++;
                }
            }
        }

        /// <summary>
        /// Get the next power of two, from an integer.
        /// </summary>
        /// <param name="aValue"></param>
        /// <returns></returns>
        public static int NextPowerOfTwo(int aValue)
        {
            // http://www.mathworks.com/help/techdoc/ref/nextpow2.html
            double valueLog2 = aValue;

            // Takes the ceiling of log2 and raises 2 to it: 5 gives about 2.32, ceiling 3, result
            // 8; 1 gives 2^0 = 1; 0 gives log −∞ and 2^−∞ = 0.
            int result = (int)Math.Pow(2, Math.Ceiling(Math.Log(valueLog2, 2)));
            
       
            return result;
        }

    }
}
