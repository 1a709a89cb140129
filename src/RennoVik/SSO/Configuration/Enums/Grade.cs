namespace RennoVik.SSO.Configuration.Enums
{
    /// <summary>
    /// A better grade has the larger number, because prerequisite formulas compare these numbers:
    /// "ENG&gt;=C" holds for a B.
    /// </summary>
    public enum Grade
    {
        E_Minus = 1,
        E = 2,
        E_Plus = 3,
        D_Minus = 4,
        D = 5,
        D_Plus = 6,
        C_Minus = 7,
        C = 8,
        C_Plus = 9,
        B_Minus = 10,
        B = 11,
        B_Plus = 12,
        A_Minus = 13,
        A = 14,
        A_Plus = 15
    }
}
