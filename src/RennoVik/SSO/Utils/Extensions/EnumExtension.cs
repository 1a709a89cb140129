/*
 * Appends the numeric values of one of four configuration enums, each paired with a TR_
 * translation key, to a caller's list. The enum is picked by the generic type argument, so one
 * call can fill the options of one kind of selection list.
 */
using RennoVik.SSO.Configuration.Enums;
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.Extensions
{
    public static class EnumExtension
    {
        /// <summary>
        /// Adds to the given list and returns that same list, so calls can be chained. Nothing is
        /// cleared first, so calling twice for the same T adds each pair twice. T is only compared
        /// with typeof and never instantiated.
        /// </summary>
        public static IList<KeyValuePair<byte?, string>> GenerateEnumKeyValuePairByCondition<T>(this IList<KeyValuePair<byte?, string>> keyValuePairs)
        {
            // Each pair holds the member cast to a nullable byte and its key, added in the order
            // written here.
            if (typeof(T) == typeof(InstructionFunctionsEnum))
            {
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)InstructionFunctionsEnum.Normal, "TR_NORMAL"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)InstructionFunctionsEnum.ParentPin, "TR_PARENT_PIN"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)InstructionFunctionsEnum.Appointments, "TR_APPOINTMENTS"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)InstructionFunctionsEnum.DisplayResult, "TR_DISPLAY_RESULT"));
            }
            else if (typeof(T) == typeof(PrerequisiteActionsEnum))
            {
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)PrerequisiteActionsEnum.Hide, "TR_HIDE"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)PrerequisiteActionsEnum.Unavailable, "TR_UNAVAILABLE"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)PrerequisiteActionsEnum.AllowOverride, "TR_ALLOW_OVERRIDE"));
            }
            else if (typeof(T) == typeof(SelectionMethodsEnum))
            {
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)SelectionMethodsEnum.Radio, "TR_RADIO"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)SelectionMethodsEnum.Checkbox, "TR_CHECKBOX"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)SelectionMethodsEnum.Dropdown, "TR_DROPDOWN"));
            }
            else if (typeof(T) == typeof(MultipleSelectionsEnum))
            {
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)MultipleSelectionsEnum.Vertical, "TR_VERTICAL"));
                keyValuePairs.Add(new KeyValuePair<byte?, string>((byte?)MultipleSelectionsEnum.Horizontal, "TR_HORIZONTAL"));
            }
            // When T is none of the four enums, the list comes back unchanged.
            return keyValuePairs;
        }
    }
}
