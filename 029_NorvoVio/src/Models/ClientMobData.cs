/*
 * One point of a mob's series: a nullable sample count, a date as text, and its DateTime value.
 */
using System;

namespace NorvoVio.Models
{
    public class ClientMobData
    {
        public int? SampleCount { get; set; }
        public string Date { get; set; }
        public DateTime DateValue { get; set; }
    }
}
