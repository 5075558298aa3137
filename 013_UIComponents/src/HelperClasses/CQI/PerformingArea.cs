namespace UIComponents.HelperClasses.CQI
{
    /// <summary>
    /// Member order fixes the implicit values, counting up from 0, so inserting or reordering
    /// members changes any stored numbers.
    /// </summary>
    public enum PerformingArea
    {
        TX_NEW,                 //TX-NEW
        TX_CURR_30,             //TX-CURR
        VISIT_DATA_QUALITY,     //VISIT DATA QUALITY
        TX_CURR_DATA_QUALITY,   //TX_CURR_DATA_QUALITY  
        SAME_DAY_INITIATION,    //Same day initiation
        EARLY_RETENTION,
        _3MMD,                  //3MMD
        /// <summary>
        /// Marked obsolete, so any use of _6MMD produces a compiler warning.
        /// </summary>
        [System.Obsolete("Needs review")]
        _6MMD,                  //6MMD
        APPOINTMENT_ADHERENCE,  // Appointment Adherence
        RECENT_RETENTION,
        DTG_UPTAKE,             //DTG UPTAKE
        PEDIATRIC_ART,          //Pediatrics ART
        IPT_ACHIEVEMENT,        //IPT Achievement
        VIRAL_LOAD_COVERAGE,    //Viral Load Coverage
        VIRAL_LOAD_SUPPRESSION,  //Viral Load Suppresion
        EID_2_MONTHS,
        EID_12_MONTHS,
        _12_MONTH_RETENTION,
    }
}
