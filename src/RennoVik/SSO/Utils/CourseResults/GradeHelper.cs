/*
 * Supplies the fifteen letter grades from A+ down to E-; every call returns the same shared list
 * instance.
 */
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.CourseResults
{
    public static class GradeHelper
    {
        public static List<string> GetValidGrades()
        {
            return GradeOrder;
        }

        // Ordered A+ to E-
        private static readonly List<string> GradeOrder = new()
        {
        "A+", "A", "A-",
        "B+", "B", "B-",
        "C+", "C", "C-",
        "D+", "D", "D-",
        "E+", "E", "E-"
    };
    }
}
