// The controls' default styles (GetValueUC's template) are in Themes/Generic.xaml of this assembly.
[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]
