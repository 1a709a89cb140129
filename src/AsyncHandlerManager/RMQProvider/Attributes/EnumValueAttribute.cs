namespace AsyncHandlerManager.RMQProvider.Attributes
{
    /// <summary>
    /// The string an enum member stands for; EnumHelper.GetStringValue reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumValueAttribute : Attribute
    {
        public string Value { get; }

        public EnumValueAttribute(string value)
        {
            Value = value;
        }
    }
}
