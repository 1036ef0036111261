/*
 * Lays out the vehicle section of the report as one or more pages, each with a centred heading, a
 * four-column table and a footnote on the ownership column. CreatePage walks the vehicle types in
 * a fixed order and sets _type before handing each type's vehicles to AddContentToTable. That
 * method comes from the base class and calls back into the row builders here. CreateSubHeaderRow
 * and GetPrintableDescription turn the current _type into a numbered group heading. Each vehicle
 * is matched to its XML node by its 1-based position in the vehicle list.
 */
namespace ZendaRen.SpravkaBK.Reporting
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Xml;

    [Serializable()]
    public class MovablePartFactory : PageFactoryGeneric<MovableDto>
    {
        /// <summary>
        /// The vehicle type currently being emitted. CreatePage writes it before each group, and
        /// CreateSubHeaderRow reads it instead of its own parameter, so the two must stay in step.
        /// </summary>
        private MovableTypes _type;

        public override int PartNumber
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Section label; the same "3.2" is also written into the page heading text in InitNewPage.
        /// </summary>
        public override string ActualPartNumber
        {
            get
            {
                return "3.2";
            }
        }

        /// <summary>
        /// Also used as the name of the XML element that CreatePage closes once all groups are
        /// written.
        /// </summary>
        public override string Description
        {
            get
            {
                return "ТранспортныеСредства";
            }
        }

        protected override bool NeedPrintEmptyRow
        {
            get
            {
                return true;
            }
        }

        public MovablePartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
            : base(pageSize, padding, startPage, bs)
        {
        }

        /// <summary>
        /// Called for the first page and, with isNextPage true, for continuation pages, which get "
        /// (продолжение)" added to the heading.
        /// </summary>
        protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
        {
            PageVisual result = base.InitNewPage(isNextPage, pageNumber);

            TextElement block = new TextElement(string.Empty, string.Concat("3.2. Транспортные средства", isNextPage ? " (продолжение)" : string.Empty), string.Empty);
            block.FontSize = 12.0;
            block.FontWeight = FontWeights.Bold;
            // Centres the heading: half the page width minus half the measured text width.
            block.Location = new Point(this.PageSize.Width / 2 - block.TextWidth / 2, 78.0);
            block.Width = block.TextWidth;
            result.Elements.Add(block);

            // The table spans the page width minus the left and right padding.
            TableElement table = new TableElement(this.PageSize.Width - this.Padding.Left - this.Padding.Right);
            table.Location = new Point(87.0, 106.0);
            table.AddColumn(new TableColumn("№\nп/п", 35));
            table.AddColumn(new TableColumn("Вид, марка, модель\nтранспортного средства,\nгод изготовления", 205));
            table.AddColumn(new TableColumn("Вид собственности", 175));
            table.AddColumn(new TableColumn("Место регистрации", 245));
            // Row 1 numbers the columns 1 to 4 under the titles in row 0.
            table.AddCell(1, 0, "1", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 1, "2", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 2, "3", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 3, "4", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            // Caps row height at what is left between the table bottom and y = 720, less a further
            // 31. For example, a table at y 106 with a header 60 high leaves 720 - (106 + 60 + 31)
            // = 523.
            table.MaxRowHeigth = 720 - (table.Location.Y + table.Height + 31);
            table.FirstDataRowNumber = 4;
            result.Elements.Add(table);

            // The footnote is tied to the header text of column 2 (ownership), looked up from row
            // 0 of the cells just added.
            NoteElement note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 2).Text, result);
            note.Index = 1;
            note.Note = "Указывается вид собственности (индивидуальная, общая); для совместной собственности указываются иные лица (Ф.И.О. или наименование), в собственности которых находится имущество; для долевой собственности указывается доля лица, сведения об имуществе которого представляются";
            result.Notes.Add(note);

            return result;
        }

        /// <summary>
        /// XPath positions start at 1, so the list index is shifted by one. A vehicle not in the
        /// list gets position 0, which matches no node.
        /// </summary>
        protected override XmlNode GetXmlNode(object value)
        {
            Movable movable = (Movable)value;
            int pos = this.PageData.Movable.IndexOf(movable) + 1;
            return this.Xml.SelectSingleNode(string.Format("//Собственность[position()={0}]", pos));
        }

        protected override void CreateDataRow(object asset, int row, int index, TableElement table)
        {
            Movable movable = (Movable)asset;
            table.AddCell(row, 0, string.Empty, System.Windows.TextAlignment.Left, FontWeights.Bold, true);
            // Prefixes the running index, so the second vehicle in a group reads "2)
            // <description>".
            table.AddCell(row, 1, string.Format("{0}) {1}", index, movable.Description), System.Windows.TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 2, movable.FormOfOwnership, System.Windows.TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 3, movable.PlaceOfRegistration, System.Windows.TextAlignment.Left, FontWeights.Bold, false);
        }

        /// <summary>
        /// Puts the heading on the row after the highest row already in the table. Column 0 shows
        /// the enum's integer value plus one.
        /// </summary>
        protected override void CreateSubHeaderRow(object type, TableElement table)
        {
            int lastRow = table.Cells.Max(x => x.Row);
            table.AddCell(lastRow + 1, 0, ((int)this._type + 1).ToString(), System.Windows.TextAlignment.Center, FontWeights.Bold, false);
            table.AddCell(lastRow + 1, 1, string.Format("{0}:", this.GetPrintableDescription<MovableTypes>(this._type)), System.Windows.TextAlignment.Left, FontWeights.Normal, false);
            table.AddCell(lastRow + 1, 2, string.Empty, System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(lastRow + 1, 3, string.Empty, System.Windows.TextAlignment.Center, FontWeights.Normal, false);
        }

        /// <summary>
        /// Fills every column of a new last row. Only column 1 carries EmptyRow text, and only
        /// column 0 gets the flag set.
        /// </summary>
        protected override void CreateEmptyRow(TableElement table)
        {
            int row = table.Cells.Max(x => x.Row) + 1;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                table.AddCell(row, i, i == 1 ? this.EmptyRow : string.Empty, System.Windows.TextAlignment.Left, FontWeights.Normal, i == 0);
            }
        }

        /// <summary>
        /// The value is converted to an int and matched against the enum values. Other, and any
        /// value not listed, falls to the default label. The base call's result is not used.
        /// </summary>
        protected override string GetPrintableDescription<U>(U value)
        {
            base.GetPrintableDescription<U>(value);
            int type = ((IConvertible)value).ToInt32(CultureInfo.CurrentCulture.NumberFormat);
            switch (type)
            {
                case (int)MovableTypes.Car:
                    return "Автомобили легковые";

                case (int)MovableTypes.Truck:
                    return "Автомобили грузовые";

                case (int)MovableTypes.MotoVehicle:
                    return "Мототранспортные средства";

                case (int)MovableTypes.AgriculturalVehicle:
                    return "Сельскохозяйственная техника";

                case (int)MovableTypes.WaterTransport:
                    return "Водный транспорт";

                case (int)MovableTypes.AirTransport:
                    return "Воздушный транспорт";

                default:
                    return "Иные транспортные средства";
            }
        }

        protected override void CreatePage()
        {
            // Builds nothing when there is no data or no vehicle list.
            if (this.PageData != null && this.PageData.Movable != null)
            {
                // The first page starts at StartPage; page is passed by reference so
                // AddContentToTable can swap in a new page.
                PageVisual page = this.InitNewPage(false, this.StartPage);
                this._type = MovableTypes.Car;
                // ToList runs the filter at once, while _type still holds the value just assigned.
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                this._type = MovableTypes.Truck;
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                this._type = MovableTypes.MotoVehicle;
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                this._type = MovableTypes.AgriculturalVehicle;
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                this._type = MovableTypes.WaterTransport;
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                this._type = MovableTypes.AirTransport;
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                this._type = MovableTypes.Other;
                this.AddContentToTable(this.PageData.Movable.Where(x => x.Type == this._type).ToList(), ref page);
                // Only when _pageBreak is false is the element closed and the current page
                // reported through OnPageCreated.
                if (!_pageBreak)
                {
                    _xml += string.Format("</{0}>", this.Description);
                    OnPageCreated(page, _xml);
                }
            }
        }
    }
}
