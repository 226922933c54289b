/*
 * Disposable edit session in which Start takes an existing grid or null and CommitRequested
 * delivers GuideGridArgs to subscribers, with Closed and Cancel alongside.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGuideGridEditSession : IDisposable
{
    event Action<GuideGridArgs>? CommitRequested;
    event Action? Closed;
    void Start(GuideGridVO? existing);
    void Cancel();
}
