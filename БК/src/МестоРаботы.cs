/*
 * Holds a person's place of work as a serializable object whose values live in WPF dependency
 * properties. Each CLR property reads and writes through GetValue and SetValue on its registered
 * key, which the base class supplies. IsHasJob defaults to true and is written to XML under the
 * element name "Имеется" through a custom boolean converter. The string fields default to null.
 * РодЗанятийДляПечати is a read-only mirror of РодЗанятий tagged with the Печать and
 * Хранение(false) attributes.
 */
using System;
using System.Xml;
using БК.Converters;
using БК.МодельДанных.Управление;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;

namespace БК
{
    /// <summary>Место работы</summary>
    public sealed class МестоРаботы
        : БК.SerializableObject
    {
        #region FIELDS



        
        #region IsHasJob

        /// <summary>
        /// The default of true means a new instance counts as having a job until IsHasJob is
        /// explicitly set to false.
        /// </summary>
        public static readonly DependencyProperty IsHasJobProperty =
            DependencyProperty.Register(
               "IsHasJob", // Имя свойства
                typeof(bool), // Тип свойства
                typeof(МестоРаботы), // Задаем тот класс, в котором создаем свойство      
                new FrameworkPropertyMetadata(true)
                );
        #endregion

        #region НазваниеОрганизации

        /// <summary>
        /// This is registered without metadata, so its default is null, the standard for a
        /// reference type. That matches the other string properties, which pass null explicitly.
        /// </summary>
        public static readonly DependencyProperty СвойствоНазваниеОрганизации =
            DependencyProperty.Register(
               "НазваниеОрганизации", // Имя свойства
                typeof(string), // Тип свойства
                typeof(МестоРаботы) // Задаем тот класс, в котором создаем свойство      
                );

        #endregion


        #region Должность

        public static readonly DependencyProperty СвойствоДолжность =
            DependencyProperty.Register(
               "Должность", // Имя свойства
                typeof(string), // Тип свойства
                typeof(МестоРаботы), // Задаем тот класс, в котором создаем свойство      
                new FrameworkPropertyMetadata(null)
                );

        #endregion




        #region ДолжностьПретендуемая

        public static readonly DependencyProperty СвойствоДолжностьПретендуемая =
            DependencyProperty.Register(
               "ДолжностьПретендуемая", // Имя свойства
                typeof(string), // Тип свойства
                typeof(МестоРаботы), // Задаем тот класс, в котором создаем свойство      
                new FrameworkPropertyMetadata(null)
                );



        #endregion

        #region РодЗанятий

        public static readonly DependencyProperty СвойствоРодЗанятий =
            DependencyProperty.Register(
               "РодЗанятий", // Имя свойства
                typeof(string), // Тип свойства
                typeof(МестоРаботы), // Задаем тот класс, в котором создаем свойство      
                new FrameworkPropertyMetadata(null)
                );



        #endregion

        #endregion

        #region PROPERTIES

        /// <summary>Имеется ли место работы</summary>
        [TypeConverter(typeof(Converters.BooleanConverter))]
        [XmlElement("Имеется")]
        [Browsable(false)]
        public bool IsHasJob
        {
            // The unboxing cast is safe here because SetValue only accepts bool values for this
            // key and the default is true, so the stored value is never null.
            get { return (bool)GetValue(IsHasJobProperty); }
            set { SetValue(IsHasJobProperty, value); }
        }

        /// <summary>Название организации</summary>
        [Browsable(false)]
        [DisplayName("Название организации")]
        public String НазваниеОрганизации
        {
            // Returns null until a value has been set, because no explicit default was registered.
            get { return (String)GetValue(СвойствоНазваниеОрганизации); }
            set { SetValue(СвойствоНазваниеОрганизации, value); }
        }

        /// <summary>Должность</summary>
        [Browsable(false)]
        public String Должность
        {
            get { return (String)GetValue(СвойствоДолжность); }
            set { SetValue(СвойствоДолжность, value); }
        }

        /// <summary>Претендуемая должность</summary>
        [Browsable(false)]
        public String ДолжностьПретендуемая
        {
            get { return (String)GetValue(СвойствоДолжностьПретендуемая); }
            set { SetValue(СвойствоДолжностьПретендуемая, value); }
        }

        /// <summary>Род занятий</summary>
        [Browsable(false)]
        [DisplayName("Род занятий")]
        public String РодЗанятий
        {
            get { return (String)GetValue(СвойствоРодЗанятий); }
            set { SetValue(СвойствоРодЗанятий, value); }
        }

        /// <summary>
        /// This has only a getter and simply returns РодЗанятий. XmlSerializer skips read-only
        /// properties, so this value never appears in the serialized XML.
        /// </summary>
        [Хранение(false)]
        [Печать]
        public string РодЗанятийДляПечати
        {
            get { return РодЗанятий; }
        }

        #endregion
    }
 }
