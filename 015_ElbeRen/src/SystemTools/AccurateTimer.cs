/*
 * Wraps Stopwatch ticks: take a timestamp with GetTimeStamp, then pass it to GetDiffSec to get the
 * elapsed seconds.
 */
using System.Diagnostics;

namespace ElbeRen.SystemTools
{
  public static class AccurateTimer
  {
    public static readonly double OneOverFreq = 1.0 / Stopwatch.Frequency;
    public static readonly long Frequency = Stopwatch.Frequency;

    public static long GetTimeStamp()
    {
      return Stopwatch.GetTimestamp();
    }

    /// <summary>
    /// Time diff in sec.
    /// </summary>
    /// <param name="time0"></param>
    /// <returns></returns>
    public static double GetDiffSec(long time0)
    {
      // Multiplies elapsed ticks by 1/Frequency. For example, with a Frequency of 10,000,000, a
      // difference of 25,000,000 ticks gives 2.5 s.
      return (GetTimeStamp()-time0) * OneOverFreq;
    }
  }
}
