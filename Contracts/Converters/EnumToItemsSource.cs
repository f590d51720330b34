/*
 * XAML markup extension that turns an enum type into a sequence of items, each pairing a value
 * with a display name. The result is meant to serve as an ItemsSource. The display name is the
 * text of the first DescriptionAttribute on the enum field, or the value's name when the field has
 * none.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace Contracts.Converters
{
    public class EnumToItemsSource : MarkupExtension
    {
        private readonly Type _type;

        public EnumToItemsSource(Type type)
        {
            _type = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The query builds anonymous objects, so bindings must refer to the property names
            // Value and DisplayName.
            return from Enum e in Enum.GetValues(_type)
                   select new { Value = e, DisplayName = GetDescription(e) };
        }

        public string GetDescription(Enum value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string description = value.ToString();
            // The field is looked up by the value's name, so a value with no named member, such as
            // a combined flags value, finds no field and throws.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(description).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
                description = attributes[0].Description;

            return description;
        }
    }
}
