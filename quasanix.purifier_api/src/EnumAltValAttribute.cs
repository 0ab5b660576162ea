using System;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Gives an enum member another name to show (for example "m/z") and, optionally, a
    /// description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumAltValAttribute : Attribute
    {
        public EnumAltValAttribute(string value)
            : this(value, null)
        {
        }

        public EnumAltValAttribute(string value, string description)
        {
            Value = value;
            Description = description;
        }

        public string Value { get; private set; }
        public string Description { get; private set; }
    }
}
