/*
 * Converts enum values to display text and back, both for WPF bindings through IValueConverter and
 * for property grids and other TypeDescriptor users through TypeConverter. Every path leads to the
 * static Convert method. It turns an enum into the text of its ОписаниеAttribute for a chosen
 * Падеж, or else its XmlEnumAttribute name, or else its member name. It parses text by trying
 * member name, then description, then XML name. ConvertBack and ConvertFrom unwrap Nullable of an
 * enum before delegating, and the class keeps no state beyond the read-only case list.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Windows.Data;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
	/// <summary>
	/// Преобразователь значений Перечислений в Строку согласно заданным локалям, и наоборот.
	/// </summary>
	class EnumConverter : TypeConverter, IValueConverter
	{

		/// <summary>
		/// Cases whose descriptions are compared when parsing text. For each case only the first
		/// description with that case is checked, and descriptions of cases missing from this array
		/// are never compared. Since any match counts, the order does not change the result.
		/// </summary>
		private static readonly Падеж[] приоритетПадежей =
			new[]
			{
				Падеж.Именительный, Падеж.Родительный, Падеж.Винительный, Падеж.Дательный, Падеж.Творительный, Падеж.Предложный
			};

		#region Реализация IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null passes through as null so an unset binding shows nothing; non-enum values
			// throw.
			if (value is Enum)
			{
				return EnumConverter.Convert((Enum)value, targetType, parameter);
			}
			if (value == null)
			{
				return null;
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Преобразует Строковое обозначение значения перечисления в само значение, и наоборот.
		/// При преобразовании из Строки, регистрозависимость определяется параметром parameter. По-умолчанию сравнение по текущей культуре с учётом регистра.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter">Если преобразуется в строку, то тип Падежа. Если из строки, то тип сравнения строк.</param>
		/// <returns></returns>
		public static object Convert(object value, Type targetType, object parameter)
		{
			if (targetType == typeof(string))
			{
				// A parameter that is not a Падеж, including null when no ConverterParameter is
				// given, selects Именительный.
				var падеж = parameter is Падеж ? (Падеж) parameter : Падеж.Именительный;

				var описание = ((Enum) value).GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(
					i => i.Падеж == падеж);
				// If there is no description for the requested case, the Именительный description
				// is used, or else the first description of any case.
				if (описание == null)
				{
					описание =
						((Enum) value).GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(
							i => i.Падеж == Падеж.Именительный)
						??
						((Enum) value).GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault();
				}
				if (описание != null)
				{
					return описание.Описание.ToUpLetrString();
				}

				// Without any ОписаниеAttribute, the XmlEnumAttribute name is used, and then the
				// plain member name from ToString.
				var описаниеXML = ((Enum) value).GetCustomAttributes<XmlEnumAttribute>().FirstOrDefault();
				if (описаниеXML == null)
				{
					return value.ToString();
				}
				
				return описаниеXML.Name;
			}

			if (targetType.IsEnum)
			{
				// Null yields the enum's zero value, which need not be a declared member.
				if (value == null)
				{
					return Activator.CreateInstance(targetType);
				}

				if (value is string)
				{
					// Without a StringComparison parameter, the default is CurrentCulture, which
					// is case-sensitive.
					var comparisonType = parameter is StringComparison ? (StringComparison) parameter : default(StringComparison);
					// Each literal field becomes a tuple: Item1 holds its descriptions, Item2 its
					// value, Item3 its name, and Item4 its XmlEnumAttribute or null. IsLiteral
					// skips the value__ instance field that every enum has.
					var fields =
						(
							from field in targetType.GetFields()
							where field.IsLiteral
							select
								System.ObjectModel.DataProcessing.Tuple.Create(field.GetCustomAttributes<ОписаниеAttribute>(false).ToArray(), field.GetValue(null), field.Name,
								             field.GetCustomAttribute<XmlEnumAttribute>(false))
						).ToArray();
					// A member name wins over descriptions, which win over XML names. Text equal
					// to one member's name and another member's description therefore maps to the
					// first member. For example, with OrdinalIgnoreCase, text that equals a member
					// name in different letter case matches at the first step.
					var result = fields.FirstOrDefault(
						i =>
						String.Equals(i.Item3, (string) value, comparisonType))
					             ??
					             fields.FirstOrDefault(i => приоритетПадежей.Select(падеж=>i.Item1.FirstOrDefault(o => o.Падеж == падеж)).Any(
						             attribute => attribute != null && String.Equals(attribute.Описание.ToUpLetrString(), ((string) value).ToUpLetrString(), comparisonType)))
					             ??
					             fields.FirstOrDefault(i => i.Item4 != null && String.Equals(i.Item4.Name, (string) value, comparisonType));
					if (result != null)
					{
						return result.Item2;
					}
					// Unmatched text becomes the zero value instead of failing.
					return Activator.CreateInstance(targetType);
				}
			}
			// Other target types, and non-string values for an enum target, throw.
			throw new NotImplementedException();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only Nullable of an enum is supported. Null or empty text becomes null, because
			// creating an instance of a Nullable type gives null.
			if (targetType.IsGenericType)
			{
				var gt = targetType.GetGenericTypeDefinition();
				if (gt != null && gt.Name == "Nullable`1")
				{
					var ts = targetType.GetGenericArguments();
					if (ts.Length == 1 && ts[0].IsEnum)
					{
						if (value == null || "".Equals(value))
						{
							return Activator.CreateInstance(targetType);
						}
						return EnumConverter.Convert(value, ts[0], parameter);
					}
				}
			}
			throw new NotImplementedException();
		}

		#endregion

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Text is accepted in addition to whatever the base converter allows.
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// The target type comes from the PropertyDescriptor; without one, the base
			// TypeConverter handles the value. Parsing passes a null parameter, so it is
			// case-sensitive under the current culture.
			if (context != null)
			{
				if (context.PropertyDescriptor != null)
				{
					Type pt = context.PropertyDescriptor.PropertyType;
					if (pt.IsEnum)
					{
						if (value == null)
						{
							return Activator.CreateInstance(pt);
						}
						if (value is string)
						{
							return EnumConverter.Convert(value, pt, null);
						}
					}
					if (pt.IsGenericType)
					{
						var gt = pt.GetGenericTypeDefinition();
						if (gt != null && gt.Name == "Nullable`1")
						{
							var ts = pt.GetGenericArguments();
							if (ts.Length == 1 && ts[0].IsEnum)
							{
								if (value == null)
								{
									return Activator.CreateInstance(pt);
								}
								return EnumConverter.Convert(value, ts[0], null);
							}
						}
					}
				}
			}
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Standard values are offered for the same property types ConvertFrom handles: an enum or
		/// Nullable of an enum.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			if (context != null)
			{
				if (context.PropertyDescriptor != null)
				{
					var desc = context.PropertyDescriptor;
					if (desc.PropertyType.IsEnum)
					{
						return true;
					}
					if (desc.PropertyType.IsGenericType)
					{
						var gt = desc.PropertyType.GetGenericTypeDefinition();
						if (gt != null && gt.Name == "Nullable`1")
						{
							var ts = desc.PropertyType.GetGenericArguments();
							if (ts.Length == 1 && ts[0].IsEnum)
							{
								return true;
							}
						}
					}
				}
			}
			return base.GetStandardValuesSupported(context);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context != null)
			{
				if (context.PropertyDescriptor != null)
				{
					var desc = context.PropertyDescriptor;
					if (desc.PropertyType.IsEnum)
					{
						return new StandardValuesCollection(Enum.GetValues(desc.PropertyType));
					}
					if (desc.PropertyType.IsGenericType)
					{
						var gt = desc.PropertyType.GetGenericTypeDefinition();
						if (gt != null && gt.Name == "Nullable`1")
						{
							var ts = desc.PropertyType.GetGenericArguments();
							if (ts.Length == 1 && ts[0].IsEnum)
							{
								// For Nullable, only the underlying enum's values are listed; null
								// is not among them.
								return new StandardValuesCollection(Enum.GetValues(ts[0]));
							}
						}
					}
				}
			}
			return base.GetStandardValues(context);
		}
	}
}
