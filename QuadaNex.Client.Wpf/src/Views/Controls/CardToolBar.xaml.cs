/*
 * A reusable card toolbar that exposes its title, caption, extra content and six action commands
 * as WPF dependency properties, so a hosting view can bind its own text and commands to them. The
 * code-behind only registers these properties and wraps them in CLR accessors; it holds no other
 * state and runs no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuadaNex.Client.Wpf.Views.Controls;

/// <summary>
/// Barre d'outils standard d'une fiche : titre et légende, enregistrement, suppression, aperçu,
/// impression, envoi par e-mail et fermeture, chaque action étant une commande liée.
/// </summary>
public partial class CardToolBar : UserControl
{
    /// <summary>
    /// InitializeComponent loads the control's XAML part, and it must run before any element
    /// declared there can be used.
    /// </summary>
    public CardToolBar() => InitializeComponent();

    /// <summary>
    /// Every registration passes no metadata, so each property defaults to null and has no change
    /// callback; values are only read and written through GetValue and SetValue.
    /// </summary>
    public static readonly DependencyProperty SaveCommandProperty =
        DependencyProperty.Register(nameof(SaveCommand), typeof(System.Windows.Input.ICommand), typeof(CardToolBar));
    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyProperty.Register(nameof(DeleteCommand), typeof(System.Windows.Input.ICommand), typeof(CardToolBar));
    public static readonly DependencyProperty PreviewCommandProperty =
        DependencyProperty.Register(nameof(PreviewCommand), typeof(System.Windows.Input.ICommand), typeof(CardToolBar));
    public static readonly DependencyProperty PrintCommandProperty =
        DependencyProperty.Register(nameof(PrintCommand), typeof(System.Windows.Input.ICommand), typeof(CardToolBar));
    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(nameof(CloseCommand), typeof(System.Windows.Input.ICommand), typeof(CardToolBar));
    /// <summary>
    /// Title and Caption are registered as string, so WPF rejects any non-string value set through
    /// SetValue.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(CardToolBar));
    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(nameof(Caption), typeof(string), typeof(CardToolBar));
    public static readonly DependencyProperty EmailCommandProperty =
        DependencyProperty.Register(nameof(EmailCommand), typeof(System.Windows.Input.ICommand), typeof(CardToolBar));
    /// <summary>
    /// ExtraContent is typed as object, so any element or data object can be supplied; how it is
    /// shown is left to the XAML.
    /// </summary>
    public static readonly DependencyProperty ExtraContentProperty =
        DependencyProperty.Register(nameof(ExtraContent), typeof(object), typeof(CardToolBar));

    /// <summary>
    /// Bindings declared in XAML call GetValue and SetValue directly and bypass these wrappers, so
    /// any logic added to a getter or setter would not run for bound values.
    /// </summary>
    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>Légende brève affichée sous le titre.</summary>
    public string? Caption
    {
        get => (string?)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public System.Windows.Input.ICommand? SaveCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(SaveCommandProperty);
        set => SetValue(SaveCommandProperty, value);
    }

    public System.Windows.Input.ICommand? DeleteCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public System.Windows.Input.ICommand? PreviewCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(PreviewCommandProperty);
        set => SetValue(PreviewCommandProperty, value);
    }

    public System.Windows.Input.ICommand? PrintCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(PrintCommandProperty);
        set => SetValue(PrintCommandProperty, value);
    }

    public System.Windows.Input.ICommand? EmailCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(EmailCommandProperty);
        set => SetValue(EmailCommandProperty, value);
    }

    /// <summary>
    /// Null by default, since the registration gives no default value.
    /// </summary>
    public object? ExtraContent
    {
        get => GetValue(ExtraContentProperty);
        set => SetValue(ExtraContentProperty, value);
    }

    public System.Windows.Input.ICommand? CloseCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }
}
