/*
 * Declares a COM-interop enumeration of project stream kinds.
 */
using System;
using System.Runtime.InteropServices;

namespace mdroapi
{
    [Guid("9DBD0624-B2D2-42BF-BF9E-D79C7C135990"), TypeIdentifier("5fed64a1-38ff-4829-9df1-57a8ce59b43a", "mdroapi.mdroProjectStm_e")]
    public enum mdroProjectStm_e
    {
        mdroProjectStmProcOpts,
        mdroProjectStmPeakLists,
        mdroProjectStmSearchStatus,
        mdroProjectStmRoverBeta,
        mdroProjectStmRover,
        /// <summary>
        /// The explicit 5 continues the implicit numbering, because the members above it run from 0
        /// to 4.
        /// </summary>
        mdroProjectStmPeakListsMetadata = 5
    }
}
