using System;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Windows;
using System.Windows.Controls;

namespace БК
{
    /// <summary>
    /// Условие отбора элементов классификатора
    /// </summary>
    public interface IFilter
    {
        bool Match(ClassifierItem item);
    }

    /// <summary>
    /// Отбор имён и отчеств по полу (атрибут Sex элемента: "М" или "Ж"); элементы без пола подходят всегда
    /// </summary>
    public class SexMcFilter : IFilter
    {
        /// <summary>
        /// Обозначение пола в классификаторе ("м", "ж"); null — без отбора
        /// </summary>
        readonly string Мнемоника;

        /// <summary>
        /// Отбор без учёта пола
        /// </summary>
        public SexMcFilter()
        {
        }

        public SexMcFilter(Пол пол)
        {
            // Every value other than Пол.Мужской selects "ж".
            Мнемоника = пол == Пол.Мужской ? "м" : "ж";
        }

        public bool Match(ClassifierItem item)
        {
            // A missing Sex attribute casts to null, and such elements pass the filter below.
            var пол = (string)item.RawXElement.Attribute("Sex");
            // Only the item's value is lowercased (current culture), so Мнемоника must already be
            // lowercase.
            return Мнемоника == null || string.IsNullOrEmpty(пол) || пол.ToLower() == Мнемоника;
        }
    }

    /// <summary>
    /// Поле ввода со списком значений классификатора (значение можно ввести и вручную)
    /// </summary>
    public class XmlClassifier : ComboBox
    {
        Classifier _items;
        IFilter _matchFilter;

        public XmlClassifier()
        {
            // Editable so that values outside the classifier can be typed by hand.
            IsEditable = true;
        }

        /// <summary>
        /// Происходит при изменении текста поля
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// Возвращает или задает классификатор, значения которого предлагаются в списке
        /// </summary>
        public new Classifier Items
        {
            get { return _items; }
            set
            {
                _items = value;
                ОбновитьСписок();
            }
        }

        /// <summary>
        /// Возвращает или задает условие отбора значений списка
        /// </summary>
        public IFilter MatchFilter
        {
            get { return _matchFilter; }
            set
            {
                _matchFilter = value;
                ОбновитьСписок();
            }
        }

        void ОбновитьСписок()
        {
            // Replacing ItemsSource on an editable combo box can change the typed text, so it is
            // saved here and restored below.
            var текст = Text;
            // The filter is applied only when Items or MatchFilter is assigned; later changes
            // inside the filter object are not picked up. The list holds only the Value strings,
            // not the items.
            ItemsSource = _items == null ? null : _items.Items.Where(i => _matchFilter == null || _matchFilter.Match(i)).Select(i => i.Value).ToList();
            // SetCurrentValue restores the text without replacing a binding on Text.
            SetCurrentValue(TextProperty, текст);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Raised for every Text change, including the restore in ОбновитьСписок.
            if (e.Property == TextProperty && TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
        }
    }
}
