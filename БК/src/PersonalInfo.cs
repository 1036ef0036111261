/*
 * Holds a person's identity document, registration address, workplace and a link Guid as a WPF
 * dependency object that the XML serializer writes under the root ЛичныеДанные. Whenever either
 * dependency property is reassigned, its callback moves a PropertyChanged subscription from the
 * old child object to the new one. Edits inside the current document or address then come back
 * through the private OnPropertyChanged handler, which re-raises them on this object and runs
 * CheckForErrors. Validate gathers the children's error tuples, and the IDataErrorInfo indexer
 * picks from them the message for one column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// The debugger shows the document's ФамилияИмяОтчество inside literal braces; the doubled
    /// braces are escapes and nq drops the quotes around the string.
    /// </summary>
    [DebuggerDisplay(@"\{{ДокументУдостоверяющийЛичность.ФамилияИмяОтчество,nq}\}")]
    [Browsable(false)]
    [XmlRoot("ЛичныеДанные")]
    public sealed class PersonalInfo : SerializableObject, IDataErrorInfo, IDataErrorInfoProvider
    {
        /// <summary>
        /// Регистратор для протоколирования ошибок
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (PersonalInfo).Name);

        /// <summary>
        /// Зарегистрированное свойство <see cref="Регистрация"/>
        /// </summary>
        public static readonly DependencyProperty СвойствоРегистрация = DependencyProperty.Register("Регистрация", typeof (Адрес), typeof(PersonalInfo), new FrameworkPropertyMetadata(null,
            (d,
             e) =>
            {
                // Detaching from the replaced value first stops a discarded address from still
                // driving this object's notifications and error checks.
                if (e.OldValue is INotifyPropertyChanged)
                {
                    (e.OldValue as INotifyPropertyChanged).PropertyChanged -= ((PersonalInfo)d).OnPropertyChanged;
                }
                if (e.NewValue is INotifyPropertyChanged)
                {
                    (e.NewValue as INotifyPropertyChanged).PropertyChanged += ((PersonalInfo)d).OnPropertyChanged;
                }
        }));

        /// <summary>
        /// <summary>Место работы гражданина.</summary>
        /// <para>не обязательно для заполнения</para>
        /// </summary>
        [DisplayName("Место работы")]
        public МестоРаботы МестоРаботы { get; set; }

        /// <summary>
        /// <summary>Место пребывания.</summary>
        /// <para>обязательно для заполнения</para>
        /// </summary>
        [DisplayName("Место регистрации")]
        public Адрес Регистрация
        {
            get
            {
                return (Адрес)GetValue(СвойствоРегистрация);
            }
            set
            {
                SetValue(СвойствоРегистрация, value);
            }
        }

        /// <summary>
        /// Зарегистрированное свойство <see cref="ДокументУдостоверяющийЛичность"/>
        /// </summary>
        public static readonly DependencyProperty СвойствоДокументУдостоверяющийЛичность = DependencyProperty.Register("ДокументУдостоверяющийЛичность", typeof (ДокументУдостоверяющийЛичность), typeof(PersonalInfo), new FrameworkPropertyMetadata(null,
            (d,
             e) =>
            {
                // The same handover as for Регистрация, so only the current document's changes are
                // forwarded.
                if (e.OldValue is INotifyPropertyChanged)
                {
                    (e.OldValue as INotifyPropertyChanged).PropertyChanged -= ((PersonalInfo)d).OnPropertyChanged;
                }
                if (e.NewValue is INotifyPropertyChanged)
                {
                    (e.NewValue as INotifyPropertyChanged).PropertyChanged += ((PersonalInfo)d).OnPropertyChanged;
                }
        }));

        /// <summary>
        /// <summary>Документ, удостоверяющий личность.</summary>
        /// <para>обязательно для заполнения</para>
        /// </summary>
        [XmlElementTypeSelectorAttribute(0, "Атрибут[(@Имя=\"Тип\") and (text()=\"СвидетельствоОРождении\")]", typeof(СвидетельствоОРождении))]
        [XmlElementTypeSelectorAttribute(0, "Атрибут[(@Имя=\"Тип\") and (text()=\"Паспорт\")]", typeof(Паспорт))]
        [XmlElementTypeSelectorAttribute(0, "Атрибут[(@Имя=\"Тип\") and (text()=\"ПаспортЗаявителя\")]", typeof(ПаспортЗаявителя))]
        [XmlElement("ДокументУдостоверяющийЛичность")]
        [Код("удост")]
        [DisplayName("Документ, удостоверяющий личность")]
        public ДокументУдостоверяющийЛичность ДокументУдостоверяющийЛичность
        {
            get
            {
                return (ДокументУдостоверяющийЛичность)GetValue(СвойствоДокументУдостоверяющийЛичность);
            }
            set
            {
                SetValue(СвойствоДокументУдостоверяющийЛичность, value);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from any object other than the current document or address, such as one
            // already replaced, are dropped.
            if (!ReferenceEquals(sender, ДокументУдостоверяющийЛичность) && !ReferenceEquals(sender, Регистрация)) return;
            // The owning property is announced first, then the child's own property name is
            // relayed with the child as sender, and only then are errors rechecked.
            OnPropertyChanged(ReferenceEquals(sender, Регистрация) ? СвойствоРегистрация.Name : СвойствоДокументУдостоверяющийЛичность.Name);
            OnPropertyChanged(sender, e.PropertyName);
            CheckForErrors();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        [МодельДанных.Управление.Хранение]
        public Guid КодСвязи { get; set; }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public PersonalInfo()
        {
            // These assignments go through SetValue, so the changed callbacks above subscribe to
            // each new child at once; a new object starts with a Паспорт as its document and a
            // fresh КодСвязи.
            ДокументУдостоверяющийЛичность = new Паспорт();
            Регистрация = new Адрес();
            МестоРаботы = new МестоРаботы();
            КодСвязи = Guid.NewGuid();
        }

        string IDataErrorInfo.Error
        {
            get
            {
                // No object-level error is reported; errors surface only per property through the
                // indexer.
                return null;
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Runs a full Validate on every lookup and keeps tuples whose Item4 is this very
                // instance, whose state is Новый and whose Item3 equals the column. It returns the
                // first Item2 as text, or null when none match.
                return (from i in Validate(null)
                        where ReferenceEquals(i.Item4, this) && i.Item1 == DataErrorInfoState.Новый && i.Item3 == columnName
                        select string.Format("{0}", i.Item2)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Concatenates the document's errors followed by the address's, passing the same context
        /// to both; МестоРаботы is not validated here.
        /// </summary>
        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var errors = new List<Tuple<DataErrorInfoState, string, string, object>>();
            errors.AddRange(ДокументУдостоверяющийЛичность.Validate(context));
            errors.AddRange(Регистрация.Validate(context));
            return errors.ToArray();
        }
    }
}
