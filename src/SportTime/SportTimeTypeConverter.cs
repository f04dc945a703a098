using System;
using System.ComponentModel;
using System.Globalization;

namespace BRARETEC.SportTime {
	/// <summary>
	/// Lets a property grid or a binding edit a SportTime as text: strings are read with
	/// SportTime.Parse and written with SportTime.ToString.
	/// </summary>
	public class SportTimeTypeConverter : TypeConverter {
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string text) {
				return SportTime.Parse(text);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (destinationType == typeof(string) && value is SportTime time) {
				return time.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
