using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// Guide lines and the grids that group them.
/// </summary>
public interface IGuideLine
{
    List<GuideLineVO> GuideLines { get; set; }

    GeoBounds Bounds { get; set; }

    /// <summary>
    /// List of Guide Grids
    /// </summary>
    List<GuideGridVO> Grids { get; set; }

    /// <summary>
    /// Loads all guide lines and guide grids
    /// </summary>
    void Load();
    void Add(GuideLineVO lineVO);
    /// <summary>
    /// Builds a grid from its arguments, not from ready-made lines.
    /// </summary>
    void AddGrid(GuideGridArgs args);

    /// <summary>
    /// Deletes the guide line
    /// </summary>
    void Delete(GuideLineVO glineVO);

    /// <summary>
    /// Deletes guide grid and associated guide lines
    /// </summary>
    void DeleteGrid(GuideLineVO obj);

    /// <summary>
    /// The object overload fits command bindings that pass an untyped argument.
    /// </summary>
    void DeleteAll(object args);

    void DeleteAll();

    void DeleteMultipleGuideLines(GuideGridArgs args);
    GuideGridVO GetGuideGridVO(int gridId);
    /// <summary>
    /// Untyped overload for command bindings; the typed one takes a guide line.
    /// </summary>
    void DeleteGrid(object arg);

    List<GuideGridVO> LoadGuideGrids();
    void Change(GuideLineVO guideLine);

    /// <summary>
    /// Used for creating a new GuideLine from SurveyLine.
    /// </summary>
    /// <param name="grid"></param>
    void ReplaceGrid(GuideGridVO grid);
}
