/*
 * A validatable recommendation tied to a sample and an agent. Its comment text is normalised
 * whenever it is set.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Recommendation : BaseValidate
    {
        public int RecID { get; set; }

        private string _comments;
        public string Comments
        {
            get
            {
                return _comments;
            }
            set 
            {
                if (value != null)
                {
                    // Each en dash becomes a hyphen, so "5–10 days" is stored as "5-10 days". Null
                    // is stored as null.
                    value = value.Replace('–', '-');
                }

                // Skips the write when the cleaned text already matches; no change event is raised
                // either way.
                if (!Equals(value, Comments))
                {
                    _comments = value;
                }
            }
        }

        public int SampleID { get; set; }

        public int AgentID { get; set; }

        public bool Active { get; set; }
    }
}
