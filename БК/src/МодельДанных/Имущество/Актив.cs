using System.ComponentModel;
using System.ObjectModel.DataProcessing;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Имущество
{
    /// <summary>
    /// Актив.
    /// </summary>
    public class Актив : SerializableObject, IProvideDisplayName
    {

        /// <summary>
        /// Наименование.
        /// </summary>
        [XmlElement("Наименование")]
        [DisplayName("Наименование")]
        [Browsable(false)]
        public virtual string Наименование
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="Наименование"/> для отображения в <see cref="System.Windows.Controls.DataGrid"/>.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual TextBlock НаименованиеДляОтображения
        {
            // A new TextBlock is built per read, so one instance is never placed under two visual
            // parents.
            get { return new TextBlock { Text = Наименование }; }
        }

        /// <summary>
        /// Вид актива.
        /// </summary>
        [Browsable(false)]
        public virtual ВидАктива ВидАктива
        {
            // Base assets report Иное; subclasses override this to give their own kind.
            get { return ВидАктива.Иное; }
        }

        /// <summary>
        /// Имущество, отображаемое пользователю.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual string DisplayName
        {
            get { return Наименование; }
        }
    }

    /// <summary>
    /// Имущество.
    /// </summary>
    [Код("имущество")]
    [TypeConverter(typeof(DependencyObjectConverter))]
    [Description("Имущество")]
    public class Имущество : Актив
    {

        /// <summary>
        /// Наименование.
        /// </summary>
        [XmlElement("НаименованиеИмущества")]
        [DisplayName("Наименование имущества")]
        public virtual string НаименованиеИмущества
        {
            // Alias of Наименование: both names read and write the same value.
            get { return Наименование; }
            set { Наименование = value; }
        }

        /// <summary>
        /// <see cref="НаименованиеИмущества"/> для отображения в <see cref="System.Windows.Controls.DataGrid"/>.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual TextBlock НаименованиеИмуществаДляОтображения
        {
            get { return new TextBlock { Text = НаименованиеИмущества }; }
        }

        /// <summary>
        /// <see cref="Актив.НаименованиеДляОтображения"/> для отображения в <see cref="System.Windows.Controls.DataGrid"/>.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override TextBlock НаименованиеДляОтображения
        {
            // Routed through НаименованиеИмуществаДляОтображения, so a subclass that overrides
            // that property changes the grid cell too.
            get { return НаименованиеИмуществаДляОтображения; }
        }

        /// <summary>
        /// Вид имущества.
        /// </summary>
        [Browsable(false)]
        [Код("вид")]
        public virtual ВидИмущества ВидИмущества
        {
            get { return ВидИмущества.Иное; }
        }

        /// <summary>
        /// <see cref="Актив.ВидАктива"/>.
        /// </summary>
        [Browsable(false)]
        public override ВидАктива ВидАктива
        {
            get { return ВидАктива.Имущество; }
        }

        /// <summary>
        /// Строковое представление.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Plain ToString uses the nominative case.
            return ToString(Управление.Падеж.Именительный);
        }

        /// <summary>
        /// Строковое представление.
        /// </summary>
        /// <returns></returns>
        internal virtual string ToString(Управление.Падеж падеж)
        {
            // The base ignores падеж and returns the name as stored.
            return НаименованиеИмущества;
        }

        /// <summary>
        /// Имущество, отображаемое пользователю.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override string DisplayName
        {
            get { return НаименованиеИмущества; }
        }
    }
}
