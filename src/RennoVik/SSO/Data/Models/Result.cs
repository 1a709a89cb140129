namespace RennoVik.SSO.Data.Models
{
    /// <summary>
    /// A student's result for one prerequisite course: a number from 0 to 100 or a letter grade.
    /// </summary>
    public class Result
    {
        public string PreReqCode { get; set; }
        public string PreReqResult { get; set; }
    }
}
