/*
 * Carries an audit completion status, an optional results-sent date, and a map from an int key to
 * a string/double pair of particle changes.
 */
using System;
using System.Collections.Generic;

namespace DalbeNia.Web.Models
{
    public class AuditCompleteResponse
    {
        public DateTime? DateResultsSent { get; set; }
        public AuditCompleteStatus AuditCompleteStatus { get; set; }

        public Dictionary<int, KeyValuePair<string, double>> ParticleChanges { get; set; }
    }
}
