/*
 * Models one node of a tree of navigable sections. Each Раздел holds a title, a relative page Uri,
 * an optional help key, icons looked up in application resources, and child sections in an
 * observable collection. Because it implements IEnumerable and has Add, whole trees can be written
 * with collection initializers, and FindSectionByUri or РазделыВПлоскомВиде then walk them
 * depth-first. Validation results are written into the Status dependency property. A change to
 * Status raises a notification for ErrorPanel, whose getter rebuilds error and warning icons with
 * tooltip grids listing each offending property.
 */
namespace БК {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ObjectModel.DataProcessing;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using log4net;
    using Grid = System.Windows.Controls.Grid;

    [DebuggerDisplay("{Title}")]
    public class Раздел: SerializableObject, IEnumerable<Раздел> {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds an array of (state, message, property name, source object) tuples with this
        /// section's validation results; its default is null.
        /// </summary>
        public static readonly DependencyProperty StatusProperty;
        /// <summary>
        /// Selection flag for the section; its default is false.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        /// <summary>
        /// Enumerating a section yields only its direct children, not the whole subtree; use
        /// РазделыВПлоскомВиде for the subtree.
        /// </summary>
        IEnumerator<Раздел> IEnumerable<Раздел>.GetEnumerator() {
            return Sections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return Sections.GetEnumerator();
        }

        /// <summary>
        /// Small icon, set in every constructor; the primary constructor falls back to the Пусто
        /// template when no template is given.
        /// </summary>
        public ContentControl Изображение { get; set; }
        /// <summary>
        /// Large icon, set only by the string-key constructor when a resource with the 32 key
        /// exists; otherwise it stays null.
        /// </summary>
        public ContentControl Изображение32 { get; set; }
        public ObservableCollection<Раздел> Sections { get; private set; }
        public string Title { get; private set; }

        /// <summary>
        /// Looks up propertyName on the source through TypeDescriptor and returns the text of its
        /// DisplayNameAttribute. It falls back to the raw propertyName when the source is null, the
        /// property is not found or it has no such attribute.
        /// </summary>
        private string GetPropertyDisplayName(object source, string propertyName) {
            if (source != null) {
                var props = TypeDescriptor.GetProperties(source);
                var p = props.OfType<PropertyDescriptor>().FirstOrDefault(i => i.Name == propertyName);
                if (p != null) {
                    var dn = p.Attributes.OfType<DisplayNameAttribute>().FirstOrDefault();
                    if (dn != null) {
                        return dn.DisplayName;
                    }
                }
            }
            return propertyName;
        }

        /// <summary>
        /// Builds a two-column grid with one auto-height row per tuple: the bold property label
        /// takes one third of the width and the wrapped message takes two thirds. An empty array
        /// yields null, so the icon gets no tooltip.
        /// </summary>
        private Grid BuildToolTip(System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[] source) {
            if (source.Length > 0) {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
                grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)});
                // For example, three tuples give rows 0, 1 and 2, each with its label in column 0
                // and its Item2 message in column 1.
                for (var i = 0; i < source.Length; i++) {
                    grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    var text = new TextBlock {Text = source[i].Item2, TextWrapping = TextWrapping.Wrap};
                    // Item3 is the property name and Item4 the object whose DisplayName is used
                    // for the label.
                    var label = new TextBlock {Text = GetPropertyDisplayName(source[i].Item4, source[i].Item3), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 10, 0), FontWeight = FontWeights.Bold};
                    grid.Children.Add(text);
                    grid.Children.Add(label);
                    Grid.SetColumn(label, 0);
                    Grid.SetColumn(text, 1);
                    Grid.SetRow(label, i);
                    Grid.SetRow(text, i);
                }
                return grid;
            }
            return null;
        }

        /// <summary>
        /// Creates a new horizontal panel on every read, so bindings get a fresh set of icons after
        /// each ErrorPanel notification. The panel stays empty when Status is null or holds neither
        /// errors nor warnings.
        /// </summary>
        public object ErrorPanel {
            get {
                var res = new StackPanel {Orientation = Orientation.Horizontal};
                if (Status != null) {
                    // Tuples in any state other than Error or Warning are ignored.
                    var errors = Status.Where(i => i.Item1 == DataErrorInfoState.Error).ToArray();
                    var warnings = Status.Where(i => i.Item1 == DataErrorInfoState.Warning).ToArray();
                    if (errors.Length > 0) {
                        // LoadContent instantiates the resource template's content, so each panel
                        // gets its own icon element.
                        var e = ((ControlTemplate) Application.Current.Resources["Ошибка"]).LoadContent() as FrameworkElement;
                        e.ToolTip = BuildToolTip(errors);
                        res.Children.Add(e);
                    }
                    if (warnings.Length > 0) {
                        var e = ((ControlTemplate) Application.Current.Resources["Предупреждение"]).LoadContent() as FrameworkElement;
                        e.ToolTip = BuildToolTip(warnings);
                        // Only the warning icon is forced to 16x16; the error icon keeps the size
                        // from its template.
                        e.Height = 16;
                        e.Width = 16;
                        res.Children.Add(e);
                    }
                }
                return res;
            }
        }

        internal System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[] Status {
            get { return (System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[]) GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public string HelpKey { get; private set; }
        public Uri Uri { get; private set; }

        public bool IsSelected {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Registers both dependency properties with Раздел as owner, before any instance can call
        /// GetValue or SetValue.
        /// </summary>
        static Раздел() {
            StatusProperty = DependencyProperty.Register("Status", typeof (System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[]), typeof (Раздел), new FrameworkPropertyMetadata(null));
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof (bool), typeof (Раздел), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Every other constructor ends up here, so Sections is never null and Изображение always
        /// has a template.
        /// </summary>
        public Раздел(string title, Uri uri, ControlTemplate изображение, string helpKey = null) {
            Sections = new ObservableCollection<Раздел>();
            HelpKey = helpKey;
            Title = title;
            Uri = uri;
            Изображение = new ContentControl {Template = изображение ?? (ControlTemplate) Application.Current.Resources["Пусто"], Focusable = false};
        }

        /// <summary>
        /// Treats the path as a relative Uri, for example "/БК;component/Страницы/Доходы.xaml".
        /// </summary>
        public Раздел(string title, string uri, ControlTemplate изображение, string helpKey = null)
            : this(title, new Uri(uri, UriKind.Relative), изображение, helpKey) {
        }

        /// <summary>
        /// Resolves icons by resource key after the chained constructor has set the Пусто fallback.
        /// A ControlTemplate resource becomes the template, and a BitmapImage resource is wrapped
        /// in an Image. Any other resource type, or a missing key, leaves the earlier value in
        /// place.
        /// </summary>
        public Раздел(string title, string uri, string изображение = null, string helpKey = null)
            : this(title, new Uri(uri, UriKind.Relative), null, helpKey) {
            if (изображение != null) {
                var r = Application.Current.Resources[изображение];
                // The large icon key inserts 32 before every colon, so "Изображение:Доходы"
                // becomes "Изображение32:Доходы".
                var r32 = Application.Current.Resources[изображение.Replace(":", "32:")];
                if (r != null) {
                    if (r is ControlTemplate) {
                        Изображение = new ContentControl {Template = (ControlTemplate) r, Focusable = false};
                    }
                    else if (r is System.Windows.Media.Imaging.BitmapImage) {
                        Изображение = new ContentControl {Content = new Image {Source = (System.Windows.Media.Imaging.BitmapImage) r}, Focusable = false};
                    }
                }
                if (r32 != null) {
                    if (r32 is ControlTemplate) {
                        Изображение32 = new ContentControl {Template = (ControlTemplate) r32, Focusable = false};
                    }
                    else if (r32 is System.Windows.Media.Imaging.BitmapImage) {
                        Изображение32 = new ContentControl {Content = new Image {Source = (System.Windows.Media.Imaging.BitmapImage) r32}, Focusable = false};
                    }
                }
            }
        }

        /// <summary>
        /// This Add lets tree literals such as new Раздел(...) { child1, child2 } compile as
        /// collection initializers; a null child is rejected.
        /// </summary>
        public void Add(Раздел section) {
            if (section == null) {
                throw new ArgumentNullException("section");
            }
            Sections.Add(section);
        }

        /// <summary>
        /// Returns true as soon as one test matches, from the cheapest to the loosest: same
        /// reference, Uri equality, same original text, same text after unescaping
        /// percent-encoding, or y's unescaped text minus its first character equals x's.
        /// </summary>
        public static bool Equals(Uri x, Uri y) {
            if (Object.ReferenceEquals(x, y)) {
                return true;
            }
            if (x == y) {
                return true;
            }
            if (x.OriginalString == y.OriginalString) {
                return true;
            }
            var s1 = Uri.UnescapeDataString(x.OriginalString);
            var s2 = Uri.UnescapeDataString(y.OriginalString);
            if (s1 == s2) {
                return true;
            }
            // Only y loses its first character, so y "/Страницы/A.xaml" matches x
            // "Страницы/A.xaml", but not the other way round.
            if (s2.Substring(1) == s1) {
                return true;
            }
            return false;
        }

        public static bool Equals(Uri x, string y) {
            return Equals(x, new Uri(y, UriKind.Relative));
        }

        /// <summary>
        /// Runs a depth-first, pre-order search and returns the first section whose Uri matches
        /// under the same tests as Equals. The argument plays the role of x and this section's Uri
        /// the role of y. A null uri returns null.
        /// </summary>
        internal Раздел FindSectionByUri(Uri uri) {
            if (uri != null) {
                if (Object.ReferenceEquals(Uri, uri)) {
                    return this;
                }
                if (Uri == uri) {
                    return this;
                }
                if (Uri.OriginalString == uri.OriginalString) {
                    return this;
                }
                var s1 = Uri.UnescapeDataString(uri.OriginalString);
                var s2 = Uri.UnescapeDataString(Uri.OriginalString);
                if (s1 == s2) {
                    return this;
                }
                // Strips the leading character of this section's own Uri, so a stored
                // "/БК;component/Страницы/Доходы.xaml" is also found by
                // "БК;component/Страницы/Доходы.xaml".
                if (s2.Substring(1) == s1) {
                    return this;
                }
                // Children are tried in collection order, so when several sections share a page
                // Uri the earliest one in pre-order wins.
                for (var i = 0; i < Sections.Count; i++) {
                    var r = Sections[i].FindSectionByUri(uri);
                    if (r != null) {
                        return r;
                    }
                }
            }
            return null;
        }

        internal Раздел FindSectionByUri(string uri) {
            return FindSectionByUri(new Uri(uri, UriKind.Relative));
        }

        /// <summary>
        /// A change to Status raises a change notification for ErrorPanel, so bound views read the
        /// computed panel again.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (Object.ReferenceEquals(e.Property, StatusProperty)) {
                OnPropertyChanged("ErrorPanel");
            }
        }

        /// <summary>
        /// Lazily yields this section, then each child's flattened list in turn. This gives
        /// pre-order: a parent comes before its children, and the children keep their collection
        /// order.
        /// </summary>
        internal IEnumerable<Раздел> РазделыВПлоскомВиде {
            get {
                yield return this;
                foreach (var секция in Sections) {
                    foreach (var раздел in секция.РазделыВПлоскомВиде) {
                        yield return раздел;
                    }
                }
            }
        }
    }
}
