using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.NavAssist;

/// <summary>
/// A guide line as listed in the navigation panel's selector, under its grid's name.
/// </summary>
public class GuideLineVM
{
    public GuideLineVM(GuideLineVO guideLine)
    {
        GuideLine = guideLine;
        DisplayName = guideLine.LineName;
    }

    public GuideLineVO GuideLine { get; }

    public string DisplayName { get; set; }

    public override string ToString() => DisplayName;
}
