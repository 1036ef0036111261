/*
 * Typed source of funds that fills Источник with a new value of type T at construction. It uses an
 * empty string for string sources, a cascade-creation handler when one is passed first, and
 * otherwise Activator with the given arguments.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Windows;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;
using log4net;
using БК.МодельДанных.Доходы;

namespace БК.МодельДанных.Расходы
{
		[Description("Источник средств")]
		[XmlRoot("ИсточникСредств")]
		public class ИсточникСредств<T> : ИсточникСредств, КаскадноеСоздание
		{
				public ИсточникСредств()
				{
						Источник = typeof(T) == typeof(string)
								? string.Empty
								: Activator.
										CreateInstance(typeof(T));
				}

				public ИсточникСредств(params object[] args)
				{
						if (typeof(T) == typeof(string))
						{
								// For string sources only the first argument is used, as text.
								Источник = args[0] != null ? args[0].ToString() : string.Empty;
						}
						else
						if (args.Length > 0 && args[0] != null && args[0].GetType() == typeof(ОбработчикКаскадногоСоздания))
						{
								// The handler receives the target type and the remaining
								// arguments; its result becomes the source.
								Источник = ((ОбработчикКаскадногоСоздания)args[0]).Invoke(typeof(T), args.Skip(1).ToArray());
						}
						else
						{
								Источник = Activator.CreateInstance(typeof(T), args);
						}
				}
		}
}
