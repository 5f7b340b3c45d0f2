/*
 * Builds the mold card in code. Its header, pipe and production labels, and the "Next" button are
 * always visible. IsMode1 shows the temperature captions, entries and remarks. IsMode2 shows the
 * tick, injection times, durations and their captions. Each record button instead follows its own
 * flag: FastPlay, Play, Stop or Eject. The static helpers build the repeated controls, so each new
 * field needs only one line in the children list.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class MoldItemView : ContentView
    {
        /// <summary>
        /// Holds the outer frame, which becomes the view's whole Content.
        /// </summary>
        private Frame frm;

        /// <summary>
        /// Builds the whole card in code. Every binding path names a member of
        /// AddMoldItemViewModel, so the card needs one as its BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            var moldLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            moldLabel.SetBinding(Label.TextProperty, new Binding(nameof(AddMoldItemViewModel.Mold), stringFormat: "Mold {0}"));

            var overrideButton = new Button
            {
                Text = "Override",
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            overrideButton.SetBinding(Button.CommandProperty, nameof(AddMoldItemViewModel.OverrideCommand));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { moldLabel, overrideButton }
            };

            var pipeNoLabel = new Label();
            pipeNoLabel.SetBinding(Label.TextProperty, new Binding(nameof(AddMoldItemViewModel.PipeNo), stringFormat: "Pipe {0}"));

            var prodNoLabel = new Label();
            prodNoLabel.SetBinding(Label.TextProperty, new Binding(nameof(AddMoldItemViewModel.ProdNo), stringFormat: "Production {0}"));

            var remarksEntry = new Entry { Placeholder = "Remarks" };
            remarksEntry.SetBinding(Entry.TextProperty, nameof(AddMoldItemViewModel.MoldRemarks));
            remarksEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(AddMoldItemViewModel.IsMode1));

            var modeButton = new Button { Text = "Next" };
            modeButton.SetBinding(Button.CommandProperty, nameof(AddMoldItemViewModel.ModeCommand));

            var tickLabel = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            tickLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(AddMoldItemViewModel.IsMode2));
            tickLabel.SetBinding(Label.TextProperty, nameof(AddMoldItemViewModel.TickStr));

            var content = new StackLayout
            {
                Spacing = 6,
                Children =
                {
                    header,
                    pipeNoLabel,
                    prodNoLabel,
                    CreateCaption("Temperatures", nameof(AddMoldItemViewModel.IsMode1)),
                    CreateCaption("Mold (north / south)", nameof(AddMoldItemViewModel.IsMode1)),
                    CreateNumericEntry("North mold", nameof(AddMoldItemViewModel.NorthMoldTemp)),
                    CreateNumericEntry("South mold", nameof(AddMoldItemViewModel.SouthMoldTemp)),
                    CreateCaption("Pipe (north / south)", nameof(AddMoldItemViewModel.IsMode1)),
                    CreateNumericEntry("North pipe", nameof(AddMoldItemViewModel.NorthPipeTemp)),
                    CreateNumericEntry("South pipe", nameof(AddMoldItemViewModel.SouthPipeTemp)),
                    CreateCaption("Coated pipe (north / south)", nameof(AddMoldItemViewModel.IsMode1)),
                    CreateNumericEntry("North coated pipe", nameof(AddMoldItemViewModel.NorthCoatedPipeTemp)),
                    CreateNumericEntry("South coated pipe", nameof(AddMoldItemViewModel.SouthCoatedPipeTemp)),
                    CreateCaption("Ambient", nameof(AddMoldItemViewModel.IsMode1)),
                    CreateNumericEntry("Ambient", nameof(AddMoldItemViewModel.AmbiantTemp)),
                    CreateCaption("Remarks", nameof(AddMoldItemViewModel.IsMode1)),
                    remarksEntry,
                    modeButton,
                    tickLabel,
                    CreateCaption("Injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateCaption("Start injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateTimeLabel(nameof(AddMoldItemViewModel.StartInjection)),
                    CreateCaption("Start slow injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateTimeLabel(nameof(AddMoldItemViewModel.StartSlowInjection)),
                    CreateCaption("End injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateTimeLabel(nameof(AddMoldItemViewModel.EndInjection)),
                    CreateCaption("Pipe removal", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateTimeLabel(nameof(AddMoldItemViewModel.EndPull)),
                    CreateCaption("Fast injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateDurationLabel(nameof(AddMoldItemViewModel.FastInjectionStr)),
                    CreateCaption("Slow injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateDurationLabel(nameof(AddMoldItemViewModel.SlowInjectionStr)),
                    CreateCaption("Total injection", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateDurationLabel(nameof(AddMoldItemViewModel.TotalInjectionStr)),
                    CreateCaption("Total pipe", nameof(AddMoldItemViewModel.IsMode2)),
                    CreateDurationLabel(nameof(AddMoldItemViewModel.TotalPipeStr)),
                    CreateRecordButton("Start injection", nameof(AddMoldItemViewModel.RecordStartInjectionTimeCommand), nameof(AddMoldItemViewModel.FastPlay)),
                    CreateRecordButton("Start slow injection", nameof(AddMoldItemViewModel.RecordStartSlowInjectionTimeCommand), nameof(AddMoldItemViewModel.Play)),
                    CreateRecordButton("End injection", nameof(AddMoldItemViewModel.RecordEndInjectionTimeCommand), nameof(AddMoldItemViewModel.Stop)),
                    CreateRecordButton("Pipe removal", nameof(AddMoldItemViewModel.RecordPipeRemovaleTimeCommand), nameof(AddMoldItemViewModel.Eject))
                }
            };

            frm = new Frame
            {
                Padding = 10,
                CornerRadius = 8,
                HasShadow = true,
                Content = content
            };

            Content = frm;
        }

        /// <summary>
        /// Caption text is fixed. Only its visibility is bound.
        /// </summary>
        private static Label CreateCaption(string text, string visibilityPath)
        {
            var label = new Label
            {
                Text = text,
                FontAttributes = FontAttributes.Bold
            };
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return label;
        }

        private static Entry CreateNumericEntry(string placeholder, string valuePath)
        {
            var entry = new Entry
            {
                Placeholder = placeholder,
                Keyboard = Keyboard.Numeric
            };
            entry.SetBinding(Entry.TextProperty, valuePath);
            // Numeric entries are tied to mode 1 here, so no caller can show them in mode 2.
            entry.SetBinding(VisualElement.IsVisibleProperty, nameof(AddMoldItemViewModel.IsMode1));
            return entry;
        }

        private static Label CreateTimeLabel(string valuePath)
        {
            var label = new Label();
            // HH gives a 24-hour clock, e.g. 14:05:09.
            label.SetBinding(Label.TextProperty, new Binding(valuePath, stringFormat: "{0:HH:mm:ss}"));
            label.SetBinding(VisualElement.IsVisibleProperty, nameof(AddMoldItemViewModel.IsMode2));
            return label;
        }

        private static Label CreateDurationLabel(string valuePath)
        {
            var label = new Label();
            // Shows the bound string unformatted, unlike the time labels.
            label.SetBinding(Label.TextProperty, valuePath);
            label.SetBinding(VisualElement.IsVisibleProperty, nameof(AddMoldItemViewModel.IsMode2));
            return label;
        }

        /// <summary>
        /// Visibility comes from the given path rather than from IsMode2, so each button can appear
        /// on its own.
        /// </summary>
        private static Button CreateRecordButton(string text, string commandPath, string visibilityPath)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, commandPath);
            button.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return button;
        }
    }
}
