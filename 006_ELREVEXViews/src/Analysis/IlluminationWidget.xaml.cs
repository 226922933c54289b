/*
 * A WPF control that shows an image turned by an illumination angle, with bindable angle,
 * intensity and animation-switch properties. When it loads, it refreshes the bound angle and
 * intensity, turns the image to the current angle and sets its opacity from IsEnabled. After that,
 * angle changes turn the image only while IsAngleAnimated is true. Changes to intensity and to the
 * animation switch only reach protected virtual hooks, which do nothing here and exist for
 * subclasses to override.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELREVEX.Views.Analysis;

/// <summary>
/// Interaction logic for IlluminationWidget.xaml
/// </summary>
public partial class IlluminationWidget
{
    public static readonly DependencyProperty IsAngleAnimatedProperty = DependencyProperty.Register(
        nameof(IsAngleAnimated), typeof(bool), typeof(IlluminationWidget), new FrameworkPropertyMetadata(false, OnIsAngleAnimatedChanged));

    public static readonly DependencyProperty IlluminationIntensityProperty = DependencyProperty.Register(
        nameof(IlluminationIntensity), typeof(double), typeof(IlluminationWidget), new FrameworkPropertyMetadata(1.0, OnIlluminationIntensityChanged));

    public static readonly DependencyProperty IlluminationAngleProperty = DependencyProperty.Register(
        nameof(IlluminationAngle), typeof(double), typeof(IlluminationWidget), new FrameworkPropertyMetadata(45.0, OnIlluminationAngleChanged));

    public IlluminationWidget() {
        InitializeComponent();
        IsEnabledChanged += IlluminationWidget_IsEnabledChanged;
        Loaded += IlluminationWidget_Loaded;
    }

    private void IlluminationWidget_Loaded(object sender, RoutedEventArgs e) {
        // Re-reading both bindings on load makes sure the angle used on the next line is the bound
        // source value, not a stale or default one.
        GetBindingExpression(IlluminationIntensityProperty)?.UpdateTarget();
        GetBindingExpression(IlluminationAngleProperty)?.UpdateTarget();
        // The first turn on load ignores IsAngleAnimated, so the starting angle is shown even when
        // later changes are not animated.
        AnimateToAngle(IlluminationAngle);
        SetEnabledState();
    }

    private void SetEnabledState() {
        // A disabled widget stays visible but is drawn at half opacity; the IsEnabledChanged
        // handler keeps this in step.
        Opacity = IsEnabled ? 1.0 : 0.5;
    }

    private void IlluminationWidget_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
        SetEnabledState();
    }

    public bool IsAngleAnimated {
        get => (bool)GetValue(IsAngleAnimatedProperty);
        set => SetValue(IsAngleAnimatedProperty, value);
    }

    private static void OnIsAngleAnimatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var IlluminationWidget = (IlluminationWidget)d;
        var oldIsAngleAnimated = (bool)e.OldValue;
        var newIsAngleAnimated = IlluminationWidget.IsAngleAnimated;
        IlluminationWidget.OnIsAngleAnimatedChanged(oldIsAngleAnimated, newIsAngleAnimated);
    }

    protected virtual void OnIsAngleAnimatedChanged(bool oldIsAngleAnimated, bool newIsAngleAnimated) { }

    public double IlluminationIntensity {
        get => (double)GetValue(IlluminationIntensityProperty);
        set => SetValue(IlluminationIntensityProperty, value);
    }

    private static void OnIlluminationIntensityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var IlluminationWidget = (IlluminationWidget)d;
        var oldIlluminationIntensity = (double)e.OldValue;
        var newIlluminationIntensity = IlluminationWidget.IlluminationIntensity;
        IlluminationWidget.OnIlluminationIntensityChanged(oldIlluminationIntensity, newIlluminationIntensity);
    }

    protected virtual void OnIlluminationIntensityChanged(double oldIlluminationIntensity,
                                                          double newIlluminationIntensity) { }

    public double IlluminationAngle {
        get => (double)GetValue(IlluminationAngleProperty);
        set => SetValue(IlluminationAngleProperty, value);
    }

    private static void OnIlluminationAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var IlluminationWidget = (IlluminationWidget)d;
        var oldIlluminationAngle = (double)e.OldValue;
        var newIlluminationAngle = IlluminationWidget.IlluminationAngle;
        IlluminationWidget.OnIlluminationAngleChanged(oldIlluminationAngle, newIlluminationAngle);
    }

    protected virtual void OnIlluminationAngleChanged(double oldIlluminationAngle, double newIlluminationAngle) {
        // With IsAngleAnimated false, later angle changes leave the image where it is.
        if (IsAngleAnimated) {
            AnimateToAngle(newIlluminationAngle);
        }
    }

    public void AnimateToAngle(double toAngle) {
        var animation = new DoubleAnimation();
        // The C# remainder keeps the sign, so 370 becomes 10 and -30 stays -30.
        var targetAngle = toAngle % 360;
        // Reading Angle during or after an animation returns the animated value, so the delta is
        // measured from where the image is actually drawn.
        var currentAngle = ImageRotateTransform.Angle;
        // The target is shifted by a full turn so the image takes the shorter way round. For
        // example, from 10 to 350 the delta is 340, so the target becomes -10 and the image turns
        // 20 degrees backwards. Because of this, the stored angle can drift outside 0 to 360, such
        // as 370.
        var delta = targetAngle - currentAngle;
        if (delta > 180) {
            targetAngle -= 360;
        }
        else if (delta < -180) {
            targetAngle += 360;
        }
        animation.To = targetAngle;
        if (targetAngle < currentAngle) {
            animation.By = -1;
        }
        // Each turn lasts a quarter second and, with no From value, starts from the current
        // animated angle, so a new call smoothly replaces one that is still running.
        animation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
        ImageRotateTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, animation);
    }
}
