/*
 * Pools marker controls. Controls holds idle instances and UsedControls holds those handed out.
 * GetMarker reuses the last idle control or creates and resets a new one, and both lists change
 * together so a control is in only one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ELREVEX.Views.Shared
{
    public class MarkerFactory<T> where T:IMarkerControl,new()
    {
        public MarkerFactory()
        {
            Controls = new List<T>();
            UsedControls = new List<T>();
        }

        public UserControl SetFlagProperties(
            UserControl ctrl,
            Point plotPoint,
            double height,
            Binding? renderTransformBinding)
        {
            // The control's bottom-left corner is placed on plotPoint. For example, point (100,
            // 50) with height 30 gives Left 100 and Top 20. The transform origin at (0, 1) makes
            // any bound transform pivot on that same point.
            Control flag = ctrl;
            flag.Height = height;
            flag.BorderBrush = System.Windows.Media.Brushes.Black;
            flag.SnapsToDevicePixels = false;
            flag.RenderTransformOrigin = new Point(0.0, 1.0);
            flag.SetValue(Canvas.LeftProperty, plotPoint.X);
            flag.SetValue(Canvas.TopProperty, plotPoint.Y - height);
            if (renderTransformBinding != null)
            {
                flag.SetBinding(UIElement.RenderTransformProperty, renderTransformBinding);
            }

            return ctrl;
        }

        public List<T> Controls { get; set; }
        public List<T> UsedControls { get; set; }

        public T GetMarker()
        {
            T uc;
            if (Controls.Count == 0)
            {
                uc = (T)Activator.CreateInstance(typeof(T));
                uc.Reset();
            }
            else
            {
                // Taking from the end makes the idle list behave as a stack, so the most recently
                // returned control is reused first.
                uc = Controls.Last();
                Controls.Remove(uc);
            }
            UsedControls.Add(uc);
            return uc;
        }

        public void DisuseControl(T uc)
        {
            // Reset runs before the control rejoins the idle list, so it carries no marker or
            // selection when handed out again.
            uc.Reset();
            UsedControls.Remove(uc);
            Controls.Add(uc);
        }

        public void DisuseAll()
        {
            // Reversing before appending means the first control handed out is last in Controls
            // and is returned first. For example, used [A, B, C] is appended as C, B, A, and the
            // next GetMarker yields A.
            UsedControls.Reverse();
            Controls.AddRange(UsedControls);
            UsedControls.Clear();
        }
    }
}
