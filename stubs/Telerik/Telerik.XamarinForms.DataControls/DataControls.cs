// Stand-in for Telerik.XamarinForms.DataControls: the project declares its xmlns (ReviewAndSignQCReport.xaml) but uses none of its types.
