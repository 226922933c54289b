/*
 * Declares access to analysis series, covering a held series list, lookups by id, by id list or by
 * mag structure, full-scale settings and saving to the database.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model;
public interface ISeriesController
{
    AnalysisSeriesList SeriesList { get; set; }

    AnalysisSeriesList GetAllSeries();

    AnalysisSeries GetMainSeries(MagStructure magStruc);

    bool SaveToDb();

    void SetFullScale(AnalysisSeriesList seriesList, double fullScale, double fullScaleHeight);

    AnalysisSeries GetSeries(Int32? sId);

    List<AnalysisSeries> GetSeriesList(List<int> sIdList);
}
