// Stand-in for Telerik's RadDataForm: a header Label (DisplayOptions.Header or the name) and an
// editor for each public property of Source; edits are written back to Source as they happen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Telerik.XamarinForms.Common.DataAnnotations;
using Telerik.XamarinForms.Input.DataForm;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// Builds plain Xamarin.Forms editors with no validation, so Telerik's validators and error
    /// messages have no counterpart here, and only these five editor types exist, fewer than
    /// Telerik's set.
    /// </summary>
    public enum EditorType
    {
        TextEditor,
        IntegerEditor,
        DateEditor,
        TimeEditor,
        PickerEditor
    }

    public class RadDataForm : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(RadDataForm), null,
                propertyChanged: (b, o, n) => ((RadDataForm)b).Build());

        public static readonly BindableProperty PropertyDataSourceProviderProperty =
            BindableProperty.Create(nameof(PropertyDataSourceProvider), typeof(PropertyDataSourceProvider), typeof(RadDataForm), null,
                propertyChanged: (b, o, n) => ((RadDataForm)b).Build());

        readonly StackLayout layout = new StackLayout();
        readonly Dictionary<string, List<EditorType>> registered = new Dictionary<string, List<EditorType>>();
        readonly List<KeyValuePair<string, Action>> refreshers = new List<KeyValuePair<string, Action>>();
        INotifyPropertyChanged watched;
        bool refreshing;

        public RadDataForm()
        {
            Content = layout;
        }

        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public PropertyDataSourceProvider PropertyDataSourceProvider
        {
            get => (PropertyDataSourceProvider)GetValue(PropertyDataSourceProviderProperty);
            set => SetValue(PropertyDataSourceProviderProperty, value);
        }

        // Registering a second editor for a property adds to the first: a DateTime registered as
        // both TimeEditor and DateEditor gets both pickers.
        public void RegisterEditor(string propertyName, EditorType editorType)
        {
            if (!registered.TryGetValue(propertyName, out var types))
                registered[propertyName] = types = new List<EditorType>();
            if (!types.Contains(editorType))
                types.Add(editorType);
            Build();
        }

        void Build()
        {
            if (watched != null)
                watched.PropertyChanged -= OnSourcePropertyChanged;
            layout.Children.Clear();
            refreshers.Clear();
            watched = Source as INotifyPropertyChanged;
            if (Source == null)
                return;
            if (watched != null)
                watched.PropertyChanged += OnSourcePropertyChanged;

            foreach (var property in Source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                    continue;
                var header = property.GetCustomAttribute<DisplayOptionsAttribute>()?.Header ?? property.Name;
                layout.Children.Add(new Label { Text = header });
                foreach (var type in EditorTypes(property))
                    layout.Children.Add(CreateEditor(property, type));
            }
            Refresh(null);
        }

        IEnumerable<EditorType> EditorTypes(PropertyInfo property)
        {
            if (registered.TryGetValue(property.Name, out var types))
                return types;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(DateTime))
                return new[] { EditorType.DateEditor, EditorType.TimeEditor };
            if (property.GetCustomAttribute<DataSourceKeyAttribute>() != null)
                return new[] { EditorType.PickerEditor };
            return new[] { EditorType.TextEditor };
        }

        View CreateEditor(PropertyInfo property, EditorType type)
        {
            object Get() => property.GetValue(Source);
            void Set(object value)
            {
                if (!refreshing)
                    property.SetValue(Source, value);
            }
            DateTime GetDate() => Get() as DateTime? ?? DateTime.Today;

            switch (type)
            {
                case EditorType.DateEditor:
                    var datePicker = new DatePicker();
                    datePicker.DateSelected += (s, e) => Set(datePicker.Date + GetDate().TimeOfDay);
                    AddRefresher(property.Name, () => datePicker.Date = GetDate().Date);
                    return datePicker;

                case EditorType.TimeEditor:
                    var timePicker = new TimePicker();
                    timePicker.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                            Set(GetDate().Date + timePicker.Time);
                    };
                    AddRefresher(property.Name, () => timePicker.Time = GetDate().TimeOfDay);
                    return timePicker;

                case EditorType.PickerEditor:
                    var key = property.GetCustomAttribute<DataSourceKeyAttribute>()?.Key ?? property.Name;
                    var picker = new Picker { ItemsSource = PropertyDataSourceProvider?.GetSourceForKey(key) };
                    picker.SelectedIndexChanged += (s, e) => Set(picker.SelectedItem);
                    AddRefresher(property.Name, () => picker.SelectedItem = Get());
                    return picker;

                default:
                    var entry = new Entry();
                    if (type == EditorType.IntegerEditor)
                        entry.Keyboard = Keyboard.Numeric;
                    // Text that does not convert to the property's type is left unwritten without
                    // any message; IntegerEditor is only this Entry with a numeric keyboard, not
                    // Telerik's numeric input with its spin buttons.
                    entry.TextChanged += (s, e) =>
                    {
                        if (TryConvert(e.NewTextValue, property.PropertyType, out object value))
                            Set(value);
                    };
                    AddRefresher(property.Name, () =>
                    {
                        var value = Get();
                        if (!TryConvert(entry.Text, property.PropertyType, out object shown) || !Equals(shown, value))
                            entry.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
                    });
                    return entry;
            }
        }

        void AddRefresher(string propertyName, Action refresh)
        {
            refreshers.Add(new KeyValuePair<string, Action>(propertyName, refresh));
        }

        static bool TryConvert(string text, Type type, out object value)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            value = null;
            if (string.IsNullOrEmpty(text))
                return target == typeof(string) || target != type || !type.IsValueType;
            try
            {
                value = Convert.ChangeType(text, target, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh(e.PropertyName);
        }

        void Refresh(string propertyName)
        {
            refreshing = true;
            foreach (var refresher in refreshers.Where(r => string.IsNullOrEmpty(propertyName) || r.Key == propertyName))
                refresher.Value();
            refreshing = false;
        }
    }
}
