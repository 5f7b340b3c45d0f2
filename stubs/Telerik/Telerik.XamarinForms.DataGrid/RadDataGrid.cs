// Stand-in for Telerik's RadDataGrid: a header row of Labels and a CollectionView with one row per
// item (sorted by SortDescriptors), a Label per column, or an Entry/CheckBox where the user may
// edit; selecting rows raises SelectionChanged; edits run BeginEdit/CommitEdit through Commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Telerik.XamarinForms.Common.Data;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataGrid
{
    /// <summary>
    /// Draws the grid as a header of Labels over a CollectionView and rebuilds it whenever the
    /// items, columns or sort change; it has no tap-to-sort, filtering or grouping, all of which
    /// Telerik's RadDataGrid offers.
    /// </summary>
    public enum DataGridSelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum DataGridUserEditMode
    {
        None,
        Cell
    }

    public class RadDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadDataGrid), null,
                propertyChanged: (b, o, n) => ((RadDataGrid)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(DataGridSelectionMode), typeof(RadDataGrid), DataGridSelectionMode.Single,
                propertyChanged: (b, o, n) => ((RadDataGrid)b).rows.SelectionMode = (Xamarin.Forms.SelectionMode)(int)(DataGridSelectionMode)n);

        public static readonly BindableProperty UserEditModeProperty =
            BindableProperty.Create(nameof(UserEditMode), typeof(DataGridUserEditMode), typeof(RadDataGrid), DataGridUserEditMode.None,
                propertyChanged: (b, o, n) => ((RadDataGrid)b).Refresh());

        public static readonly BindableProperty AutoGenerateColumnsProperty =
            BindableProperty.Create(nameof(AutoGenerateColumns), typeof(bool), typeof(RadDataGrid), true,
                propertyChanged: (b, o, n) => ((RadDataGrid)b).Refresh());

        readonly StackLayout header = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly CollectionView rows = new CollectionView { SelectionMode = Xamarin.Forms.SelectionMode.Single };
        bool silent;

        public RadDataGrid()
        {
            Columns.CollectionChanged += OnColumnsChanged;
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
            Commands.CollectionChanged += (s, e) =>
            {
                foreach (var command in Commands)
                    command.Owner = this;
            };
            rows.SelectionChanged += OnRowsSelectionChanged;
            Content = new StackLayout { Spacing = 0, Children = { header, rows } };
            Refresh();
        }

        public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataGridSelectionMode SelectionMode
        {
            get => (DataGridSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public DataGridUserEditMode UserEditMode
        {
            get => (DataGridUserEditMode)GetValue(UserEditModeProperty);
            set => SetValue(UserEditModeProperty, value);
        }

        // Generated columns (one per public property of the items) are used only when no column is declared.
        public bool AutoGenerateColumns
        {
            get => (bool)GetValue(AutoGenerateColumnsProperty);
            set => SetValue(AutoGenerateColumnsProperty, value);
        }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();

        public ObservableCollection<PropertySortDescriptor> SortDescriptors { get; } = new ObservableCollection<PropertySortDescriptor>();

        public ObservableCollection<DataGridCommand> Commands { get; } = new ObservableCollection<DataGridCommand>();

        public DataGridCommandService CommandService { get; } = new DataGridCommandService();

        public object SelectedItem => rows.SelectedItem;

        public IList<object> SelectedItems => rows.SelectionMode == Xamarin.Forms.SelectionMode.Multiple
            ? rows.SelectedItems
            : rows.SelectedItem == null ? new List<object>() : new List<object> { rows.SelectedItem };

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
                SetInheritedBindingContext(column, BindingContext);
        }

        void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (DataGridColumn column in e.NewItems ?? new DataGridColumn[0])
            {
                SetInheritedBindingContext(column, BindingContext);
                column.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName != BindingContextProperty.PropertyName)
                        Refresh();
                };
            }
            Refresh();
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsChanged;
            Refresh();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        // Rebuilds the header, the row template and the sorted rows; a selected item that is no
        // longer among the items is dropped from the selection without an event.
        void Refresh()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var columns = Columns.Where(c => c.IsVisible).ToList();
            // Every generated column is a text column here, while Telerik picks each generated
            // column's type from its property's type, such as numerical, boolean or date.
            if (Columns.Count == 0 && AutoGenerateColumns && items.Count > 0)
                columns = items[0].GetType().GetRuntimeProperties()
                    .Where(p => p.CanRead && p.GetMethod.IsPublic && !p.GetMethod.IsStatic && p.GetIndexParameters().Length == 0)
                    .Select(p => (DataGridColumn)new DataGridTextColumn { PropertyName = p.Name, HeaderText = p.Name })
                    .ToList();

            header.Children.Clear();
            foreach (var column in columns)
                header.Children.Add(new Label { Text = column.HeaderText ?? column.PropertyName, FontAttributes = FontAttributes.Bold });

            IOrderedEnumerable<object> sorted = null;
            foreach (var descriptor in SortDescriptors)
            {
                Func<object, object> key = item => PropertyPath.GetValue(item, descriptor.PropertyName);
                bool descending = descriptor.SortOrder == SortOrder.Descending;
                if (sorted == null)
                    sorted = descending ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default);
                else
                    sorted = descending ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default);
            }

            silent = true;
            if (rows.SelectedItem != null && !items.Contains(rows.SelectedItem))
                rows.SelectedItem = null;
            foreach (var stale in rows.SelectedItems.Where(i => !items.Contains(i)).ToList())
                rows.SelectedItems.Remove(stale);
            silent = false;

            rows.ItemTemplate = new DataTemplate(() => CreateRow(columns));
            rows.ItemsSource = sorted?.ToList() ?? items;
        }

        View CreateRow(List<DataGridColumn> columns)
        {
            // The header and each row are separate horizontal StackLayouts sized by their own
            // content, and no column's Width is applied, so cells need not line up under their
            // headers as they do in Telerik's grid.
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var column in columns)
            {
                // In Cell edit mode every editable cell is an editor from the start, and BeginEdit
                // runs only on focus or typing, while Telerik shows the value and opens an editor
                // when the user taps the cell.
                if (UserEditMode == DataGridUserEditMode.Cell && column.CanUserEdit)
                    row.Children.Add(column is DataGridBooleanColumn ? CreateCheckBox(column) : CreateEntry(column));
                else
                    row.Children.Add(CreateLabel(column));
            }
            return row;
        }

        static View CreateLabel(DataGridColumn column)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(column.PropertyName, converter: new CellConverter(column)));
            return label;
        }

        // An edit begins when the Entry gets the focus or its text changes, and is committed when
        // the Entry completes or loses the focus.
        View CreateEntry(DataGridColumn column)
        {
            var entry = new Entry();
            EditContext context = null;
            bool showing = false;
            entry.BindingContextChanged += (s, e) =>
            {
                context = null;
                showing = true;
                entry.Text = Convert.ToString(PropertyPath.GetValue(entry.BindingContext, column.PropertyName), CultureInfo.CurrentCulture);
                showing = false;
            };
            void Begin()
            {
                if (context != null || entry.BindingContext == null)
                    return;
                context = new EditContext(new DataGridCellInfo(entry.BindingContext, column));
                Execute(DataGridCommandId.BeginEdit, context);
            }
            void Commit()
            {
                if (context == null)
                    return;
                var committed = context;
                context = null;
                committed.NewValue = entry.Text;
                Execute(DataGridCommandId.CommitEdit, committed);
            }
            entry.Focused += (s, e) => Begin();
            entry.TextChanged += (s, e) =>
            {
                if (!showing)
                    Begin();
            };
            entry.Completed += (s, e) => Commit();
            entry.Unfocused += (s, e) => Commit();
            return entry;
        }

        View CreateCheckBox(DataGridColumn column)
        {
            var checkBox = new CheckBox();
            bool showing = false;
            checkBox.BindingContextChanged += (s, e) =>
            {
                showing = true;
                checkBox.IsChecked = PropertyPath.GetValue(checkBox.BindingContext, column.PropertyName) as bool? == true;
                showing = false;
            };
            checkBox.CheckedChanged += (s, e) =>
            {
                if (showing || checkBox.BindingContext == null)
                    return;
                var context = new EditContext(new DataGridCellInfo(checkBox.BindingContext, column)) { NewValue = e.Value };
                Execute(DataGridCommandId.BeginEdit, context);
                Execute(DataGridCommandId.CommitEdit, context);
            };
            return checkBox;
        }

        void Execute(DataGridCommandId id, EditContext context)
        {
            var command = Commands.FirstOrDefault(c => c.Id == id);
            if (command == null)
                CommandService.ExecuteDefaultCommand(id, context);
            else if (command.CanExecute(context))
                command.Execute(context);
        }

        void OnRowsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (silent)
                return;
            var added = e.CurrentSelection.Except(e.PreviousSelection).ToList();
            var removed = e.PreviousSelection.Except(e.CurrentSelection).ToList();
            if (added.Count > 0 || removed.Count > 0)
                SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs(added, removed));
        }

        class CellConverter : IValueConverter
        {
            readonly DataGridColumn column;

            public CellConverter(DataGridColumn column)
            {
                this.column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return column.Format(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    public class DataGridSelectionChangedEventArgs : EventArgs
    {
        public DataGridSelectionChangedEventArgs(IEnumerable<object> addedItems, IEnumerable<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IEnumerable<object> AddedItems { get; }

        public IEnumerable<object> RemovedItems { get; }
    }

    public class DataGridCellInfo
    {
        public DataGridCellInfo(object item, DataGridColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; }

        public DataGridColumn Column { get; }
    }
}
