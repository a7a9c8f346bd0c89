/*
 * A button whose icon and tooltip switch between default, active and disabled states. The icon
 * path joins the current theme's asset folder with ActiveImageName or DefaultImageName, depending
 * on ActiveCondition. It is rebuilt whenever those properties change and on each theme change
 * event. Tooltip text gives the disabled state priority over the active state, and a disabled
 * feature's tooltip turns red when it opens.
 */
using System.Windows;
using System.Windows.Controls;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Controls;

public partial class GarlelioFeatureButton : Button, IThemeAware
{
    /// <summary>
    /// True selects the active image and the active tooltip text.
    /// </summary>
    public static readonly DependencyProperty ActiveConditionProperty = DependencyProperty.Register("ActiveCondition", typeof(bool), typeof(GarlelioFeatureButton),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
    public bool ActiveCondition
    {
        get { return (bool)GetValue(ActiveConditionProperty); }
        set { SetValue(ActiveConditionProperty, value); }
    } 

    public static readonly DependencyProperty ActiveImageNameProperty = DependencyProperty.Register("ActiveImageName", typeof(string), typeof(GarlelioFeatureButton));
    
    /// <summary>
    /// Takes precedence over ActiveCondition when the tooltip text is chosen.
    /// </summary>
    public static readonly DependencyProperty IsFeatureDisabledProperty = DependencyProperty.Register("IsFeatureDisabled", typeof(bool), typeof(GarlelioFeatureButton));
    
    public static readonly DependencyProperty DefaultImageNameProperty = DependencyProperty.Register("DefaultImageName", typeof(string), typeof(GarlelioFeatureButton));
    
    public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(double), typeof(GarlelioFeatureButton),
        new PropertyMetadata(24.0)); 
    
    public static readonly DependencyProperty ActiveToolTipProperty = DependencyProperty.Register("ActiveToolTip", typeof(string), typeof(GarlelioFeatureButton));
    
    public static readonly DependencyProperty DefaultToolTipProperty = DependencyProperty.Register("DefaultToolTip", typeof(string), typeof(GarlelioFeatureButton));
    
    public static readonly DependencyProperty FeatureDisabledToolTipProperty = DependencyProperty.Register("FeatureDisabledToolTip", typeof(string), typeof(GarlelioFeatureButton));


    public bool IsFeatureDisabled
    {
        get { return (bool)GetValue(IsFeatureDisabledProperty); }
        set { SetValue(IsFeatureDisabledProperty, value); }
    }

    public string ActiveImageName
    {
        get { return (string)GetValue(ActiveImageNameProperty); }
        set { SetValue(ActiveImageNameProperty, value); }
    }

    public string DefaultImageName
    {
        get { return (string)GetValue(DefaultImageNameProperty); }
        set { SetValue(DefaultImageNameProperty, value); }
    }

    public double ImageSize
    {
        get { return (double)GetValue(ImageSizeProperty); }
        set { SetValue(ImageSizeProperty, value); }
    }

    public string ActiveToolTip
    {
        get { return (string)GetValue(ActiveToolTipProperty); }
        set { SetValue(ActiveToolTipProperty, value); }
    }

    public string DefaultToolTip
    {
        get { return (string)GetValue(DefaultToolTipProperty); }
        set { SetValue(DefaultToolTipProperty, value); }
    }

    public string FeatureDisabledToolTip
    {
        get { return (string)GetValue(FeatureDisabledToolTipProperty); }
        set { SetValue(FeatureDisabledToolTipProperty, value); }
    }

    public GarlelioFeatureButton()
    {
        InitializeComponent();
        // Runs before any bindings apply, so the image names are still null here; setting
        // the image names or ActiveCondition refreshes it later.
        this.RefreshIcon();
        ((IThemeHandler)App.ServiceProvider.GetService(typeof(IThemeHandler))).ThemeHasChanged += this.ThemeChanged;
    }

    public void ThemeChanged(string newTheme)
    {
        this.RefreshIcon();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // Properties are matched by their registered name strings, so renaming a property means
        // updating these checks.
        base.OnPropertyChanged(e);
        // ActiveCondition, ActiveImageName and DefaultImageName changes refresh the icon.
        if (e.Property.Name == "ActiveCondition")
        {
            RefreshIcon();
            // ActiveCondition chooses both the image and the tooltip text, so both are refreshed.
            RefreshToolTip();
        }
        else if (e.Property.Name == "ActiveImageName" || e.Property.Name == "DefaultImageName")
        {
            RefreshIcon();
        }
        else if (e.Property.Name == "IsFeatureDisabled" || 
                 e.Property.Name == "FeatureDisabledToolTip" ||
                 e.Property.Name == "ActiveToolTip" ||
                 e.Property.Name == "DefaultToolTip")
        {
            RefreshToolTip();
        }
    }

    protected override void OnToolTipOpening(ToolTipEventArgs e)
    {
        base.OnToolTipOpening(e);
        // Requires the ToolTip property to hold a ToolTip instance, since other content makes this
        // cast throw.
        var toolTip = (ToolTip)ToolTip;

        if (IsFeatureDisabled)
        {
            // A new red brush is created each time the tooltip opens while the feature is
            // disabled.
            toolTip.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }
    }

    private void RefreshIcon()
    {
        // Folder F with ActiveCondition true and ActiveImageName N gives the path F/N; when it is
        // false, DefaultImageName is used.
        ButtonImage.Source = Helpers.Accessories.GetImageSourceFromResources(this.ActiveCondition ? ViewModels.Base.ViewModelBase.CurrentThemeAssetsFolderPath + "/" + this.ActiveImageName : ViewModels.Base.ViewModelBase.CurrentThemeAssetsFolderPath + "/" + this.DefaultImageName);
    }

    private void RefreshToolTip()
    {
        // The pattern match turns this into a no-op when the tooltip is not a ToolTip object.
        if (ToolTip is not ToolTip toolTip) return;
        
        if (IsFeatureDisabled)
        {
            toolTip.Content = FeatureDisabledToolTip;
        }
        else if (ActiveCondition)
        {
            toolTip.Content = ActiveToolTip;
        }
        else
        {
            toolTip.Content = DefaultToolTip;
        }
    }
}
