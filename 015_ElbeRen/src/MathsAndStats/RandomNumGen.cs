/*
 * Holds one process-wide Random, seeded from the tick count; SetSeed replaces both the seed and
 * the generator, so that later draws through Ran repeat.
 */
using System;

namespace ElbeRen.MathsAndStats
{
    public static class RandomNumGen
    {

      
       static private int seed = Environment.TickCount;
       static private Random ran = new Random(seed);


       public static void SetSeed(int aSeed)
       {
           seed = aSeed;
           ran = new Random(aSeed);
       }


       public static Random Ran
       {
           get { return ran; }
       }

       public static int Seed
       {
           get
           {
               return seed;
           }
          
       }

    }
}
