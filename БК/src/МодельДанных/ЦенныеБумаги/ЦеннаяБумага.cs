/*
 * Models a security as an asset whose kind, nominal amount, quantity, total cost and issuer are
 * dependency properties. Any change to the nominal amount or the quantity recomputes the total
 * cost from the two. The read-only Наименование joins the kind, issuer, nominal and quantity into
 * one display string, skipping absent parts. When the issuer changes, the descriptors of its new
 * value are cached, so that property lookups for them resolve against the issuer rather than this
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using System.ObjectModel.DataProcessing;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.ЦенныеБумаги
{
    [Description("Ценная бумага")]
    public class ЦеннаяБумага : Актив
    {
        /// <summary>
        /// Defaults to "Вексель", so a new security already has a kind before the user sets one.
        /// </summary>
        private static readonly DependencyProperty СвойствоВидЦеннойБумаги =
            DependencyProperty.Register("ВидЦеннойБумаги", typeof(string), typeof(ЦеннаяБумага),
            new PropertyMetadata("Вексель"));

        private static readonly DependencyProperty СвойствоНоминальнаяВеличинаОбязательства =
           DependencyProperty.Register("НоминальнаяВеличинаОбязательства", typeof(decimal?), typeof(ЦеннаяБумага),
           new PropertyMetadata(null));

        private static readonly DependencyProperty СвойствоОбщееКоличество =
           DependencyProperty.Register("ОбщееКоличество", typeof(decimal?), typeof(ЦеннаяБумага),
           new PropertyMetadata(null));

        private static readonly DependencyProperty СвойствоОбщаяСтоимость = DependencyProperty.Register("ОбщаяСтоимость", typeof(decimal?), typeof(ЦеннаяБумага),
           new PropertyMetadata(null));

        private static readonly DependencyProperty СвойствоЭмитент = DependencyProperty.Register("Эмитент", typeof(string), typeof(ЦеннаяБумага),
          new PropertyMetadata(null));

        /// <summary>
        /// Descriptors taken from the current Эмитент value; this stays null until Эмитент first
        /// changes.
        /// </summary>
        private IList<PropertyDescriptor> NestedProperties;

        [DisplayName("Вид ценной бумаги")]
        [Печать(true)]
        [Классификатор("ЦеннаяБумага:ВидЦеннойБумаги")]
        [DispId(0)]
        [Код("вид")]
        public string ВидЦеннойБумаги
        {
            get { return (string)GetValue(СвойствоВидЦеннойБумаги); }
            set { SetValue(СвойствоВидЦеннойБумаги, value); }
        }

        /// <summary>
        /// Excluded from browsing. It mirrors ВидЦеннойБумаги and is refreshed by a change notice
        /// in OnPropertyChanged.
        /// </summary>
        [Хранение(false)]
        [Browsable(false)]
        public string ВидЦеннойБумагиДляПечати
        {
            get
            {
                var вид = this.ВидЦеннойБумаги;
                // A null kind is returned as null instead of calling ToUpLetrString.
                return вид != null ?
                    вид.ToUpLetrString() : this.ВидЦеннойБумаги;
            }
        }

        [DispId(1000)]
        [DisplayName("Номинальная величина обязательства (руб.)")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Код("величина")]
        [Печать(true)]
        public decimal? НоминальнаяВеличинаОбязательства
        {
            get { return (decimal?)GetValue(СвойствоНоминальнаяВеличинаОбязательства); }
            set { SetValue(СвойствоНоминальнаяВеличинаОбязательства, value); }
        }

        [DispId(1001)]
        [DisplayName("Общее количество")]
        [Печать(true)]
        public decimal? ОбщееКоличество
        {
            get { return (decimal?)GetValue(СвойствоОбщееКоличество); }
            set { SetValue(СвойствоОбщееКоличество, value); }
        }

        /// <summary>
        /// Normally overwritten with nominal times quantity whenever either of those changes, so a
        /// value set directly lasts only until the next such change.
        /// </summary>
        [DispId(1002)]
        [DisplayName("Общая стоимость (руб.)")]
        [Печать(true)]
        public decimal? ОбщаяСтоимость
        {
            get { return (decimal?)GetValue(СвойствоОбщаяСтоимость); }
            set { SetValue(СвойствоОбщаяСтоимость, value); }
        }

        [DisplayName("Лицо, выпустившее ценную бумагу")]
        public string Эмитент
        {
            get { return (string)GetValue(СвойствоЭмитент); }
            set { SetValue(СвойствоЭмитент, value); }
        }

        /// <summary>
        /// Fixed for this class; every security reports the ЦенныеБумаги asset kind.
        /// </summary>
        [Browsable(false)]
        public override ВидАктива ВидАктива
        {
            get { return ВидАктива.ЦенныеБумаги; }
        }

        /// <summary>
        /// Computed only: it is read-only, hidden from browsing, and its setter throws
        /// NotSupportedException.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        [XmlElement("Наименование")]
        [Хранение(false)]
        public override string Наименование
        {
            get
            {
                const string spaceStr = " ";
                // Up to four parts are built. The kind part is always present, the issuer is
                // parenthesised only if non-empty after trimming, and the nominal and quantity
                // appear only when they have values. Null parts are filtered out before joining.
                var args = new[] 
                { 
                  String.Format("Вид ценной бумаги: {0}", 
                  this.ВидЦеннойБумаги.ToUpLetrString()),
                    string.IsNullOrEmpty( Эмитент.TrimIfNotNull()) ? 
                    null : String.Format("({0})", Эмитент.TrimIfNotNull()),
                    НоминальнаяВеличинаОбязательства.HasValue
                        ? String.Format("Номинальная величина обязательства: {0}", 
                                        НоминальнаяВеличинаОбязательства.Value.ToString("### ### ###\u00A0##0.00 'руб.'").TrimIfNotNull())
                        : null, 
                  ОбщееКоличество.HasValue ? 
                  String.Format("Количество: {0}", ОбщееКоличество.Value) : null
                     }.Where(i => !String.IsNullOrEmpty(i));

                return String.Join(spaceStr, args.ToArray());
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Total cost is nominal times quantity, and null if either is missing; for example,
            // 1000 and 5 give 5000. Assigning ОбщаяСтоимость raises this handler again, but that
            // property matches none of these branches, so there is no loop. A product beyond the
            // decimal range throws OverflowException.
            if (object.ReferenceEquals(e.Property, СвойствоНоминальнаяВеличинаОбязательства) ||
                object.ReferenceEquals(e.Property, СвойствоОбщееКоличество))
            {
                decimal? nominal = this.НоминальнаяВеличинаОбязательства;
                decimal? total = this.ОбщееКоличество;
                this.ОбщаяСтоимость =
                    (nominal.HasValue && total.HasValue) ?
                        (decimal?)nominal.Value * total.Value : null;
            }
            else
                if (object.ReferenceEquals(e.Property, СвойствоВидЦеннойБумаги))
                {
                    // The printable kind is computed from ВидЦеннойБумаги, so it needs its own
                    // notice.
                    this.OnPropertyChanged(this, "ВидЦеннойБумагиДляПечати");
                }
                else
                    if (object.ReferenceEquals(e.Property, СвойствоЭмитент))
                    {
                        // The issuer's new value has its property descriptors cached here.
                        // GetPropertyOwner uses them to route those descriptors to the issuer.
                        NestedProperties = TypeDescriptor.GetProperties(e.NewValue).Cast<PropertyDescriptor>().ToList();
                    }
        }

        /// <summary>
        /// Adds nothing and returns the base descriptors unchanged.
        /// </summary>
        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            return base.GetProperties(attributes);
        }

        protected override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Descriptors found in the cached issuer list are evaluated against the Эмитент value;
            // all others go to the base owner lookup.
            if (NestedProperties != null && NestedProperties.IndexOf(pd) != -1)
            {
                return Эмитент;
            }
            return base.GetPropertyOwner(pd);
        }

        protected override PropertyDescriptor[] PrepareDescriptors(PropertyDescriptor[] descriptors, string propertyName)
        {
            // For the name "УставнойКапитал", the given descriptors are discarded and replaced by
            // all descriptors TypeDescriptor reports for this object.
            if (propertyName == "УставнойКапитал")
                return TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().ToArray();
            return base.PrepareDescriptors(descriptors, propertyName);
        }

        public override string getFrendlyName()
        {
            // The base friendly name is followed by the computed Наименование in parentheses.
            return String.Format("{0} ({1})", base.getFrendlyName(), this.Наименование);
        }
    }
}
