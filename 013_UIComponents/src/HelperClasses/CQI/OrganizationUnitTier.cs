/*
 * Collects CQI task results for one organization unit and builds, on first read, a list with one
 * result per facility plus per-council and per-region totals. The constructor only stores the raw
 * results. The site, council and region properties each build their cache the first time they are
 * read. Council and region totals both read ComponentSites, so they sum one result per facility
 * using TaskResultsCQIData's + operator. GetCouncilSite separately counts prioritization entries
 * by council id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;

namespace UIComponents.HelperClasses.CQI
{
    public class OrganizationUnitTier
    {
        /// <summary>
        /// Each list is filled together with its dictionary: sites with _FacilityData, councils
        /// with _CouncilData, and regions with _RegionData.
        /// </summary>
        List<TaskResultsCQIData> _ComponentSites;
        List<TaskResultsCQIData> _RawComponentSites;
        List<TaskResultsCQIData> _ComponentCouncils;
        List<TaskResultsCQIData> _ComponentRegions;
        List<OrganizationUnitPrioritization> _OrganizationUnitPrioritizations;
        Dictionary<Facility, TaskResultsCQIData> _FacilityData;
        Dictionary<OrganizationUnit, TaskResultsCQIData> _CouncilData;
        Dictionary<OrganizationUnit, TaskResultsCQIData> _RegionData;

        /// <summary>
        /// This constructor leaves the raw results and prioritizations null, so FacilityData, the
        /// council and region properties, and GetCouncilSite need the other constructor.
        /// </summary>
        public OrganizationUnitTier() { }
        public OrganizationUnitTier(List<TaskResultsCQIData> rawSiteDatas, OrganizationUnit organizationUnit, List<OrganizationUnitPrioritization> organizationUnitPrioritizations)
        {
            _RawComponentSites = rawSiteDatas;
            _OrganizationUnitPrioritizations = organizationUnitPrioritizations;
            OrganizationUnit = organizationUnit;
        }

        /**********
        * PUBLIC *
        **********/
        public OrganizationUnit OrganizationUnit { get; set; }
        /// <summary>
        /// Neither Tier nor Count is set or read elsewhere in this class.
        /// </summary>
        public int Tier { get; set; }
        public int Count { get; set; }
        public List<TaskResultsCQIData> ComponentSites
        {
            get
            {
                // When there are no raw results, the build is skipped and null is returned rather
                // than an empty list.
                if (_ComponentSites == null && _RawComponentSites != null)
                    OrganizeComponentSites();

                return _ComponentSites;
            }
            private set { _ComponentSites = value; }
        }
        public List<OrganizationUnitPrioritization> OrganizationUnitPrioritizations { get; private set; }
        public List<TaskResultsCQIData> ComponentCouncils
        {
            get
            {
                if (_ComponentCouncils == null)
                    OrganizeComponentCouncils();

                return _ComponentCouncils;
            }
        }

        public List<TaskResultsCQIData> ComponentRegions
        {
            get
            {
                if (_ComponentRegions == null)
                    OrganizeComponentRegions();

                return _ComponentRegions;
            }
        }

        public Dictionary<Facility, TaskResultsCQIData> FacilityData
        {
            get
            {
                // Unlike ComponentSites, this getter builds without checking for raw results, so
                // it needs the raw list to be set.
                if (_FacilityData == null)
                    OrganizeComponentSites();

                return _FacilityData;
            }
        }

        public Dictionary<OrganizationUnit, TaskResultsCQIData> CouncilData
        {
            get
            {
                if (_CouncilData == null)
                    OrganizeComponentCouncils();

                return _CouncilData;
            }
        }
        
        public Dictionary<OrganizationUnit, TaskResultsCQIData> RegionData
        {
            get
            {
                if (_RegionData == null)
                    OrganizeComponentRegions();

                return _RegionData;
            }
        }

        /// <summary>
        /// Keeps one result per facility, the latest received. Grouping and the dictionary keys
        /// rely on Facility's equality.
        /// </summary>
        void OrganizeComponentSites()
        {
            // Group by facility
            var groupedByFacility = _RawComponentSites.GroupBy(s => s.Facility).Select(sd => sd).ToList();
            _ComponentSites = new List<TaskResultsCQIData>();
            _FacilityData = new Dictionary<Facility, TaskResultsCQIData>();

            foreach (var currentFacility in groupedByFacility)
            {
                // Get the results within each facility, newest first by date
                var facilityData = currentFacility.OrderByDescending(f => f.DateReceived).GroupBy(f => f.Facility).Select(fd => fd).ToList();

                // Count each facility as an individual site
                foreach (var f in facilityData)
                {
                    var firstInGroup = f.First();
                    // Each facility produces exactly one group, so this assignment never
                    // overwrites an earlier entry.
                    _FacilityData[f.Key] = firstInGroup;
                    _ComponentSites.Add(firstInGroup);
                }
            }
        }

        void OrganizeComponentCouncils()
        {
            // Councils and regions are built from the latest-per-facility sites, so superseded
            // duplicate results never add to a total.
            var groupedByCouncil = ComponentSites.GroupBy(s => s.Facility.Council).Select(cd => cd).ToList();
            _ComponentCouncils = new List<TaskResultsCQIData>();
            _CouncilData = new Dictionary<OrganizationUnit, TaskResultsCQIData>();

            foreach (var currentCouncil in groupedByCouncil)
            {
                // The total starts at null, so each council's first site reaches the + operator
                // with a null left operand. A council with three sites ends up holding site1 +
                // site2 + site3.
                TaskResultsCQIData taskResult = null;

                foreach (var currentSite in currentCouncil)
                {
                    taskResult += currentSite;
                    // Every site is added, so ComponentCouncils holds the same results as
                    // ComponentSites, reordered by council.
                    _ComponentCouncils.Add(currentSite);
                }
                _CouncilData[currentCouncil.Key] = taskResult;
            }
        }

        void OrganizeComponentRegions()
        {
            // Regions are handled like councils but keyed on Facility.Region, so a site counts
            // once under its council and once under its region.
            var groupedByRegion = ComponentSites.GroupBy(s => s.Facility.Region).Select(cd => cd).ToList();
            _ComponentRegions = new List<TaskResultsCQIData>();
            _RegionData = new Dictionary<OrganizationUnit, TaskResultsCQIData>();

            foreach (var currentRegion in groupedByRegion)
            {
                TaskResultsCQIData taskResult = null;
                
                foreach (var currentSite in currentRegion)
                {
                    taskResult += currentSite;
                    // ComponentRegions ends up holding the same results as ComponentSites,
                    // reordered by region.
                    _ComponentRegions.Add(currentSite);
                }
                _RegionData[currentRegion.Key] = taskResult;
            }
        }
        
        
        //---- HELPER METHODS ----//
        
        public int GetCouncilSite(int councilId)
        {
            // This counts prioritization entries, not distinct facilities, so two entries for one
            // facility in the council count as two.
            var allCouncils = _OrganizationUnitPrioritizations.Where(u => u.Facility.CouncilId == councilId).Count();
            return allCouncils;
        }
        
        
    }
}
