/*
 * Regroups suppressed and unsuppressed counts, keyed by integer ARV id, into totals per ARV object
 * and per category. The three dictionaries come from the caller. The first access to any public
 * property runs OrganizeData, which builds all five cached results at once. An id missing from the
 * code table gets a placeholder ARV in "Unknown Category", which is added to the caller's
 * dictionary itself.
 */
using System.Collections.Generic;
using System.Linq;
using UIComponents.Models;

namespace UIComponents.HelperClasses
{
    public class SpecializedARVCodeOrganizer
    {
        /// <summary>
        /// The caller's dictionary is stored by reference, not copied, so the placeholder entries
        /// that SetValues adds are visible to the caller.
        /// </summary>
        Dictionary<int,ARV> ARV_CODES = null;
        Dictionary<int, int> suppressedCount = null;
        Dictionary<int, int> unsuppressedCount = null;
        public SpecializedARVCodeOrganizer(Dictionary<int,ARV> arvCodes, Dictionary<int, int> suppressedCount, Dictionary<int, int> unsuppressedCount)
        {
            ARV_CODES = arvCodes;
            this.suppressedCount = suppressedCount;
            this.unsuppressedCount = unsuppressedCount;
        }

        Dictionary<string, int> _SuppressedByCategory;
        Dictionary<string, int> _UnsuppressedByCategory;
        Dictionary<ARV, int> _SuppressedByARV;
        Dictionary<ARV, int> _UnsuppressedByARV;



        public Dictionary<string,int> SuppressedByCategory
        {
            get {
                // Each getter checks only its own field, but OrganizeData rebuilds all five, so
                // after the first access the other getters also return cached results.
                if (_SuppressedByCategory == null)
                    OrganizeData();
                return _SuppressedByCategory;
            }
        }
        public Dictionary<string, int> UnsuppressedByCategory
        {
            get
            {
                if (_UnsuppressedByCategory == null)
                    OrganizeData();
                return _UnsuppressedByCategory;
            }
        }
        public Dictionary<ARV, int> SuppressedByARV
        {
            get
            {
                if (_SuppressedByARV == null)
                    OrganizeData();
                return _SuppressedByARV;
            }
        }
        public Dictionary<ARV, int> UnsuppressedByARV
        {
            get
            {
                if (_UnsuppressedByARV == null)
                    OrganizeData();
                return _UnsuppressedByARV;
            }
        }

        /// <summary>
        /// Reads through SuppressedByARV, so this also triggers the lazy build; a category that
        /// matches nothing yields an empty dictionary.
        /// </summary>
        public Dictionary<ARV, int> GetARVSuppressionByCategory(string category)
        {
            Dictionary<ARV, int> suppressedARV = GetARVValueByCategory(SuppressedByARV, category);
            return suppressedARV;
        }

        public Dictionary<ARV, int> GetARVUnsuppressionByCategory(string category)
        {
            Dictionary<ARV, int> unsuppressedARV = GetARVValueByCategory(UnsuppressedByARV, category);
            return unsuppressedARV;
        }

        List<string> _IdentifiedCategories = null;
        public List<string> IdentifiedCategories
        {
            get {
                if (_IdentifiedCategories == null)
                    OrganizeData();
                return _IdentifiedCategories;
            }
        }

        /// <summary>
        /// Order matters: SetValues runs before categories are collected, so the placeholder ARVs
        /// it adds count toward _IdentifiedCategories. Example: codes {1: A in "X", 2: B in "X"}
        /// with suppressed {1:5, 2:3, 9:2} give SuppressedByARV {A:5, B:3, Unknown-9:2}, the
        /// categories X and Unknown Category, and SuppressedByCategory {X:8, Unknown Category:2}.
        /// </summary>
        void OrganizeData()
        {
            _SuppressedByARV = new Dictionary<ARV, int>();
            SetValues(_SuppressedByARV, suppressedCount);
            _UnsuppressedByARV = new Dictionary<ARV, int>();
            SetValues(_UnsuppressedByARV, unsuppressedCount);

            _IdentifiedCategories = new List<string>();
            foreach (KeyValuePair<int,ARV> pair in ARV_CODES)
            {
                ARV arv = pair.Value;
                // Keeps each category once, in the order that ARV_CODES enumerates them.
                if (!_IdentifiedCategories.Contains(arv.Category))
                    _IdentifiedCategories.Add(arv.Category);
            }
            _SuppressedByCategory = new Dictionary<string, int>();
            SetValueByCategory(_SuppressedByCategory, _SuppressedByARV);
            _UnsuppressedByCategory = new Dictionary<string, int>();
            SetValueByCategory(_UnsuppressedByCategory, _UnsuppressedByARV);
        }

        void SetValues(Dictionary<ARV, int> byARVs, Dictionary<int, int> byCounts)
        {
            foreach (KeyValuePair<int, int> pair in byCounts)
            {
                int key = pair.Key;
                int value = pair.Value;

                if (!ARV_CODES.ContainsKey(key))
                {
                    // The placeholder text embeds the id, e.g. key 9 gives Name "Unknown name-9";
                    // every placeholder shares one category.
                    ARV dummyARV = new ARV
                    {
                        Id = key,
                        Name = $"{"Unknown name"}-{key}",
                        Description = $"{"Unknown Description"}-{key}",
                        Combination = $"{"Unknown Combination"}-{key}",
                        Category = "Unknown Category"
                    };
                    ARV_CODES[key] = dummyARV;
                }

                ARV arv = ARV_CODES[key];

                // Counts for equal ARV keys are summed rather than overwritten.
                if (byARVs.ContainsKey(arv))
                    byARVs[arv] += value;
                else
                    byARVs[arv] = value;
            }
        }

        void SetValueByCategory(Dictionary<string, int> byARVCategories, Dictionary<ARV, int> byARVCounts)
        {
            foreach(string category in _IdentifiedCategories)
            {
                // Every identified category starts at 0, so a category with no counts still
                // appears with a zero total.
                byARVCategories[category] = 0;
                foreach (KeyValuePair<ARV, int> value in byARVCounts)
                {
                    ARV arv = value.Key;
                    if(arv.Category == category)
                    {
                        int count = value.Value;
                        byARVCategories[category] += count;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the entries whose Category equals the given string exactly, using ordinal,
        /// case-sensitive string equality.
        /// </summary>
        static Dictionary<ARV, int> GetARVValueByCategory(Dictionary<ARV, int> byARVCounts, string category)
        {
            Dictionary<ARV, int> dictionary = new Dictionary<ARV, int>();
            foreach (KeyValuePair<ARV, int> pair in byARVCounts)
            {
                ARV arv = pair.Key;
                if (arv.Category == category)
                    dictionary[arv] = pair.Value;
            }
            return dictionary;
        }
    }
}
