/*
 * A guide grid value object extended with an optional list of guide lines, built either empty or
 * by copying the grid fields of an existing value object.
 */
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Commands
{
    public class GuideGridArgs : GuideGridVO
    {
        public List<GuideLineVO>? Lines { get; set; }

        public GuideGridArgs(GuideGridVO? gridVo)
        {
            // A null source leaves every inherited field at its default; Lines is never copied and
            // stays null in both constructors.
            if (gridVo == null) return;
            Id = gridVo.Id;
            Name = gridVo.Name;
            LineSpacing = gridVo.LineSpacing;
            TieSpacing = gridVo.TieSpacing;
            Bearing = gridVo.Bearing;
            Start = gridVo.Start;
            Width = gridVo.Width;
            Height = gridVo.Height;
            Pivot = gridVo.Pivot;
        }

        public GuideGridArgs()
        {
        }

    }
}
