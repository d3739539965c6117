/*
 * Field-only attribute giving a preference's group, rank, editor type and default value.
 */
using System;

namespace Sollavo.Core.Preferences
{
    [AttributeUsage(AttributeTargets.Field)]
    public class PreferenceAttribute : Attribute
    {
        public string Group { get; set; }

        public double Rank { get; set; }

        public Type UIEditorType { get; set; }

        public object DefaultValue { get; set; }
    }
}
