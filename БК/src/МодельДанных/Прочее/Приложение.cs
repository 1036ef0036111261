/*
 * Models an attachment with a name, a file name and a sheet count, none of which are printed.
 * Every non-empty file name assigned is also remembered in _fileSourcePath. UpdateFileName cuts
 * ИмяФайла down to the bare file name but keeps that path. Clone carries the path over, and
 * FileSourceEquals compares two attachments by it.
 */
namespace БК.МодельДанных.Прочее
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.ObjectModel.DataProcessing;
    using System.Runtime.InteropServices;
    using System.Windows;
    using БК.МодельДанных.Управление;
    using System.Xml.Serialization;

    [Description("Приложение")]
    public class Приложение : SerializableObject
    {
        //Поле "Наименование"
        static readonly DependencyProperty СвойствоНаименование = DependencyProperty.Register("Наименование", typeof(string), typeof(Приложение));
        /// <summary>
        /// Shown in getFrendlyName after the class description.
        /// </summary>
        [DisplayName("Наименование")]
        [DispId(2000)]
        [Печать(false)]
        public string Наименование { get { return (string)GetValue(СвойствоНаименование); } set { SetValue(СвойствоНаименование, value); } }

        //Поле "Имя файла"
        static readonly DependencyProperty СвойствоИмяФайла = DependencyProperty.Register("ИмяФайла",
            typeof(string),
            typeof(Приложение), new PropertyMetadata(
            (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                // A null or empty new name does not clear the remembered path.
                var value = args.NewValue as string;
                var приложение = o as Приложение;
                if (приложение == null || String.IsNullOrEmpty(value)) return;
                приложение._fileSourcePath = value;
            }
            ));
        /// <summary>
        /// A plain field, so the XML round-trip does not save or copy it.
        /// </summary>
        private string _fileSourcePath;
        /// <summary>
        /// The non-empty Сноска text keeps the file name out of the required-field status.
        /// </summary>
        [Сноска("Поле, необязательное для заполнения")]
        [DispId(2010)]
        [DisplayName("Имя файла")]
        [ИмяФайла]
        [Печать(false)]
        public string ИмяФайла { get { return (string)GetValue(СвойствоИмяФайла); } set { SetValue(СвойствоИмяФайла, value); } }

        //Поле "Количество листов"
        static readonly DependencyProperty СвойствоКоличествоЛистов = DependencyProperty.Register("КоличествоЛистов", typeof(decimal?), typeof(Приложение));
        [Печать(false)]
        [DispId(2020)]
        [DisplayName("Количество листов")]
        public decimal? КоличествоЛистов { get { return (decimal?)GetValue(СвойствоКоличествоЛистов); } set { SetValue(СвойствоКоличествоЛистов, value); } }

        public static bool FileSourceEquals(Приложение п1, Приложение п2)
        {
            // An ordinal comparison of the remembered paths, in which two nulls count as equal.
            return string.Equals(п1._fileSourcePath, п2._fileSourcePath);
        }

        public void UpdateFileName()
        {
            var source = _fileSourcePath;
            // For example, "dir\scan.pdf" becomes "scan.pdf". The property callback would then
            // overwrite the remembered path with "scan.pdf", so the saved value is put back.
            ИмяФайла = Path.GetFileName(ИмяФайла);
            _fileSourcePath = source;
        }

        #region SerializableObject Members

        public override string getFrendlyName()
        {
            // Gives for example "Приложение (Паспорт)", or "Приложение ()" when Наименование is
            // null.
            return String.Format("{0} ({1})", base.getFrendlyName(), Наименование);
        }

        public override SerializableObject Clone()
        {
            // Base Clone reads ИмяФайла from XML, so the copy's callback stores only the file name
            // as its path; the original path replaces it here.
            var clone = (Приложение)base.Clone();
            clone._fileSourcePath = _fileSourcePath;
            return clone;
        }

        #endregion
    }

    /// <summary>
    /// A marker attribute with no members, placed on ИмяФайла.
    /// </summary>
    class ИмяФайлаAttribute : Attribute { }
}
