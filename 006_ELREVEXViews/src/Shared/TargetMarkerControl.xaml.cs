/*
 * A marker control bound to a TargetVO that implements IMarkerControl. A double click passes the
 * bound target to ViewCommands.SelectTargetCommand, and Reset clears both the target and the
 * selection flag. The change callbacks for TargetVo and ShowTargetName are virtual hooks that do
 * nothing in this class, so subclasses can override them to react.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Shared
{
  public partial class TargetMarkerControl : UserControl, IMarkerControl
  {
    public TargetMarkerControl()
    {
      InitializeComponent();
      PreviewMouseDoubleClick += TargetMarkerControl_PreviewMouseDoubleClick;
    }

    /// <summary>
    /// The tunnelling preview event runs before child elements see the double click. It is not
    /// marked handled, so the children still receive it. After Reset, the command receives null.
    /// </summary>
    private void TargetMarkerControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ViewCommands.SelectTargetCommand.Execute(TargetVo);
    }

    public static readonly DependencyProperty TargetVoProperty =
      DependencyProperty.Register("TargetVo", typeof(TargetVO), typeof(TargetMarkerControl), 
        new FrameworkPropertyMetadata(null, OnTargetChanged));

    public TargetVO TargetVo
    {
      get { return (TargetVO)GetValue(TargetVoProperty); }
      set { SetValue(TargetVoProperty, value); }
    }

    private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TargetMarkerControl)d;
      var oldTarget = (TargetVO)e.OldValue;
      var newTarget = target.TargetVo;
      target.OnTargetChanged(oldTarget, newTarget);
    }

    protected virtual void OnTargetChanged(TargetVO oldTarget, TargetVO newTarget){}

    public bool IsSelected { get; set; }

    public static readonly DependencyProperty ShowTargetNameProperty =
      DependencyProperty.Register("ShowTargetName", typeof(bool), typeof(TargetMarkerControl), 
        new FrameworkPropertyMetadata(false, OnShowTargetNameChanged));

    public bool ShowTargetName
    {
      get { return (bool)GetValue(ShowTargetNameProperty); }
      set { SetValue(ShowTargetNameProperty, value); }
    }

    private static void OnShowTargetNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TargetMarkerControl)d;
      var oldShowTargetName = (bool)e.OldValue;
      var newShowTargetName = target.ShowTargetName;
      target.OnShowTargetNameChanged(oldShowTargetName, newShowTargetName);
    }

    protected virtual void OnShowTargetNameChanged(bool oldShowTargetName, bool newShowTargetName){}

    /// <summary>
    /// Starts true, and its private setter is never called in this class.
    /// </summary>
    public bool IsLocked { get; private set; } = true;

    public double FlagSize { get; set; }

    public void SetMarkerTime(DateTime theTime)
    {
    }

    /// <summary>
    /// Clearing TargetVo raises OnTargetChanged with the previous target as the old value and null
    /// as the new one.
    /// </summary>
    public void Reset()
    {
      TargetVo = null;
      IsSelected = false;
    }
  }
}
