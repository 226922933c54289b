/*
 * Turns a finished ruler-style drag into a new guide line: when a drag with no modifier keys ends
 * at least the drag threshold away from its start, both ends are converted to geographic points
 * and a guide line editor opens near the release point. Accepting the editor adds the line,
 * records a delete command for undo and selects the line, and the base class's StopDragging then
 * runs in every case.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.GPS.GuideLineEditor;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public class GuideLineTool : RulerTool, IGeoPlotTool
    {
        public GuideLineTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
        {
            Avatar = new GuideLineIcon();
            Avatar.SetBinding(UIElement.RenderTransformProperty, View.RotationTransformBinding);
        }

        protected override void StopDragging(Point pos)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                Point startPos = View.StartDragPosition;
                Point endPos = pos;
                // Squared distances are compared, so no square root is needed; shorter drags
                // create nothing.
                if (startPos.DistanceSquared(endPos) >= DragThresholdSquared)
                    CreateGuideLine(startPos, endPos);
            }

            base.StopDragging(pos);
        }

        private void CreateGuideLine(Point lineStartPoint, Point lineEndPoint)
        {
            GeoPoint geoStart = Model.Projection.ToGeoPoint(lineStartPoint);
            GeoPoint geoEnd = Model.Projection.ToGeoPoint(lineEndPoint);
            var viewModel = new GuideLineEditorViewModel(Model.Measurement, Model)
            {
                GuideLineName = "Line000",
                GuideLine = new GuideLineVO(geoStart, geoEnd, 0,false)
                {
                    GridId = -1
                }
            };
            var editor = new GuideLineEditor.GuideLineEditor(viewModel);

            // The editor opens at the screen position of the release point, clamped so Left is at
            // most the primary screen width minus 558 and Top at most its height minus 210; on a
            // 1920 by 1080 screen that caps them at 1362 and 870.
            var relativePoint = ToolLayer.PointToScreen(lineEndPoint);
            relativePoint.X =
                Math.Min(relativePoint.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - 558);
            relativePoint.Y =
                Math.Min(relativePoint.Y, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 210);

            editor.Top = relativePoint.Y;
            editor.Left = relativePoint.X;


            // ShowDialog returns true only when the editor is accepted; otherwise nothing is added
            // or selected.
            if (editor.ShowDialog() == true)
            {
                SurveyCommands.AddGuideLineCommand.Execute(editor.GuideLine);
                Model.PushUndoCommand(SurveyCommands.DeleteGuideLineCommand, editor.GuideLine);
                ViewCommands.SelectGuideLineCommand.Execute(editor.GuideLine);
            }
        }
    }
}
