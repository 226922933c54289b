/*
 * Hands out guide-line controls from a reuse pool and keeps one grid control per integer id.
 * GetGuideLine either takes a free control or builds one, then initializes it and tracks it as in
 * use until ReturnAll detaches, resets and frees every tracked control. Line hover changes and
 * grid edit requests are forwarded through the factory's own events, so listeners subscribe once
 * instead of once per control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.GPS.GeoPlot;

namespace ELREVEX.Views.Shared
{
   public class GuideLineFactory
   {
      private readonly GuideLineStyle _appearance;
      private readonly Dictionary<int, GuideGridControl> _grids = new();
      private readonly List<GuideLineControl> _freeLines = new();
      private readonly List<GuideLineControl> _usedLines = new();

      public GuideLineFactory(GuideLineStyle appearance)
      {
         // A null style falls back to a new GuideLineStyle, so every line created gets a non-null
         // Appearance.
         _appearance = appearance ?? new GuideLineStyle();
      }

      public event Action<GuideGridControl> GridEditRequested;
      public event Action<GuideLineControl, bool> LineHoverChanged;

      public IEnumerable<GuideGridControl> Grids => _grids.Values;

      public GuideGridControl GetGrid(int gridId)
      {
         // The first request for an id creates and caches its grid, so later calls with that id
         // return the same instance; TryGetGrid looks up without creating.
         if (_grids.TryGetValue(gridId, out var grid))
            return grid;

         grid = new GuideGridControl(gridId);
         grid.EditRequested += OnGridEditRequested;
         _grids[gridId] = grid;
         return grid;
      }

      public bool TryGetGrid(int gridId, out GuideGridControl grid)
      {
         return _grids.TryGetValue(gridId, out grid);
      }

      public void ReleaseGrids()
      {
         // Grids still being edited are kept. ToList snapshots the matches because removing from
         // the dictionary while enumerating it would throw, and unsubscribing stops a released
         // grid from raising GridEditRequested.
         foreach (var pair in _grids.Where(p => !p.Value.IsEditing).ToList())
         {
            pair.Value.EditRequested -= OnGridEditRequested;
            _grids.Remove(pair.Key);
         }
      }

      private void OnGridEditRequested(GuideGridControl grid)
      {
         GridEditRequested?.Invoke(grid);
      }

      public GuideLineControl GetGuideLine(GuideLineVO guideLine, string labelText, string labelToolTip)
      {
         GuideLineControl guideLineControl;
         if (_freeLines.Count == 0)
         {
            guideLineControl = new GuideLineControl { Appearance = _appearance };
            // The handler is attached only when a control is created; pooled controls already
            // carry it, so hover events are not forwarded twice.
            guideLineControl.HoverChanged += OnLineHoverChanged;
         }
         else
         {
            // Taking from the end lets the removal leave the rest of the list unshifted.
            guideLineControl = _freeLines[^1];
            _freeLines.RemoveAt(_freeLines.Count - 1);
         }
         guideLineControl.Initialize(guideLine, labelText, labelToolTip);
         _usedLines.Add(guideLineControl);
         return guideLineControl;
      }

      private void OnLineHoverChanged(GuideLineControl control, bool entered)
      {
         LineHoverChanged?.Invoke(control, entered);
      }

      public void ReturnAll()
      {
         for (var i = _usedLines.Count - 1; i >= 0; i--)
         {
            var control = _usedLines[i];
            // A control whose parent is not a Panel stays attached, but it is still reset and
            // pooled.
            if (control.Parent is Panel parent)
               parent.Children.Remove(control);
            control.Reset();
            _freeLines.Add(control);
         }
         _usedLines.Clear();
      }
   }
}
