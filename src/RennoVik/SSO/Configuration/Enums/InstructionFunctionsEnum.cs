/*
 * Instruction function kinds stored as bytes 1 to 4; no member is 0.
 */
namespace RennoVik.SSO.Configuration.Enums
{
    public enum InstructionFunctionsEnum : byte
    {
        Normal = 1,
        ParentPin = 2,
        Appointments = 3,
        DisplayResult = 4
    }
}
