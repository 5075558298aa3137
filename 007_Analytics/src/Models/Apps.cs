/*
 * Flag set of applications; each value is a distinct bit, so values combine.
 */
using System;

namespace Analytics.Models {
    [Flags]
    public enum Apps {
        DATA_ANALYTICS = 1,
        DATA_UPLOADER = 2,
        MONTHLY_REPORTER = 4,
        UPDATER = 8
    }

}
