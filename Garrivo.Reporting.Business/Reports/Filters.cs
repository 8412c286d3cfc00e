/*
 * Holds the date range and the per-field id selections that ReportBase.CreateCommand turns into
 * the conditions of a report query.
 */
using System;
using System.Collections.Generic;
using Garrivo.Reporting.Business.AdvancedFind;
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business.Reports
{
    public class Filters
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateFilterOptionEnum DateFilterOption { get; set; }

        /// <summary>
        /// The selected ids of each filter field of AdvancedFindManager.
        /// </summary>
        public Dictionary<string, int[]> Selections { get; } = new Dictionary<string, int[]>();

        /// <summary>
        /// Replaces any earlier server selection rather than merging with it. An empty array
        /// matches no rows, because ANY over an empty array is false.
        /// </summary>
        public void SetSingleSelectionServer(int[] serverIds)
        {
            Selections[AdvancedFindManager.ServerField] = serverIds;
        }

        public void SetSingleSelectionUser(int[] userIds)
        {
            Selections[AdvancedFindManager.UserField] = userIds;
        }
    }
}
