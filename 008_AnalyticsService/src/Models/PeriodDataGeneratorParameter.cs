/*
 * Bundles a DacDbContext, string-keyed queries and the global configurations so they travel
 * together as one generator parameter.
 */
using CoreComponents.Models;
using DataModels.Databases;
using DataModels.Models.Reporting;
using System.Collections.Generic;

namespace Analytics.Service.Models
{
    public class PeriodDataGeneratorParameter
    {
        public DACDbContext DacDbContext { get; set; }
        public Dictionary<string, Query> Queries { get; set; }
        public GlobalConfigurations GlobalConfigurations { get; set; }
    }
}
